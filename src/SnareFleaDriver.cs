/*
 * Drives the Snare Flea across three behaviour states. State 0 is on the floor; state 2 is ready
 * on the floor and also the state it falls from the ceiling in; state 1 is climbing or on the
 * ceiling. OnFloor and OnCeiling decide what the keys do. On the floor, the primary key toggles
 * ready mode and the secondary key climbs once a ray finds a ceiling. On the ceiling, either key
 * drops it into state 2, and calmLanding tells Tick to move it to state 0 after landing. Tick also
 * clears targetNode and chaseTimer and calls Unstick, which resets a flea stuck for three seconds.
 */
using System;
using UnityEngine;
using HarmonyLib;
using Unity.Netcode;

namespace ControlCompanyReloaded
{
    // Snare Flea. On the floor it walks or holds still in ready mode; it can climb to the ceiling, drop from it,
    // and let go of a player it holds. What the keys do depends on where the flea is right now.
    internal sealed class SnareFleaDriver : Driver
    {
        /// <summary>
        /// True when a drop should end in state 0 rather than ready. Tick clears it once the flea
        /// lands or leaves state 2 some other way.
        /// </summary>
        private bool calmLanding;
        /// <summary>
        /// Whether it climbed from ready mode. If so, climbing down with the secondary key keeps it
        /// ready after landing.
        /// </summary>
        private bool readyBelow;
        /// <summary>
        /// Until this time Status shows No ceiling, after a refused climb.
        /// </summary>
        private float noCeilingUntil;
        /// <summary>
        /// -1 means no stuck time is being counted.
        /// </summary>
        private float stuckSince = -1f;
        private const string PartName = "SnareFleaDriver";
        private const float NoCeilingFor = 2.5f;

        internal override Type Target { get { return typeof(CentipedeAI); } }
        internal override float Walk { get { return 4f; } }
        internal override float Run { get { return 6.5f; } }
        internal override float Radius { get { return 0.4f; } }
        internal override float Height { get { return 0.8f; } }
        internal override float CamHeight { get { return 1.4f; } }
        internal override float CamDistance { get { return 3.5f; } }

        internal override void Patch()
        {
            // Touching a player does nothing while it is driven.
            SkipWhileDriven(Target, "OnCollideWithPlayer", null);
            // Its fall onto the local player who drives it is refused.
            Hooks.Patch(Part, Target, "TriggerCentipedeFallServerRpc", new Type[] { typeof(ulong) }, Hooks.Method(typeof(SnareFleaDriver), "NotUnderOwnBody"), null);
        }

        // False, so the fall is skipped, when the flea is driven and the fall was asked for by the local client.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool NotUnderOwnBody(CentipedeAI __instance, ulong __0)
        {
            // __0 is the RPC's ulong argument. The fall is refused only when the flea is driven
            // and that argument is the local client; returning true lets the game's method run.
            return !(Possession.Driving(__instance) && NetworkManager.Singleton != null && __0 == NetworkManager.Singleton.LocalClientId);
        }

        // On the floor in state 0 or 2, with no climb, fall or hold going on.
        private static bool OnFloor(CentipedeAI c)
        {
            int s = c.currentBehaviourStateIndex;
            // A running or just started ceiling coroutine means it is not on the floor, even in
            // state 0 or 2.
            return (s == 0 || s == 2) && !c.inSpecialAnimation && !c.clingingToCeiling && c.clingingToPlayer == null
                && c.ceilingAnimationCoroutine == null && !c.startedCeilingAnimationCoroutine;
        }

        private static bool OnCeiling(CentipedeAI c)
        {
            // State 1 without clingingToCeiling is a climb still underway, which does not count as
            // on the ceiling yet.
            return c.currentBehaviourStateIndex == 1 && c.clingingToCeiling && c.clingingToPlayer == null;
        }

        internal override bool CanMove(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            // State 1, a ceiling hold or a held player each stop it from walking.
            return c.currentBehaviourStateIndex != 1 && !c.clingingToCeiling && c.clingingToPlayer == null && base.CanMove(e);
        }

        internal override string PrimaryLabel(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            return OnCeiling(c) ? "Drop" : (OnFloor(c) ? (c.currentBehaviourStateIndex == 2 ? "Calm down" : "Ready to cling") : null);
        }

        internal override string SecondaryLabel(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            // Null while the drop-off is already playing, since LetGo would do nothing then.
            if (c.clingingToPlayer != null) return c.inDroppingOffPlayerAnim ? null : "Let go";
            if (OnCeiling(c)) return "Climb down";
            return OnFloor(c) ? "Climb" : null;
        }

        internal override string Status(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            if (c.clingingToPlayer != null) return "On " + c.clingingToPlayer.playerUsername + "'s head";
            if (c.currentBehaviourStateIndex == 1) return c.clingingToCeiling ? "On the ceiling" : "Climbing";
            if (c.clingingToCeiling) return "Falling";
            // For 2.5 s after a refused climb, No ceiling is shown instead of Ready.
            return Time.time < noCeilingUntil ? "No ceiling" : (c.currentBehaviourStateIndex == 2 ? "Ready" : null);
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            ((CentipedeAI)e).targetNode = null;
            // Reset on each take, so no flag or stuck time carries over from an earlier session.
            calmLanding = false;
            readyBelow = false;
            noCeilingUntil = 0f;
            stuckSince = -1f;
        }

