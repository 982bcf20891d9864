/*
 * Drives a BaboonBirdAI from the player's keys through the Driver hooks. Speeds and capsule sizes
 * are overridden properties, and each key has a handler and a label. OnTake forces the hawk into
 * idle and its calm mode and pulls it out of its group's scouting search, so its own AI stops
 * steering it. The fight stance is a small state machine across PrimaryDown, Tick and PrimaryUp,
 * with stanceFrom as its timer. Strikes and scrap grabs go through the hawk's own server rpcs and
 * sync calls, and BeforeRemove releases held scrap, the kill animation and the scouting group.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// The Baboon Hawk: the mouse looks around and the keys move. Holding primary puts it in its fight
    /// stance (ready first, then fighting after a short moment). Secondary picks up the nearest scrap beside
    /// the hawk, or drops what it holds. Interact caws. Crouch strikes the player in front of it, or a
    /// stand-in when nobody is in reach, through the game's own server rpc. While driven, the hawk's
    /// interest pings to its group are skipped.
    /// </summary>
    internal sealed class BaboonHawkDriver : Driver
    {
        /// <summary>How long the fight-ready look is shown before the stance is the aggressive one.</summary>
        private const float DisplayFirst = 0.4f;

        /// <summary>Damage of a strike on a player in reach.</summary>
        private const int StrikeDamage = 20;

        /// <summary>Physics layer mask of the scrap items.</summary>
        private const int PropsMask = 64;

        /// <summary>
        /// Each is passed by ref to Ready, one for caws and one for strikes.
        /// </summary>
        private float nextCaw, nextStrike;

        /// <summary>When the armed look started, so it has a moment to be shown; negative while it is not armed.</summary>
        private float stanceFrom = -1f;

        internal override Type Target { get { return typeof(BaboonBirdAI); } }
        internal override float Walk { get { return 5f; } }
        internal override float Run { get { return 10f; } }
        internal override float Radius { get { return 0.6f; } }
        internal override float Height { get { return 1.8f; } }
        internal override float CamHeight { get { return 2.4f; } }

        internal override void Patch()
        {
            SkipWhileDriven(typeof(BaboonBirdAI), "PingBaboonInterest", null);
        }

        internal override bool CanMove(EnemyAI e)
        {
            var hawk = (BaboonBirdAI)e;
            // A hawk whose miscAnimationTimer is still running, or that is in a kill animation,
            // can't move, on top of the base rules.
            return hawk.miscAnimationTimer <= 0f && !hawk.doingKillAnimation && base.CanMove(e);
        }

        internal override string PrimaryLabel(EnemyAI e) { return "Hold: fight stance"; }
        internal override string SecondaryLabel(EnemyAI e)
        {
            var hawk = (BaboonBirdAI)e;
            if (hawk.heldScrap != null) return "Drop scrap";
            // Null hides the secondary label when there is nothing to pick up.
            return Scrap(hawk) != null ? "Pick up scrap" : null;
        }
        internal override string InteractLabel(EnemyAI e) { return "Caw"; }
        internal override string CrouchLabel(EnemyAI e) { return ((BaboonBirdAI)e).doingKillAnimation ? null : "Strike"; }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            var hawk = (BaboonBirdAI)e;
            // Back to idle: a hawk focusing on a threat or sitting would not move.
            if (e.currentBehaviourStateIndex == 2) hawk.StopFocusingThreat();
            if (e.currentBehaviourStateIndex == 1) { hawk.EnemyGetUpServerRpc(); if (e.creatureAnimator != null) e.creatureAnimator.SetBool("sit", false); }
            if (e.currentBehaviourStateIndex != 0) e.SwitchToBehaviourState(0);
            // Mode 0 is the calm stance, the one PrimaryUp also returns to.
            hawk.SetAggressiveMode(0);
            stanceFrom = -1f;
            // The group's own scouting search would keep walking the driven hawk.
            if (hawk.scoutingSearchRoutine != null && hawk.scoutingSearchRoutine.inProgress) e.StopSearch(hawk.scoutingSearchRoutine, true);
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            ((BaboonBirdAI)e).SetAggressiveMode(1);
            // The fighting stance waits DisplayFirst, so the ready look is seen first.
            stanceFrom = Time.time;
        }
        internal override void PrimaryUp(EnemyAI e) { stanceFrom = -1f; ((BaboonBirdAI)e).SetAggressiveMode(0); }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            // Example: PrimaryDown at 5.0 s. A Tick at 5.3 s returns early; a Tick at 5.4 s or
            // later clears stanceFrom and goes on, so this step runs once per press.
            if (stanceFrom < 0f || Time.time - stanceFrom < DisplayFirst) return;
            stanceFrom = -1f;
            var hawk = (BaboonBirdAI)e;
            // If the mode was changed from 1 in the meantime, it is left alone.
            if (hawk.aggressiveMode != 1) return;
            hawk.SetAggressiveMode(2);
            Check.Ok(Part, "fight stance on the player's key (display, then the fight loop)");
        }

        internal override void Crouch(EnemyAI e)
        {
            var hawk = (BaboonBirdAI)e;
            // A strike needs no kill animation running, a hawk that can move, and Ready passing
            // for nextStrike with 1.2.
            if (hawk.doingKillAnimation || !CanMove(e) || !Ready(ref nextStrike, 1.2f)) return;
            // The player in front of the hawk; with nobody in reach the strike animation still plays on a stand-in.
            GameNetcodeStuff.PlayerControllerB victim = Driver.InFront(e, 2.5f, 60f);
            GameNetcodeStuff.PlayerControllerB target = victim != null ? victim : StandIn();
            if (target == null) return;
            hawk.StabPlayerDeathAnimServerRpc(Driver.Id(target));
            if (victim == null) { Check.Ok(Part, "strike on the player's key, nobody in reach"); return; }
            var local = Game.Local;
            Vector3 direction = victim.transform.position - e.transform.position;
            direction.y = 0f;
            // The push direction is flattened. Below 0.1 m of horizontal offset (sqrMagnitude
            // 0.01) the hawk's forward is used, so a zero vector is never normalised. The attacker
            // id falls back to 0 when there is no local player.
            victim.DamagePlayerFromOtherClientServerRpc(StrikeDamage, direction.sqrMagnitude > 0.01f ? direction.normalized : e.transform.forward, local != null ? Driver.Id(local) : 0);
            Check.Ok(Part, "strike on the player's key hit " + victim.playerUsername);
        }

        /// <summary>A living uncontrolled player for a strike with nobody in reach, or null.</summary>
        private static GameNetcodeStuff.PlayerControllerB StandIn()
        {
            GameNetcodeStuff.PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
            // Dead players and players with a dead body are skipped. A controlled player is never
            // picked, since the strike animation is the death animation of the player it is played on.
            foreach (var p in players)
                if (p != null && !p.isPlayerControlled && !p.isPlayerDead && p.deadBody == null)
                { return p; }
            return null;
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            var hawk = (BaboonBirdAI)e;
            if (hawk.heldScrap != null)
            {
                // Dropping comes first, so the same key toggles between drop and pick up.
                hawk.DropHeldItemAndSync(true);
                return;
            }
            GrabbableObject scrap = Scrap(hawk);
            if (scrap != null && scrap.NetworkObject != null) hawk.GrabItemAndSync(scrap.NetworkObject);
        }

        internal override void Interact(EnemyAI e)
        {
            if (Ready(ref nextCaw, 0.5f)) ((BaboonBirdAI)e).StartMiscAnimation(0);
        }

        /// <summary>The nearest scrap within 1.5 m of the hawk that enemies may pick up, or null.</summary>
        private static GrabbableObject Scrap(BaboonBirdAI b)
        {
            GrabbableObject result = null;
            float best = float.MaxValue;
            // The sphere is centred half a metre above the hawk, with a 1.5 radius, and it
            // includes trigger colliders. Distances are measured from the hawk's own position.
            foreach (Collider c in Physics.OverlapSphere(b.transform.position + Vector3.up * 0.5f, 1.5f, PropsMask, QueryTriggerInteraction.Collide))
            {
                GrabbableObject scrap = c.GetComponent<GrabbableObject>();
                // Skips items that are held, pocketed, deactivated, held by an enemy or not
                // grabbable by enemies.
                if (scrap == null || scrap.isHeld || scrap.isPocketed || scrap.deactivated || !scrap.grabbableToEnemies || scrap.isHeldByEnemy) continue;
                float d = Vector3.Distance(scrap.transform.position, b.transform.position);
                if (d < best) { best = d; result = scrap; }
            }
            return result;
        }

        /// <summary>Ends the fight stance when the hawk goes back to its AI.</summary>
        internal override void OnGiveBack(EnemyAI e) { stanceFrom = -1f; ((BaboonBirdAI)e).SetAggressiveMode(0); }

        /// <summary>A hawk can always be removed.</summary>
        internal override bool ReadyToRemove(EnemyAI e) { return true; }

        /// <summary>Drops what it holds, ends a kill animation and leaves its scouting group before it is removed.</summary>
        internal override void BeforeRemove(EnemyAI e)
        {
            var hawk = (BaboonBirdAI)e;
            if (hawk.heldScrap != null) hawk.DropHeldItemAndSync(true);
            if (hawk.doingKillAnimation) hawk.StopKillAnimation();
            hawk.LeaveScoutingGroupServerRpc();
        }
    }
}
