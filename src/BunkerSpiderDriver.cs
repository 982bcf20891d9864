/*
 * Lets a player drive the web-laying spider, whose body mesh normally trails its movement capsule.
 * Each Tick pulls the mesh onto the capsule, turns it toward the capsule's heading and feeds a
 * smoothed stride into its velocity. On the server, SendPosition sends the mesh's place to other
 * clients once it has changed enough. Patch wraps the spider's Update with HideState and
 * ShowState, so while driven Update sees state 3 and the real state is put back afterwards; the
 * chase trigger is also skipped while driven. The primary key shoots a web, the interact key picks
 * up or hangs a body, and removal waits for spooling to end.
 */
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class BunkerSpiderDriver : Driver
    {
        /// <summary>
        /// State index written in during Update while driven; HideState never saves this value as
        /// the real state.
        /// </summary>
        const int NoState = 3;
        /// <summary>
        /// Metres per second the mesh moves toward the capsule.
        /// </summary>
        const float CatchUp = 25f;
        /// <summary>
        /// Gap in metres beyond which the mesh jumps straight onto the capsule.
        /// </summary>
        const float SnapGap = 15f;
        /// <summary>
        /// Degrees per second the mesh may turn toward the capsule's heading.
        /// </summary>
        const float BodyTurn = 720f;
        /// <summary>
        /// Static, so one value serves every spider; it holds the index saved by HideState until
        /// ShowState restores it.
        /// </summary>
        static int realState;

        Quaternion facing = Quaternion.identity;
        float nextWeb;
        Vector3 stride;
        Vector3 placed;  // where the driver last put the body, to see whether the game moved it
        /// <summary>
        /// False until the first placement, so the moved-body check has something to compare
        /// against.
        /// </summary>
        bool placedOnce;
        /// <summary>
        /// saidLocked and saidSent make their Check.Ok reports fire only once.
        /// </summary>
        bool saidLocked;
        bool saidSent;
        /// <summary>
        /// Web count taken when a web was requested; -1 means no web is being awaited.
        /// </summary>
        int websBefore = -1;

        internal override Type Target { get { return typeof(SandSpiderAI); } }
        internal override float Walk { get { return 4.25f; } }
        internal override float Run { get { return 6f; } }
        internal override float Radius { get { return 0.6f; } }
        internal override float Height { get { return 1.2f; } }
        internal override float CamHeight { get { return 2f; } }

        internal override void Patch()
        {
            Hooks.Patch(Part, typeof(SandSpiderAI), "Update", Type.EmptyTypes,
                Hooks.Method(typeof(BunkerSpiderDriver), "HideState"),
                Hooks.Method(typeof(BunkerSpiderDriver), "ShowState"));
            SkipWhileDriven(typeof(SandSpiderAI), "TriggerChaseWithPlayer", null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void HideState(SandSpiderAI __instance)
        {
            if (!Possession.Driving(__instance)) return;
            // Only a real index is saved, so a second HideState before ShowState cannot store 3
            // over it.
            if (__instance.currentBehaviourStateIndex != NoState) realState = __instance.currentBehaviourStateIndex;
            __instance.currentBehaviourStateIndex = NoState;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowState(SandSpiderAI __instance)
        {
            // The index is restored only if it is still 3, so a state change made during Update is
            // kept.
            if (__instance.currentBehaviourStateIndex != NoState || !Possession.Driving(__instance)) return;
            __instance.currentBehaviourStateIndex = realState;
        }

        internal override Transform CameraTarget(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            return s.meshContainer != null ? s.meshContainer : e.transform;
        }
        internal override bool CanMove(EnemyAI e) { return !((SandSpiderAI)e).spoolingPlayerBody && base.CanMove(e); }

        internal override string PrimaryLabel(EnemyAI e) { return "Web"; }
        internal override string InteractLabel(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            if (s.currentlyHeldBody != null) return "Hang body";
            return BodyNear(s) != null ? "Pick up body" : null;
        }

        internal override string Status(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            return "Webs: " + (s.webTraps != null ? s.webTraps.Count : 0);
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            var s = (SandSpiderAI)e;
            s.lookingForWallPosition = false;
            s.onWall = false;
            s.navigateMeshTowardsPosition = true;
            // Turning starts from the mesh's current rotation, so the body does not snap when
            // control is taken.
            facing = s.meshContainer != null ? s.meshContainer.rotation : e.transform.rotation;
            stride = Vector3.zero;
            placedOnce = false;
            websBefore = -1;
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            var s = (SandSpiderAI)e;
            var tr = s.meshContainer;
            if (tr == null) return;
            float dt = Time.deltaTime;
            Vector3 behind = s.meshContainerPosition;
            Vector3 cap = e.transform.position;

            // Example: with the mesh 1 m behind at 60 fps, each step is 25/60 ≈ 0.42 m, so it
            // reaches the capsule in three frames; with a gap over 15 m it jumps at once.
            bool beyond = Vector3.Distance(behind, cap) > SnapGap;
            Vector3 place = beyond ? cap : Vector3.MoveTowards(behind, cap, CatchUp * dt);

            Quaternion heading = Quaternion.Euler(0f, e.transform.eulerAngles.y, 0f);
            facing = Quaternion.RotateTowards(facing, heading, BodyTurn * dt);
            // Only the owner checks whether the mesh moved more than 2 cm (0.0004 = 0.02²) since
            // the last Tick placed it.
            if (placedOnce && s.IsOwner)
            {
                if ((behind - placed).sqrMagnitude > 0.0004f)
                    Check.Problem(Part, "the game moved the body by itself while the player drove it");
                else if (moving && !saidLocked && place == cap)
                {
                    saidLocked = true;
                    Check.Ok(Part, "the body stayed on the capsule while walking");
                }
            }
            s.meshContainerPosition = place;
            s.meshContainerTarget = place;
            s.meshContainerTargetRotation = facing;
            tr.position = place;
            tr.rotation = facing;
            placed = place;
            placedOnce = true;

            // The stride target is this frame's step from where the mesh was to its placement, and
            // zero after a jump.
            Vector3 target = beyond ? Vector3.zero : place - behind;
            // Gaps shorter than 0.3·dt, i.e. a catch-up slower than 0.3 m/s, count as standing
            // still.
            if (target.sqrMagnitude < 0.09f * dt * dt) target = Vector3.zero;
            // Lerping a quarter of the way each frame smooths the velocity fed to the animation.
            stride = Vector3.Lerp(stride, target, 0.25f);
            s.averageVelocity = stride;

            // A web counts as laid once the trap count goes above the count stored by Web.
            if (websBefore >= 0 && s.webTraps != null && s.webTraps.Count > websBefore)
            {
                websBefore = -1;
                Check.Ok(Part, "laid a web");
            }
        }

        internal override void SendPosition(EnemyAI e)
        {
            base.SendPosition(e);
            var s = (SandSpiderAI)e;
            var tr = s.meshContainer;
            // Only the server sends, and only after the base position has been sent.
            if (tr == null || !s.IsServer) return;
            bool still = stride.sqrMagnitude < 1e-6f;
            float far = (tr.position - s.meshContainerServerPosition).sqrMagnitude;
            float turned = Quaternion.Angle(tr.rotation, Quaternion.Euler(s.meshContainerServerRotation));
            // Sending is skipped while the mesh has moved less than 2 cm and turned less than 1°
            // when still, or less than 25 cm (0.0625 = 0.25²) and 4° when moving.
            if (far < (still ? 0.0004f : 0.0625f) && turned < (still ? 1f : 4f)) return;
            s.meshContainerServerPosition = tr.position;
            s.meshContainerServerRotation = tr.eulerAngles;
            s.SyncMeshContainerPositionClientRpc(s.meshContainerServerPosition, s.meshContainerServerRotation);
            if (!saidSent) { saidSent = true; Check.Ok(Part, "sent the body's place and facing to the other players"); }
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            if (s.abdomen == null || Time.time < nextWeb) return;
            // The flattened look direction is tried first; when looking nearly straight up or down
            // (flat length under 0.1), the body's flattened forward direction is used instead.
            var fwd = Driver.Look; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) { fwd = e.transform.forward; fwd.y = 0f; }
            if (Web(s, fwd.normalized)) return;
            // If the flat shot fails and the player looks down more than slightly, it is retried
            // along the full look direction.
            if (Driver.Look.y < -0.05f) Web(s, Driver.Look.normalized);
        }

        bool Web(SandSpiderAI s, Vector3 dir)
        {
            int mask = StartOfRound.Instance.collidersAndRoomMask;
            RaycastHit h;
            // The hit must lie 2 to 7 m from a point 0.4 m above the abdomen, and ground must lie
            // within 10 m below; the web then spans from 0.2 m above that ground to the hit.
            if (!Physics.Raycast(s.abdomen.position + Vector3.up * 0.4f, dir, out h, 7f, mask, QueryTriggerInteraction.Ignore) || h.distance < 2f) return false;
            var far = h.point;
            if (!Physics.Raycast(s.abdomen.position, Vector3.down, out h, 10f, mask, QueryTriggerInteraction.Ignore)) return false;
            websBefore = s.webTraps != null ? s.webTraps.Count : 0;
            // The 1.5 s cooldown starts only when a web is actually requested.
            nextWeb = Time.time + 1.5f;
            s.SpawnWebTrapServerRpc(h.point + Vector3.up * 0.2f, far);
            return true;
        }

        internal override void Interact(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            if (s.currentlyHeldBody != null)
            {
                s.HangBodyFromCeiling();
                s.SpiderHangBodyServerRpc();
                // Success is reported only if hanging cleared the held body locally.
                if (s.currentlyHeldBody == null) Check.Ok(Part, "hung a body");
                return;
            }
            var p = BodyNear(s);
            if (p == null) return;
            // The spooled flag is cleared before the grab, both locally and then through the
            // server.
            s.spooledPlayerBody = false;
            s.GrabBody(p.deadBody);
            s.GrabBodyServerRpc((int)p.playerClientId);
            Check.Ok(Part, "picked up a body");
        }

        static PlayerControllerB BodyNear(SandSpiderAI s)
        {
            var from = s.meshContainer != null ? s.meshContainer.position : s.transform.position;
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                if (p == null || !p.isPlayerDead || p.deadBody == null || p.deadBody.deactivated) continue;
                var parts = p.deadBody.bodyParts;
                // Body part 6 gives the body's position, so the array must have at least seven
                // entries; the first player whose body is within 3.7 m wins.
                if (parts == null || parts.Length <= 6 || parts[6] == null) continue;
                if (Vector3.Distance(parts[6].transform.position, from) < 3.7f) return p;
            }
            return null;
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            s.overrideSpiderLookRotation = false;
            // Control returns in state 1 if a body is still held, otherwise in state 0.
            e.SwitchToBehaviourState(s.currentlyHeldBody != null ? 1 : 0);
        }
        internal override void BeforeRemove(EnemyAI e)
        {
            var s = (SandSpiderAI)e;
            if (s.currentlyHeldBody != null)
            {
                s.HangBodyFromCeiling();
                s.SpiderHangBodyServerRpc();
            }
        }
        internal override bool ReadyToRemove(EnemyAI e)
        {
            return !((SandSpiderAI)e).spoolingPlayerBody;
        }
    }
}
