/*
 * Lets a player drive the creature that freezes while watched. It moves only when it is not on
 * cooldown and either not stopped or forced by the held secondary key. The primary key asks the
 * server for a power-down. Tick counts onCooldownPhase down by frame time; when it runs out during
 * a cooldown, Tick clears the cooldown, tells clients and returns to state 1. Outside a cooldown
 * the creature is kept in state 1.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class CoilHeadDriver : Driver
    {
        /// <summary>
        /// Set while the secondary key is held; it overrides stoppingMovement but never the
        /// cooldown.
        /// </summary>
        bool forcing;

        internal override Type Target { get { return typeof(SpringManAI); } }
        internal override float Walk { get { return 9f; } }
        internal override float Run { get { return 14.5f; } }
        internal override float CamHeight { get { return 2.6f; } }
        internal override float Height { get { return 2.3f; } }

        internal override bool CanMove(EnemyAI e) { var s = (SpringManAI)e; return (!s.stoppingMovement || forcing) && !s.setOnCooldown && base.CanMove(e); }

        internal override string PrimaryLabel(EnemyAI e) { return ((SpringManAI)e).setOnCooldown ? null : "Power down"; }
        internal override string SecondaryLabel(EnemyAI e) { return ((SpringManAI)e).setOnCooldown ? null : "Hold: move while watched"; }
        internal override string Status(EnemyAI e)
        {
            var s = (SpringManAI)e;
            // The remaining time is rounded up, so 2.1 shows "3 s", and a negative phase shows 0.
            if (s.setOnCooldown) return "Powered down " + Mathf.CeilToInt(Mathf.Max(0f, s.onCooldownPhase)) + " s";
            return s.stoppingMovement ? "Frozen" : null;
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            forcing = false;
            // A powered-down creature keeps its state until Tick ends the cooldown.
            if (!((SpringManAI)e).setOnCooldown && e.currentBehaviourStateIndex != 1) e.SwitchToBehaviourState(1);
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            var s = (SpringManAI)e;
            if (s.setOnCooldown) return;
            s.SetCoilheadOnCooldownServerRpc(true);
        }
        internal override void SecondaryDown(EnemyAI e) { forcing = true; }
        internal override void SecondaryUp(EnemyAI e) { forcing = false; }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            var s = (SpringManAI)e;
            if (s.onCooldownPhase > 0f)
            {
                // The countdown runs locally, and while any phase is left the return skips the
                // state-1 check below.
                s.onCooldownPhase -= Time.deltaTime;
                if (s.onCooldownPhase <= 0f && s.setOnCooldown)
                {
                    s.setOnCooldown = false;
                    s.SetCoilheadOnCooldownClientRpc(false);
                    if (e.currentBehaviourStateIndex != 1) e.SwitchToBehaviourState(1);
                }
                return;
            }
            if (!s.setOnCooldown && e.currentBehaviourStateIndex != 1) e.SwitchToBehaviourState(1);
        }

        internal override void BeforeRemove(EnemyAI e)
        {
            var s = (SpringManAI)e;
            // Off-mesh-link movement is stopped only if its coroutine is running.
            if (s.offMeshLinkCoroutine != null) s.StopOffMeshLinkMovement();
        }
    }
}
