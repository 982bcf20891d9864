/*
 * Drives the Spore Lizard from the player's keys. Stomp and puff both go through Attack: it fires
 * the server call at once, or, when the lizard is in behaviour state 0, switches it to state 1 and
 * stores the attack in pending so Tick fires it AlertFirst later. Tick also handles calming down.
 * Every attack, strike, stun and attack animation pushes calmAt forward, and once calmAt passes
 * with agitated off, the lizard returns to state 0. OnTake and OnGiveBack clear agitated and
 * pending, so no queued attack or held alert outlives a session.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // Spore Lizard. Stomp and spore puff are on the keys, and both wake it into its alert state first when it
    // was not already. Agitate holds it alert until it is calmed down again.
    internal sealed class SporeLizardDriver : Driver
    {
        /// <summary>
        /// Stamps passed by reference to Ready: 3 s for the puff, 1.5 s for the stomp and 0.5 s for
        /// the agitate toggle. Each key is gated on its own.
        /// </summary>
        private float nextPuff;
        private float nextStomp;
        private float nextAgitate;
        /// <summary>
        /// Only the crouch key sets this. While it is true, Tick never returns the lizard to state
        /// 0.
        /// </summary>
        private bool agitated;
        /// <summary>
        /// 0 when nothing is queued, 1 for a queued stomp and 2 for a queued puff waiting on
        /// fireAt. While it is nonzero both attack keys are refused, so at most one attack waits.
        /// </summary>
        private int pending;
        private float calmAt;
        private float fireAt;

        // How long the alert pose is held before the attack goes off, so what is happening is clear.
        private const float AlertFirst = 0.12f;
        // How long after the last attack it calms down again, when it was not held.
        private const float CalmAfter = 3f;

        internal override Type Target { get { return typeof(PufferAI); } }
        internal override float Walk { get { return 2.5f; } }
        internal override float Run { get { return 4.5f; } }
        internal override float Radius { get { return 0.5f; } }
        internal override float Height { get { return 1f; } }
        internal override float CamHeight { get { return 1.8f; } }

        // It stands still while a stomp or a puff is going on.
        internal override bool CanMove(EnemyAI e)
        {
            PufferAI p = (PufferAI)e;
            return !p.inPuffingAnimation && !p.inStompingAnimation && base.CanMove(e);
        }

        internal override string PrimaryLabel(EnemyAI e) { return "Stomp"; }
        internal override string SecondaryLabel(EnemyAI e) { return "Spore puff"; }
        internal override string CrouchLabel(EnemyAI e) { return agitated ? "Calm down" : "Agitate"; }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            agitated = false;
            pending = 0;
            // Starts the calm clock on take, so a lizard taken while alert drops back to state 0
            // three seconds later unless it is used.
            calmAt = Time.time + CalmAfter;
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            agitated = false;
            pending = 0;
        }

        internal override void Crouch(EnemyAI e)
        {
            if (!Ready(ref nextAgitate, 0.5f)) return;
            // Turning agitate off sets calmAt to now. The next Tick then calms it at once, unless
            // a hit, stun or animation pushes calmAt out again.
            agitated = !agitated;
            if (agitated) { Agitate(e); Check.Ok(Part, "agitated on the player's key"); }
            else calmAt = Time.time;
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            if (!CanMove(e) || pending != 0 || !Ready(ref nextStomp, 1.5f)) return;
            Attack(e, 1);
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            if (!CanMove(e) || pending != 0 || !Ready(ref nextPuff, 3f)) return;
            Attack(e, 2);
        }

        private static void Agitate(EnemyAI e)
        {
            // Wakes it only from state 0. A lizard already alert keeps its state.
            if (e.currentBehaviourStateIndex == 0) e.SwitchToBehaviourState(1);
        }

        // Wakes it into the alert state first when it was not already, and fires the attack a moment later.
        private void Attack(EnemyAI e, int which)
        {
            calmAt = Time.time + CalmAfter;
            // Example: at Time.time 10 in state 0, a stomp switches to state 1, queues 1 and fires
            // at 10.12. In state 1 it fires at once. Either way calmAt becomes 13.
            if (e.currentBehaviourStateIndex == 0)
            {
                Agitate(e);
                pending = which;
                fireAt = Time.time + AlertFirst;
                return;
            }
            Fire(e, which);
        }

        private static void Fire(EnemyAI e, int which)
        {
            // 1 is the stomp. Any other value, which here is only 2, sends the tail shake used for
            // the spore puff.
            if (which == 1) ((PufferAI)e).StompServerRpc();
            else ((PufferAI)e).ShakeTailServerRpc();
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            PufferAI p = (PufferAI)e;

            // Let the alert pose show, then do the attack it was woken for.
            if (pending != 0)
            {
                // Returning here also skips the calm check below, so it cannot calm down while an
                // attack is still waiting.
                if (Time.time < fireAt) return;
                int which = pending;
                pending = 0;
                // If CanMove is false by then, the attack is dropped, not delayed, and calmAt
                // still moves on.
                if (CanMove(e)) Fire(e, which);
                calmAt = Time.time + CalmAfter;
            }
            // A strike, a stun, a stomp or a puff keeps it alert, so it does not calm down mid-attack.
            else if (p.timeSinceHittingPlayer < 0.5f || e.stunNormalizedTimer > 0f || p.inPuffingAnimation || p.inStompingAnimation)
            {
                // Max keeps a later calmAt already set by a recent attack.
                calmAt = Mathf.Max(calmAt, Time.time + CalmAfter);
            }

            // It calms down once it is not held alert and the last attack has passed.
            if (agitated || e.currentBehaviourStateIndex == 0 || Time.time < calmAt) return;
            e.SwitchToBehaviourState(0);
        }
    }
}
