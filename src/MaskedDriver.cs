/*
 * Drives a masked enemy the way a player moves: it grabs the player in front of it, holds its arms
 * out while the secondary key is held, toggles crouching, and passes through the main entrance
 * when it stands close to it. Each action goes through the enemy's server rpcs. Tick keeps its
 * running flag matched to sprinting, and OnGiveBack turns arms out, crouching and running off
 * again.
 */
using System;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class MaskedDriver : Driver
    {
        /// <summary>
        /// next Time.time the entrance may be used, 3 s apart.
        /// </summary>
        private float nextDoor;

        internal override Type Target { get { return typeof(MaskedPlayerEnemy); } }
        internal override float Walk { get { return 3.8f; } }
        internal override float Run { get { return 7f; } }
        internal override float CamHeight { get { return 2.3f; } }
        internal override float Height { get { return 2f; } }

        internal override bool CanMove(EnemyAI e)
        {
            return !((MaskedPlayerEnemy)e).inKillAnimation && base.CanMove(e);
        }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            // crouching caps the speed at 2 whatever the sprint key; otherwise it runs at Run and
            // walks at Walk.
            return ((MaskedPlayerEnemy)e).crouching ? 2f : (sprint ? Run : Walk);
        }

        internal override string PrimaryLabel(EnemyAI e)
        {
            PlayerControllerB v = Victim((MaskedPlayerEnemy)e);
            return v != null ? "Grab " + v.playerUsername : "Grab";
        }

        internal override string SecondaryLabel(EnemyAI e) { return "Hold: arms out"; }
        internal override string CrouchLabel(EnemyAI e) { return ((MaskedPlayerEnemy)e).crouching ? "Stand up" : "Crouch"; }
        internal override string InteractLabel(EnemyAI e) { return AtDoor((MaskedPlayerEnemy)e) ? "Use the entrance" : null; }

        internal override void Patch()
        {
            SkipWhileDriven(typeof(MaskedPlayerEnemy), "DetectNoise");
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            // what it was looking at and searching for before is dropped.
            m.StopLookingAtTransformServerRpc();
            m.lookAtPositionTimer = 0f;
            if (m.searchForPlayers != null && m.searchForPlayers.inProgress)
                e.StopSearch(m.searchForPlayers, true);
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            PlayerControllerB victim = Victim(m);
            // the kill starts through the server rpc with the victim's client id; nothing happens
            // when Victim finds nobody.
            if (victim != null) m.KillPlayerAnimationServerRpc((int)victim.playerClientId);
        }

        private static PlayerControllerB Victim(MaskedPlayerEnemy m)
        {
            if (m.stunNormalizedTimer > 0f || m.isEnemyDead || m.inKillAnimation) return null;
            // only a player that InFront returns for 1.8 and 75 counts, and only when that player
            // is not already in an animation with an enemy or in a special interaction.
            PlayerControllerB victim = InFront(m, 1.8f, 75f);
            return victim != null && victim.inAnimationWithEnemy == null && !victim.inSpecialInteractAnimation ? victim : null;
        }

        internal override void SecondaryDown(EnemyAI e) { ((MaskedPlayerEnemy)e).SetHandsOutServerRpc(true); }
        internal override void SecondaryUp(EnemyAI e) { ((MaskedPlayerEnemy)e).SetHandsOutServerRpc(false); }

        internal override void Crouch(EnemyAI e)
        {
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            // toggles from its current crouching value.
            m.SetCrouchingServerRpc(!m.crouching);
        }

        internal override void Interact(EnemyAI e)
        {
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            if (!AtDoor(m) || !Ready(ref nextDoor, 3f)) return;
            // it is moved to the other side of the main entrance, outside when it is inside and
            // inside when it is outside, and the new outside flag is passed along with it.
            m.TeleportMaskedEnemyAndSync(RoundManager.FindMainEntrancePosition(true, !m.isOutside), !m.isOutside);
        }

        private static bool AtDoor(MaskedPlayerEnemy m)
        {
            // counts as at the door within 1.6 units of its main entrance position.
            return Vector3.Distance(m.transform.position, m.mainEntrancePosition) < 1.6f;
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            bool run = moving && sprinting && !m.crouching;
            // the rpc is sent only when the wanted running value changes, and a crouching enemy
            // never runs.
            if (run != m.running) m.SetRunningServerRpc(run);
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            MaskedPlayerEnemy m = (MaskedPlayerEnemy)e;
            m.SetHandsOutServerRpc(false);
            m.SetCrouchingServerRpc(false);
            m.SetRunningServerRpc(false);
        }

        internal override bool ReadyToRemove(EnemyAI e)
        {
            // removal waits until any kill animation is over.
            return !((MaskedPlayerEnemy)e).inKillAnimation;
        }
    }
}