        // Handed back with no fall pending.
        internal override void OnGiveBack(EnemyAI e) { ((CentipedeAI)e).triggeredFall = false; }

        internal override void PrimaryDown(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            // The primary drop always lands in ready mode, since calmLanding is cleared.
            if (OnCeiling(c)) { calmLanding = false; e.SwitchToBehaviourState(2); return; }
            if (!OnFloor(c)) return;
            // Toggles ready mode.
            if (c.currentBehaviourStateIndex == 2) { e.SwitchToBehaviourState(0); Check.Ok(PartName, "left ready mode with the key that entered it"); }
            else { e.SwitchToBehaviourState(2); }
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            if (c.clingingToPlayer != null) { LetGo(c); return; }
            // The secondary drop lands calm unless it climbed from ready mode. Example: climbed
            // from state 0, so readyBelow is false and calmLanding true, and it is back in state 0
            // once on the floor.
            if (OnCeiling(c)) { calmLanding = !readyBelow; e.SwitchToBehaviourState(2); return; }
            if (!OnFloor(c)) return;
            // A ray straight up first, so it does not climb where there is no ceiling.
            Vector3 origin = c.transform.position;
            // Casts up to 20 m against the layer mask as given. A miss keeps it on the floor and
            // shows No ceiling for 2.5 s.
            if (!Physics.Raycast(origin, Vector3.up, 20f, 256))
            {
                noCeilingUntil = Time.time + NoCeilingFor;
                Check.Ok(PartName, "no ceiling above: stayed on the floor");
                return;
            }
            // Recorded before RaycastToCeiling can change the state.
            readyBelow = c.currentBehaviourStateIndex == 2;
            calmLanding = false;
            c.RaycastToCeiling();
            // If the game's own ray did not switch it to state 1, the climb counts as refused too.
            if (c.currentBehaviourStateIndex != 1) noCeilingUntil = Time.time + NoCeilingFor;
        }

        // Drops off the player it holds, once.
        private static void LetGo(CentipedeAI c)
        {
            // The guard and flag are set before the RPC, so repeated presses or ReadyToRemove
            // calls send it only once.
            if (c.inDroppingOffPlayerAnim) return;
            c.inDroppingOffPlayerAnim = true;
            c.StopClingingServerRpc(false);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            CentipedeAI c = (CentipedeAI)e;
            // Cleared every frame in state 0 so its own AI has no node to walk toward.
            if (c.currentBehaviourStateIndex == 0) c.targetNode = null;
            if (c.currentBehaviourStateIndex == 2) c.chaseTimer = 0f;
            // calmLanding is dropped if the flea left state 2 another way. It is only acted on
            // once OnFloor confirms it has landed with no ceiling animation left.
            if (calmLanding) { if (c.currentBehaviourStateIndex != 2) calmLanding = false; else if (OnFloor(c)) { calmLanding = false; e.SwitchToBehaviourState(0); Check.Ok(PartName, "climbed down and walked on"); } }
            Unstick(c);
        }

        // A flea that for three seconds can neither walk, hang on the ceiling nor hold a player is stuck in a
        // climb or fall that went wrong; its ceiling coroutine is stopped and the stuck state is resolved.
        private void Unstick(CentipedeAI c)
        {
            // Any usable position resets the count, so only three unbroken seconds trigger the
            // reset.
            if (c.clingingToPlayer != null || c.stunNormalizedTimer > 0f || OnCeiling(c) || CanMove(c)) { stuckSince = -1f; return; }
            // The first stuck frame only starts the clock. Example: stuck from 10.0, it is
            // resolved on the first Tick at or after 13.0.
            if (stuckSince < 0f) { stuckSince = Time.time; return; }
            if (Time.time - stuckSince < 3f) return;
            stuckSince = -1f;
            int s = c.currentBehaviourStateIndex;
            // The coroutine is stopped and both its fields cleared, so OnFloor can pass again.
            if (c.ceilingAnimationCoroutine != null) c.StopCoroutine(c.ceilingAnimationCoroutine);
            c.ceilingAnimationCoroutine = null;
            c.startedCeilingAnimationCoroutine = false;
            string what;
            if (s == 1) what = "its climb never began; it begins now";
            else if (c.clingingToCeiling)
            {
                // State 2 is where it falls from the ceiling, so it is put there.
                if (s != 2) { calmLanding = true; c.SwitchToBehaviourState(2); }
                what = "it hung on the ceiling in state " + s + " with no fall going on; made it fall";
            }
            else
            {
                // Clearing inSpecialAnimation lets OnFloor and the keys work again.
                c.inSpecialAnimation = false;
                what = "it stood on the floor in state " + s + " as if still climbing or falling; freed it";
            }
            Check.Problem(PartName, "couldn't move or change mode for 3 s: " + what);
        }

        internal override bool ReadyToRemove(EnemyAI e)
        {
            CentipedeAI c = (CentipedeAI)e;
            if (c.clingingToPlayer == null) return true;
            // Removing over a held player would leave them attached to a despawned flea.
            LetGo(c);
            // False keeps the flea until the drop-off has released the player. Later calls send
            // nothing while the drop-off plays.
            return false;
        }
    }
}
