/*
 * Drives the Cloak Stingray between behaviour state 0, where it moves and may lunge, and state 1,
 * the cloak, where CanMove is false. The secondary key enters the cloak only when CanCloak passes.
 * The primary key works only in state 1: it turns the stingray to the view and returns it to state
 * 0. Speed switches to flee values while Fleeing holds, and Dash turns a positive exitCloakLunge
 * into forward motion. OnTake and every Tick clear its hiding spot and target so its own AI has
 * nothing to steer toward.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // Cloak Stingray. The cloak is only offered while it is free, calm and not lunging; while cloaked it stays
    // put until it ambushes out of it.
    internal sealed class StingrayDriver : Driver
    {
        internal override Type Target { get { return typeof(StingrayAI); } }
        internal override float Walk { get { return 3f; } }
        internal override float Run { get { return 6f; } }
        internal override float Radius { get { return 0.7f; } }
        internal override float Height { get { return 0.6f; } }
        internal override float CamHeight { get { return 1.6f; } }

        // Faster speeds while it flees, for ten seconds after it was hit or set running away.
        private const float FleeFast = 12f;
        /// <summary>
        /// Example: a hit under ten seconds ago gives 9 with the run key up and 12 with it down,
        /// against 3 and 6 otherwise.
        /// </summary>
        private const float FleeNormal = 9f;

        /// <summary>
        /// Either timer below 10 counts. CanCloak needs both above 10, so at exactly 10 it is
        /// neither fleeing nor able to cloak.
        /// </summary>
        private static bool Fleeing(StingrayAI s) { return s.timeSinceHitting < 10f || s.runAwayTimer < 10f; }
        /// <summary>
        /// State 1 is the cloak, so it cannot move while cloaked.
        /// </summary>
        internal override bool CanMove(EnemyAI e) { return e.currentBehaviourStateIndex != 1 && base.CanMove(e); }

        // It does not turn while it lunges out of the cloak.
        internal override bool CanTurn(EnemyAI e) { return CanMove(e) && ((StingrayAI)e).exitCloakLunge <= 0f; }
        internal override float Speed(EnemyAI e, bool sprint)
        {
            return Fleeing((StingrayAI)e) ? (sprint ? FleeFast : FleeNormal) : (sprint ? Run : Walk);
        }

        internal override bool Dash(EnemyAI e, out Vector3 dir, out float speed)
        {
            StingrayAI s = (StingrayAI)e;
            dir = e.transform.forward;
            speed = s.exitCloakLunge;
            // The dash speed is exitCloakLunge itself, along the current facing. It only dashes in
            // state 0, after leaving the cloak.
            return s.exitCloakLunge > 0f && e.currentBehaviourStateIndex == 0;
        }
        // Entering the cloak while stunned, lunging or fleeing is refused.
        private static bool CanCloak(StingrayAI s)
        {
            return s.currentBehaviourStateIndex == 0 && s.stunNormalizedTimer <= 0f && s.exitCloakLunge <= 0f
                && s.timeSinceHitting > 10f && s.runAwayTimer > 10f;
        }

        /// <summary>
        /// Null whenever it is not cloaked, since Ambush only works from state 1.
        /// </summary>
        internal override string PrimaryLabel(EnemyAI e) { return e.currentBehaviourStateIndex == 1 ? "Ambush" : null; }
        internal override string SecondaryLabel(EnemyAI e) { return CanCloak((StingrayAI)e) ? "Cloak" : null; }

        internal override string Status(EnemyAI e)
        {
            StingrayAI s = (StingrayAI)e;
            if (e.currentBehaviourStateIndex == 1) return "Cloaked";
            return Fleeing(s) ? "Fleeing" : null;
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            StingrayAI s = (StingrayAI)e;
            // Cleared on take so it does not head for a hiding spot or player chosen before
            // control began.
            s.hidingSpot.gotHidingSpot = false;
            s.choseTemporaryHidingSpot = false;
            e.targetPlayer = null;
        }

        // Ambush leaves the cloak facing where the player looks.
        internal override void PrimaryDown(EnemyAI e)
        {
            if (e.currentBehaviourStateIndex != 1) return;
            // Face is only called when a session is current, but the state switch happens either
            // way.
            if (Possession.Current != null) Possession.Current.Face(Look);
            e.SwitchToBehaviourState(0);
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            StingrayAI s = (StingrayAI)e;
            if (!CanCloak(s)) return;
            // Its position is sent to clients just before it switches into the cloak, where it
            // then stays put.
            e.SyncPositionToClients();
            e.SwitchToBehaviourState(1);
        }

        // Keeps it from picking hiding spots or targets on its own; while cloaked, its time in the state is held
        // at zero so it stays cloaked.
        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            StingrayAI s = (StingrayAI)e;
            s.hidingSpot.gotHidingSpot = false;
            s.choseTemporaryHidingSpot = false;
            e.targetPlayer = null;
            if (e.currentBehaviourStateIndex == 1) s.timeSpentInState = 0f;
        }
    }
}
