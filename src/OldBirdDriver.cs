/*
 * Lets a player drive the war robot. At patch time three of the game's own routines are skipped
 * while it is driven: the close-grab check, the search finish and the in-flight player search.
 * Holding primary fires: the robot enters state 1, re-aims along the look every tick, syncs the
 * aim every 0.25 s, and stops on release or once shootCooldown passes 4.75. Secondary arms a grab
 * on the ground or redirects the landing in flight. Interact queues a takeoff toward a spot down
 * the look, or lands near where the robot is. Crouch plays a voice line. Tick runs the flight and
 * grab clocks, which act between steps, and shares takeoffPending, firing and flightTarget with
 * the key handlers. OnTake clears the AI's own grab, aim and sight state, and give-back and
 * removal share Cleanup.
 */
using System;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace ControlCompanyReloaded
{
    internal sealed class OldBirdDriver : Driver
    {
        internal override Type Target { get { return typeof(RadMechAI); } }
        internal override float Radius { get { return 1.5f; } }
        internal override float Height { get { return 8; } }
        internal override float CamHeight { get { return 10; } }
        internal override float CamDistance { get { return 14; } }

        internal override void Patch()
        {
            // These three are handed to SkipWhileDriven, leaving grabs and flight to the keys
            // below.
            SkipWhileDriven(typeof(RadMechAI), "AttemptGrabIfClose", Type.EmptyTypes);
            SkipWhileDriven(typeof(RadMechAI), "FinishedCurrentSearchRoutine", Type.EmptyTypes);
            SkipWhileDriven(typeof(RadMechAI), "LookForPlayersInFlight", Type.EmptyTypes);
        }

        internal override bool CanMove(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            // TakeOff enters state 2 for flight, so that state blocks walking just as the flight
            // flags do.
            if (r.inFlyingMode || r.inSky || r.finishingFlight || e.currentBehaviourStateIndex == 2)
            {
                return false;
            }
            if (r.inTorchPlayerAnimation || r.attemptingGrab || r.waitingToAttemptGrab
                || r.disableWalking || r.aimingGun || !e.ventAnimationFinished)
            {
                return false;
            }
            // Movement is granted only while a step is under way (takingStep), and then only if
            // the base check also allows it.
            return r.takingStep && base.CanMove(e);
        }
        internal override bool CanTurn(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            return !r.inFlyingMode && !r.inTorchPlayerAnimation && !e.inSpecialAnimation && e.stunNormalizedTimer <= 0;
        }
        /// <summary>
        /// Ignores sprint and always takes the robot's current stepMovementSpeed.
        /// </summary>
        internal override float Speed(EnemyAI e, bool sprint) { return ((RadMechAI)e).stepMovementSpeed; }

        /// <summary>
        /// Always shown, though PrimaryDown may still refuse the press.
        /// </summary>
        internal override string PrimaryLabel(EnemyAI e) { return "Hold: missiles"; }
        // The grab only exists grounded, flight only in the sky - each takes its half of the key.
        internal override string SecondaryLabel(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            if (r.inFlyingMode)
            {
                // In flight the label appears only while airborne and not yet landing.
                return InSky(r) ? "Fly there" : null;
            }
            return CanGrab(e, r) ? "Grab" : null;
        }
        internal override string InteractLabel(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            // The key lifts it only where it stands with the sky above, the raycast searching to
            // 60 m.
            if (r.inFlyingMode)
            {
                return InSky(r) ? "Land" : null;
            }
            // An already queued takeoff hides the label.
            return !takeoffPending && CanTakeOff(e, r) ? "Fly" : null;
        }
        internal override string CrouchLabel(EnemyAI e) { return CanBroadcast((RadMechAI)e) ? "Broadcast" : null; }

        private static bool InSky(RadMechAI r) { return r.inSky && !r.finishingFlight; }

        // Only grounded and with nothing else underway.
        private bool CanGrab(EnemyAI e, RadMechAI r)
        {
            // attemptGrabTimer must be below zero, so a new grab waits until GrabClock has counted
            // the last one down.
            return e.currentBehaviourStateIndex != 2 && !e.inSpecialAnimation && !r.attemptingGrab
                && !r.waitingToAttemptGrab && r.attemptGrabTimer < 0 && !r.inTorchPlayerAnimation
                && !r.inFlyingMode && !takeoffPending;
        }

        internal override string Status(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            // Checks run in priority order. Torching outranks everything, a failed spot search
            // shows for 2 s after it, and "Firing" appears only when nothing else applies.
            if (r.inTorchPlayerAnimation) { return "Torching a player"; }
            if (Time.time < noSpotUntil) { return "No landing spot"; }
            if (r.finishingFlight) { return "Landing"; }
            if (r.inFlyingMode) { return "Flying"; }
            if (takeoffPending) { return "Taking off"; }
            if (r.attemptingGrab) { return "Grabbing"; }
            return firing ? "Firing" : null;
        }

        // Grounded, free of other actions, not stunned and with open sky above.
        private bool CanTakeOff(EnemyAI e, RadMechAI r)
        {
            return e.currentBehaviourStateIndex != 2 && !r.inFlyingMode
                && !e.inSpecialAnimation && !r.inTorchPlayerAnimation && !r.attemptingGrab
                && !r.waitingToAttemptGrab && e.stunNormalizedTimer <= 0
                && e.ventAnimationFinished && OpenSky(r);
        }

        // Memoised for a quarter second.
        private float skyCheckedAt = -1;
        private bool skyOpen;

        private bool OpenSky(RadMechAI r)
        {
            // A skyCheckedAt of -1 means no check yet, and OnTake resets it so a new drive casts
            // at once. For example, a check at 10.0 is reused until 10.25.
            if (skyCheckedAt >= 0 && Time.time - skyCheckedAt < 0.25f)
            {
                return skyOpen;
            }
            skyCheckedAt = Time.time;
            // Cast straight up from 9.62 m above the root.
            skyOpen = !UnityEngine.Physics.Raycast(
                r.transform.position + Vector3.up * 9.62f, Vector3.up, 60,
                StartOfRound.Instance.collidersAndRoomMaskAndDefault,
                QueryTriggerInteraction.Ignore);
            return skyOpen;
        }

        /// <summary>
        /// Radii for SpotBelow: one sample at the robot's own point, then eight each at 10 m and 20
        /// m, 17 candidates in all.
        /// </summary>
        private static readonly float[] Rings = new[] { 0f, 10f, 20f };

        // The look's own surface when the look reaches one, else the ground under a point 60 m
        // out along it.
        private static bool LandingSpot(RadMechAI r, out Vector3 spot)
        {
            spot = Vector3.zero;
            int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault;
            RaycastHit hit;
            Vector3 candidate;
            // The look ray searches up to 300 m.
            if (Physics.Raycast(Driver.LookFrom, Driver.Look, out hit, 300, mask, QueryTriggerInteraction.Ignore))
            {
                candidate = hit.point;
            }
            else
            {
                // Flattens the look. A near-vertical look, with a horizontal part under 0.1 m
                // long, has no heading and fails.
                Vector3 level = Driver.Look;
                level.y = 0;
                if (level.sqrMagnitude < 0.01f)
                {
                    return false;
                }
                // The 60 m is measured horizontally from the robot's root, not from LookFrom.
                candidate = Ground(r.transform.position + level.normalized * 60);
            }
            return Landable(candidate, out spot);
        }

        // Rings around the robot: the first landable spot they offer, nothing when none does.
        private static bool SpotBelow(RadMechAI r, out Vector3 spot)
        {
            Vector3 from = r.transform.position;
            foreach (float radius in Rings)
            {
                // For example, i=2 on the 10 m ring samples 10 m along forward rotated 90° about
                // the vertical.
                int samples = radius == 0 ? 1 : 8;
                for (int i = 0; i < samples; i++)
                {
                    Vector3 offset = radius == 0
                        ? Vector3.zero
                        : Quaternion.Euler(0, i * 45, 0) * Vector3.forward * radius;
                    // Returns on the first landable candidate, so nearer rings win.
                    if (Landable(Ground(from + offset), out spot))
                    {
                        return true;
                    }
                }
            }
            spot = Vector3.zero;
            return false;
        }

        private static Vector3 Ground(Vector3 point)
        {
            RaycastHit hit;
            // Casts down from 100 m above the point for 300 m. With no hit, the point is returned
            // unchanged.
            if (Physics.Raycast(
                point + Vector3.up * 100, Vector3.down, out hit, 300,
                StartOfRound.Instance.collidersAndRoomMaskAndDefault,
                QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return point;
        }

        // On the navmesh, open above and outside.
        private static bool Landable(Vector3 point, out Vector3 spot)
        {
            spot = Vector3.zero;
            RoundManager rounds = RoundManager.Instance;
            if (rounds == null)
            {
                return false;
            }
            // Snaps to the navmesh within 10 m, and GotNavMeshPositionResult then reports whether
            // a position was found.
            Vector3 on = rounds.GetNavMeshPosition(point, default(NavMeshHit), 10, -353);
            if (!rounds.GotNavMeshPositionResult)
            {
                return false;
            }
            // The snapped point needs 15 m of clear space above it.
            if (Physics.Raycast(
                on, Vector3.up, 15, StartOfRound.Instance.collidersAndRoomMaskAndDefault,
                QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            if (!Game.IsOutside(on))
            {
                return false;
            }
            spot = on;
            return true;
        }

        // allowedToLand decides the pick: below where it stands, or down the look.
        private void NewLandingSpot(RadMechAI r, bool allowedToLand)
        {
            Vector3 spot;
            if (!(allowedToLand ? SpotBelow(r, out spot) : LandingSpot(r, out spot)))
            {
                // A failed search shows "No landing spot" for 2 s and leaves the current flight
                // target untouched.
                noSpotUntil = Time.time + 2;
                return;
            }
            // A zero clears that status at once.
            noSpotUntil = 0;
            flightTarget = spot;
            r.ChangeFlightLandingPosition(spot);
            Check.Ok(Part, allowedToLand ? "came down where it was on the player's key" : "flew on to where the player looked");
        }

        // In flight, lands near where it is; grounded, takes off toward the look.
        internal override void Interact(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            if (r.inFlyingMode)
            {
                if (InSky(r))
                {
                    NewLandingSpot(r, true);
                }
                return;
            }
            if (takeoffPending || !CanTakeOff(e, r))
            {
                return;
            }
            Vector3 spot;
            // A takeoff is queued only once a spot exists; with none, only the 2 s status appears.
            if (!LandingSpot(r, out spot))
            {
                noSpotUntil = Time.time + 2;
                return;
            }
            // PrimaryDown refuses fire while a takeoff is pending, so any ongoing fire and charge
            // are ended first.
            StopFiring(r);
            r.SetChargingForward(false);
            flightTarget = spot;
            takeoffPending = true;
            // Starts the 3 s limit that FlightClock enforces.
            pendingSince = Time.time;
            // Held off its next step until it takes off.
            r.disableWalking = true;
        }

        /// <summary>
        /// Set by Interact and cleared by TakeOff, the FlightClock give-up, OnTake and Cleanup.
        /// </summary>
        private bool takeoffPending;
        private Vector3 flightTarget;
        private float pendingSince;
        /// <summary>
        /// Time until which Status reports no landing spot; zero clears it.
        /// </summary>
        private float noSpotUntil;

        private void TakeOff(EnemyAI e, RadMechAI r)
        {
            takeoffPending = false;
            e.SwitchToBehaviourState(2);
            // Flight is entered locally and then on clients, with the same target.
            r.EnterFlight(flightTarget);
            r.EnterFlightClientRpc(flightTarget);
            // flewFromKey arms the landing report in FlightClock, and saidSky re-arms the one-time
            // in-sky log.
            flewFromKey = true;
            saidSky = false;
            Check.Ok(Part, "took off on the player's key");
        }

        private bool flewFromKey;
        private bool saidSky;
        private void FlightClock(EnemyAI e, RadMechAI r)
        {
            if (takeoffPending)
            {
                // Gives up when the gates close or after three seconds; otherwise takes off
                // between steps.
                if (!CanTakeOff(e, r) || Time.time - pendingSince > 3)
                {
                    takeoffPending = false;
                    r.disableWalking = false;
                }
                else if (!r.takingStep)
                {
                    TakeOff(e, r);
                }
            }
            if (r.inFlyingMode && r.inSky && !saidSky)
            {
                saidSky = true;
                Check.Info(Part, "in the sky; above the root: "
                    + "flying eye " + Above(r, r.flyingModeEye) + ", "
                    + "torso " + Above(r, r.torsoContainer) + ", "
                    + "centre " + Above(r, r.centerPosition) + " m");
            }
            // A flight counts as finished once flight mode ends and the state is back to 0.
            if (flewFromKey && !r.inFlyingMode && e.currentBehaviourStateIndex == 0)
            {
                flewFromKey = false;
                // The landing may settle away from the chosen position; say so.
                Vector3 gap = r.transform.position - flightTarget;
                gap.y = 0;
                // Under 3 m of horizontal gap counts as on target. For example, 2.4 m reports the
                // chosen spot, and 7.6 m reports "landed 8 m from…".
                Check.Ok(Part, gap.magnitude < 3 ? "landed where the player chose"
                    : "landed " + gap.magnitude.ToString("0") + " m from where the player chose");
            }
        }

        private static string Above(RadMechAI r, Transform t)
        {
            // Height above the root to one decimal, or "none" for a missing transform.
            return t == null ? "none" : (t.position.y - r.transform.position.y).ToString("0.0");
        }

        // Grounded, its root; flying, the highest of its eyes.
        internal override Transform CameraTarget(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            Transform t = e.transform;
            if (!r.inFlyingMode)
            {
                return t;
            }
            // Starting from the root, each eye replaces the pick only if it exists and sits
            // strictly higher.
            t = Higher(t, r.flyingModeEye);
            t = Higher(t, r.torsoContainer);
            t = Higher(t, r.centerPosition);
            return t;
        }

        private static Transform Higher(Transform a, Transform b)
        {
            return b != null && b.position.y > a.position.y ? b : a;
        }

        private float nextBroadcast;
        private bool CanBroadcast(RadMechAI r)
        {
            AudioClip[] clips = r.enemyType != null ? r.enemyType.audioClips : null;
            // Needs the second local LRAD source to be idle, more than four clips, and 0.5 s since
            // the last broadcast.
            return r.LocalLRADAudio2 != null && clips != null && clips.Length > 4 && !r.LocalLRADAudio2.isPlaying && Time.time >= nextBroadcast;
        }
        internal override void Crouch(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            if (!CanBroadcast(r))
            {
                return;
            }
            nextBroadcast = Time.time + 0.5f;
            // Any of the clips from index 4 on.
            int clip = UnityEngine.Random.Range(4, r.enemyType.audioClips.Length);
            r.LocalLRADAudio2.clip = r.enemyType.audioClips[clip];
            r.LocalLRADAudio2.Play();
            // Played locally first, then sent by index so clients play the same clip.
            r.ChangeBroadcastClipClientRpc(clip);
            Check.Ok(Part, "broadcast a voice line on the player's key");
        }

        private bool firing;

        internal override void OnTake(EnemyAI e)
        {
            // Clears driver state left from any earlier drive before touching the robot.
            base.OnTake(e);
            firing = false;
            takeoffPending = false;
            flewFromKey = false;
            skyCheckedAt = -1;
            RadMechAI r = (RadMechAI)e;
            // A grab the AI had queued is dropped, and its walking hold is released.
            if (r.waitingToAttemptGrab)
            {
                r.waitingToAttemptGrab = false;
                r.disableWalking = false;
            }
            r.SetChargingForward(false);
            if (r.aimingGun)
            {
                r.SetAimingGun(false);
            }
            // Line of sight is cleared locally and on clients, and the focused threat is dropped.
            r.hasLOS = false;
            r.SetHasLineOfSightClientRpc(false);
            r.focusedThreatTransform = null;
            // The firing state falls back to 0 unless a torch is under way.
            if (e.currentBehaviourStateIndex == 1 && !r.inTorchPlayerAnimation)
            {
                e.SwitchToBehaviourState(0);
            }
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            // Refuses when shootCooldown is above 1, or while grabbing, flying, awaiting takeoff,
            // stunned or torching.
            if (r.shootCooldown > 1 || r.attemptingGrab || r.inFlyingMode || takeoffPending || e.stunNormalizedTimer > 0 || r.inTorchPlayerAnimation)
            {
                return;
            }
            firing = true;
            // Aim fills aimPoint before TellAim sends it; hasLOS is set locally only.
            e.SwitchToBehaviourState(1);
            Aim(r);
            r.hasLOS = true;
            TellAim(r);
            r.SetAimingGun(true);
        }

        private float nextAimSync;
        private void TellAim(RadMechAI r)
        {
            nextAimSync = Time.time + 0.25f;
            // Clients receive no line of sight and a threat target of the robot's own
            // NetworkObject at aimPoint. This call also restarts the 0.25 s sync timer.
            r.SetHasLineOfSightClientRpc(false);
            r.SetTargetToThreatClientRpc(r.NetworkObject, aimPoint);
        }

        internal override void PrimaryUp(EnemyAI e)
        {
            StopFiring((RadMechAI)e);
        }

        private void StopFiring(RadMechAI r)
        {
            // Repeat calls do nothing, so PrimaryUp, Tick, Interact and Cleanup may all call it.
            if (!firing)
            {
                return;
            }
            firing = false;
            r.SetAimingGun(false);
            r.hasLOS = false;
            r.SetHasLineOfSightClientRpc(false);
            r.focusedThreatTransform = null;
            if (r.currentBehaviourStateIndex == 1)
            {
                r.SwitchToBehaviourState(0);
            }
        }

        // Where the key looks; a point closer than 6 m is pushed out to 6 m along the look.
        private Vector3 aimPoint;

        private void Aim(RadMechAI r)
        {
            // Falls back to 40 m along the look when the 120 m ray hits nothing.
            Vector3 aim = Driver.LookFrom + Driver.Look * 40;
            RaycastHit hit;
            if (Physics.Raycast(
                Driver.LookFrom, Driver.Look, out hit, 120,
                StartOfRound.Instance.collidersAndRoomMaskAndDefault,
                QueryTriggerInteraction.Ignore))
            {
                aim = hit.point;
            }
            // For example, a hit 3 m from the root becomes the point 6 m along the look from the
            // root.
            if (Vector3.Distance(aim, r.transform.position) < 6)
            {
                aim = r.transform.position + Driver.Look * 6;
            }
            if (r.targetedThreat != null)
            {
                // The targeted threat's last seen position is moved to the aim point.
                r.targetedThreat.lastSeenPosition = aim;
            }
            r.focusedThreatTransform = null;
            aimPoint = aim;
        }

        // In flight, picks a new landing spot down the look; grounded, readies a grab.
        internal override void SecondaryDown(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            if (r.inFlyingMode)
            {
                // Redirects also need Driver.Ready to pass on nextRedirect with 0.3 s.
                if (InSky(r) && Driver.Ready(ref nextRedirect, 0.3f))
                {
                    NewLandingSpot(r, false);
                }
                return;
            }
            if (!CanGrab(e, r))
            {
                return;
            }
            // Only arms the grab; GrabClock starts it after the current step, and walking is held
            // until then.
            r.waitingToAttemptGrab = true;
            r.disableWalking = true;
        }

        // Starts a waiting grab once the step is done, and ends a grab that caught nobody.
        private static void GrabClock(EnemyAI e, RadMechAI r)
        {
            // Nothing runs during a special animation or in flight state 2.
            if (e.inSpecialAnimation || e.currentBehaviourStateIndex == 2)
            {
                return;
            }
            if (r.waitingToAttemptGrab)
            {
                if (r.takingStep)
                {
                    return;
                }
                r.waitingToAttemptGrab = false;
                r.StartGrabAttempt();
                Check.Ok("OldBirdDriver", "opened its claw on the player's key");
                return;
            }
            if (r.attemptingGrab)
            {
                // Counts the grab down here; once below zero the grab ends. Afterwards the timer
                // keeps falling while at or above zero, which CanGrab waits out.
                r.attemptGrabTimer -= Time.deltaTime;
                if (r.attemptGrabTimer < 0)
                {
                    r.FinishAttemptGrab();
                    Check.Ok("OldBirdDriver", "a grab that caught nobody ended by itself");
                }
            }
            else if (r.attemptGrabTimer >= 0)
            {
                r.attemptGrabTimer -= Time.deltaTime;
            }
        }

        private float nextRedirect;
        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            RadMechAI r = (RadMechAI)e;
            // Both clocks run on every tick, even when not firing.
            FlightClock(e, r);
            GrabClock(e, r);
            if (!firing)
            {
                return;
            }
            if (r.shootCooldown > 4.75f)
            {
                StopFiring(r);
                return;
            }
            // Reasserts state 1 each tick in case something else switched it.
            if (r.currentBehaviourStateIndex != 1)
            {
                r.SwitchToBehaviourState(1);
            }
            Aim(r);
            // Re-aims on every tick but sends the aim at most every 0.25 s.
            if (Time.time >= nextAimSync)
            {
                TellAim(r);
            }
        }

        internal override void OnGiveBack(EnemyAI e) { Cleanup((RadMechAI)e); }
        internal override void BeforeRemove(EnemyAI e) { Cleanup((RadMechAI)e); }

        /// <summary>
        /// Undoes whatever the keys may have left running: fire, charging, a queued or open grab,
        /// and a queued takeoff, along with its walking hold.
        /// </summary>
        private void Cleanup(RadMechAI r)
        {
            StopFiring(r);
            r.SetChargingForward(false);
            if (r.waitingToAttemptGrab)
            {
                r.waitingToAttemptGrab = false;
                r.disableWalking = false;
            }
            if (r.attemptingGrab)
            {
                r.FinishAttemptGrab();
            }
            if (takeoffPending)
            {
                takeoffPending = false;
                r.disableWalking = false;
            }
        }

        internal override bool ReadyToRemove(EnemyAI e)
        {
            RadMechAI r = (RadMechAI)e;
            // Removal waits while the robot is torching. On the ground it also waits out any
            // special animation; in flight it does not.
            return !r.inTorchPlayerAnimation && (r.inFlyingMode || !e.inSpecialAnimation);
        }
    }
}
