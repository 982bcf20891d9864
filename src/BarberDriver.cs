/*
 * Lets the player drive a ClaySurgeonAI through the Driver hooks. Movement is gated on its beat,
 * and the secondary key's forcing flag can stand in for the beat. Spawning is checked against
 * RoundManager.SpawnedEnemies, and removal against the master's allClaySurgeons list.
 */
using System;
using Unity.Netcode;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// The Barber: the mouse looks around and the keys move it, at its jump speed, while it is jumping on its beat
    /// or while the secondary key is held to move off the beat. It does not move shortly after a snip, while stunned
    /// or without a master. Only one is spawned at a time, and a master with other Barbers following its beat is not removed.
    /// </summary>
    internal sealed class BarberDriver : Driver
    {
        /// <summary>While the off-the-beat key is held.</summary>
        private bool forcing;

        internal override System.Type Target { get { return typeof(ClaySurgeonAI); } }

        // Camera and capsule up around the tall figure.
        internal override float CamHeight { get { return 2.8f; } }
        internal override float Height { get { return 2.4f; } }

        internal override bool CanMove(EnemyAI e)
        {
            var b = (ClaySurgeonAI)e;
            // Example: a jumping Barber with timeSinceSnip 0.5 gives false until that reaches 0.7.
            // forcing replaces isJumping but not the other three conditions.
            return (b.isJumping || forcing) && b.timeSinceSnip >= 0.7f && e.stunNormalizedTimer <= 0f && b.master != null;
        }
        internal override bool CanTurn(EnemyAI e) { return e.stunNormalizedTimer <= 0f; }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            // The same speed is used whether walking or sprinting.
            return ((ClaySurgeonAI)e).jumpSpeed;
        }

        internal override string SecondaryLabel(EnemyAI e) { return "Hold: move off the beat"; }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            forcing = false;
            // A Barber that has a master keeps to the master's beat.
            var b = (ClaySurgeonAI)e;
            // A Barber that is its own master is skipped, so only a follower not yet listening is
            // hooked to its master.
            if (b.master != null && b.master != b && !b.listeningToMasterSurgeon) b.ListenToMasterSurgeon();
        }

        /// <summary>No second Barber is spawned while a living one is in the round.</summary>
        internal override string WhyNotSpawnNow()
        {
            var rm = RoundManager.Instance;
            // A returned string blocks the spawn and gives the reason; null allows it.
            if (rm == null || rm.SpawnedEnemies == null) return null;
            foreach (var en in rm.SpawnedEnemies)
                if (en is ClaySurgeonAI && en != null && !en.isEnemyDead) return "one is already here";
            return null;
        }

        internal override void SecondaryDown(EnemyAI e) { forcing = true; }
        internal override void SecondaryUp(EnemyAI e) { forcing = false; }

        internal override string RefuseRemove(EnemyAI e)
        {
            var b = (ClaySurgeonAI)e;
            // Only a master is checked, so for any other Barber null allows removal.
            if (!b.isMaster || b.allClaySurgeons == null) return null;
            foreach (var other in b.allClaySurgeons)
                if (other != null && other != b && !other.isEnemyDead) return "The other Barbers move to this one's beat";
            return null;
        }
    }
}
