/*
 * Lets a player drive the creature that bursts out of an infected player. It can be taken only
 * after it has burst, and while driven it is kept in state 1 with no target. Holding the primary
 * key shows the chest plant and bites with it. Chest sets the flag, animator bools and burst sound
 * locally, then syncs through an RPC. Handing control back hides the chest, marks the chase lost
 * and returns to state 0; removal clears the burst player's redirect only if it points to this
 * creature.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class CadaverBloomDriver : Driver
    {
        internal override Type Target { get { return typeof(CadaverBloomAI); } }
        internal override float Walk { get { return 4f; } }
        internal override float Run { get { return 7f; } }
        internal override float CamHeight { get { return 2.3f; } }
        internal override float Height { get { return 2f; } }
        internal override string WhyNotSpawn { get { return "only appears out of an infected player"; } }

        internal override string WhyNotTake(EnemyAI e)
        {
            var c = (CadaverBloomAI)e;
            // A null result allows taking; a creature that has not burst, or is in a special
            // animation, gets the reason instead.
            return !c.hasBurst || e.inSpecialAnimation ? "hasn't burst out yet" : null;
        }

        internal override string PrimaryLabel(EnemyAI e) { return "Hold: chest bite"; }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            var c = (CadaverBloomAI)e;
            // Starts in state 1 with no target and the chase not lost; Tick then keeps it this
            // way.
            e.SwitchToBehaviourState(1);
            e.targetPlayer = null;
            c.lostPlayerInChase = false;
        }

        internal override void PrimaryDown(EnemyAI e) { Chest((CadaverBloomAI)e, true); }
        internal override void PrimaryUp(EnemyAI e) { Chest((CadaverBloomAI)e, false); }

        static void Chest(CadaverBloomAI c, bool on)
        {
            c.chestPlantVisible = on;
            if (c.creatureAnimator != null)
            {
                c.creatureAnimator.SetBool("ChestVisible", on);
                c.creatureAnimator.SetBool("ChestBite", on);
            }
            if (c.burstSource != null)
            {
                // The burst sound plays while the chest is shown and stops when it is hidden.
                if (on) c.burstSource.Play();
                else c.burstSource.Stop();
            }
            c.SyncChompingAnimRpc(on);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            // Re-applied every frame, so any other state or target lasts at most one frame while
            // driven.
            if (e.currentBehaviourStateIndex != 1) e.SwitchToBehaviourState(1);
            e.targetPlayer = null;
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            var c = (CadaverBloomAI)e;
            Chest(c, false);
            c.lostPlayerInChase = true;
            e.SwitchToBehaviourState(0);
        }

        internal override void BeforeRemove(EnemyAI e)
        {
            var c = (CadaverBloomAI)e;
            // Another creature's redirect on the same player is left alone.
            if (c.burstPlayer != null && c.burstPlayer.redirectToEnemy == c) c.burstPlayer.redirectToEnemy = null;
        }
    }
}
