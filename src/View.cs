/*
 * Swaps rendering and the audio listener between the local player's camera and the rig's camera.
 * While the rig's camera is active, it makes occlusion culling, inside lighting, the sun and
 * indoor fog follow the side of the facility wall the camera is on, not the body's side. ToRig and
 * ToPlayer flip the Ours flag and the cached cam, and KeepOnRig takes the camera back if the game
 * switched it away. Start installs three Harmony patches, and all of them read the same EyeOutside
 * answer, cached for a quarter second.
 */
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// <summary>Switches the screen and the hearing between the player's camera and the mod's, and keeps culling, sun and fog on the camera's side of the facility wall.</summary>
    internal static class View
    {
        /// <summary>
        /// Tag passed to every Check and Hooks call in this class.
        /// </summary>
        internal const string Part = "Camera";
        /// <summary>
        /// ToRig sets this on the rig's camera, replacing whatever field of view it had.
        /// </summary>
        private const float NormalFov = 66f;

        /// <summary>True while the rig's camera is the active one.</summary>
        internal static bool Ours { get; private set; }

        /// <summary>The mod's camera while it is the active one.</summary>
        private static Camera cam;

        /// <summary>Whether the eye was outside the facility wall at the last check.</summary>
        private static bool eyeOutside;

        /// <summary>The game's insideLighting while it is being switched for the current lighting job.</summary>
        private static bool savedInside;

        /// <summary>Which value we put in over savedInside, so the game changing it mid-job wins.</summary>
        private static bool forcedInside;

        /// <summary>True between LightBefore and LightAfter when we switched it.</summary>
        private static bool restoreInside;

        /// <summary>Whether the camera and the body being on different sides of the facility wall was logged already.</summary>
        private static bool saidSide;
        /// <summary>Time of the next "where is the eye" re-check, so the per-frame patches read a cached answer.</summary>
        private static float nextSideCheck;

        /// <summary>Makes the mod's camera the one that renders and hears.</summary>
        internal static void ToRig(Rig rig, PlayerControllerB local)
        {
            // Without a round there is no camera to switch, so Ours stays false and nothing else
            // in this class acts.
            if (StartOfRound.Instance == null) return;
            rig.Cam.fieldOfView = NormalFov;
            StartOfRound.Instance.SwitchCamera(rig.Cam);
            // The player's own camera stops rendering, or both would render.
            if (local.gameplayCamera != null) local.gameplayCamera.enabled = false;
            local.ChangeAudioListenerToObject(rig.Cam.gameObject);
            cam = rig.Cam;
            // Zero makes the next EyeOutside read work the answer out at once, instead of reusing
            // one from before the switch.
            nextSideCheck = 0f;
            Ours = true;
        }

        /// <summary>Puts the mod's camera and the listener back on the rig when the game switched them away.</summary>
        internal static void KeepOnRig(Rig rig, PlayerControllerB local)
        {
            if (!Ours || StartOfRound.Instance == null || rig == null) return;
            // ToRig also moves the listener, so the return skips the listener check below.
            if (StartOfRound.Instance.activeCamera != rig.Cam || !rig.Cam.enabled)
            {
                ToRig(rig, local);
                Check.Info(Part, "the game switched cameras; back to ours");
                return;
            }
            // The listener is checked by its parent, which catches the game moving only the
            // listener while our camera still renders.
            if (StartOfRound.Instance.audioListener != null
                && StartOfRound.Instance.audioListener.transform.parent != rig.Cam.transform)
                local.ChangeAudioListenerToObject(rig.Cam.gameObject);
        }

        /// <summary>The ship's camera gets the screen back.</summary>
        internal static void ToPlayer(Rig rig, PlayerControllerB local)
        {
            if (!Ours) return;
            // Cleared first, so the patches stop acting even if the switch below throws.
            Ours = false;
            cam = null;
            try
            {
                var round = StartOfRound.Instance;
                if (local != null && round != null)
                {
                    // A living body gets its gameplay camera back; a dead one, or one without a
                    // camera, gets the spectator camera.
                    if (!local.isPlayerDead && local.gameplayCamera != null)
                    {
                        round.SwitchCamera(local.gameplayCamera);
                        local.ChangeAudioListenerToObject(local.gameplayCamera.gameObject);
                    }
                    else if (round.spectateCamera != null)
                    {
                        // The body is gone: the ship's own spectator camera.
                        round.SwitchCamera(round.spectateCamera);
                        local.ChangeAudioListenerToObject(round.spectateCamera.gameObject);
                    }
                }
            }
            catch (Exception e) { Check.Problem(Part, "giving the camera back: " + e.Message); }
            // Off before anything else enables a camera, so nothing colours our last frame.
            if (rig != null && rig.Cam != null) rig.Cam.enabled = false;
        }

        private static bool Away { get { return Ours && cam != null; } }
        /// <summary>Where the eye is now; the check is re-worked at most four times a second, several patches (culling, sun, fog) read the same answer.</summary>
        private static bool EyeOutside
        {
            get
            {
                // Example: a read at 10.0 s works the answer out and sets the next check to 10.25
                // s, so reads at 10.1 and 10.2 return the cached eyeOutside. With cam null, the
                // last answer is returned unchanged.
                if (cam != null && Time.time >= nextSideCheck)
                {
                    nextSideCheck = Time.time + 0.25f;
                    eyeOutside = Game.IsOutside(cam.transform.position);
                    var local = Game.Local;
                    // eyeOutside equal to isInsideFactory means the two sides differ: either the
                    // eye is outside with the body inside, or the eye is inside with the body
                    // outside. The note is logged once.
                    if (!saidSide && local != null && !local.isPlayerDead
                        && eyeOutside == local.isInsideFactory)
                    {
                        saidSide = true;
                        Check.Ok(Part, "camera and body on different sides of the facility wall: culling, sun and fog follow the camera");
                    }
                }
                return eyeOutside;
            }
        }

        internal static void Start()
        {
            // Each patch runs after or around the game's own method, so the values it sets
            // overwrite what the game just set.
            Hooks.Patch(Part, typeof(StartOfRound), "UpdateOcclusionCuller", Type.EmptyTypes,
                postfix: Hooks.Method(typeof(View), nameof(CullAroundCamera)));
            Hooks.Patch(Part, typeof(TimeOfDay), "SetInsideLightingDimness", new[] { typeof(bool), typeof(bool) },
                prefix: Hooks.Method(typeof(View), nameof(LightBefore)), postfix: Hooks.Method(typeof(View), nameof(LightAfter)));
            Hooks.Patch(Part, typeof(PlayerControllerB), "LateUpdate", Type.EmptyTypes,
                postfix: Hooks.Method(typeof(View), nameof(FogAroundCamera)));
        }

        // ---------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// While away, the occlusion culler follows the mod's camera inside the facility;
        /// with the eye outside it is set below the map screen's camera.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CullAroundCamera(StartOfRound __instance)
        {
            if (!Away) return;
            // With the eye outside, the culler is placed a fixed offset below the map screen's
            // camera rather than at the eye.
            if (EyeOutside)
            {
                if (__instance.mapScreen != null && __instance.mapScreen.mapCamera != null)
                    __instance.SetOcclusionCullerToPosition(__instance.mapScreen.mapCamera.transform.position + new Vector3(0f, -3.636f, 0f));
                return;
            }
            // With the eye inside, the culler sits at the camera itself.
            __instance.SetOcclusionCullerToPosition(cam.transform.position);
        }

        /// <summary>
        /// While away, the inside lighting is worked out for the side of the facility wall the eye is on
        /// instead of the body's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LightBefore(TimeOfDay __instance)
        {
            // Cleared on every call, so LightAfter never restores a value saved by an earlier
            // call.
            restoreInside = false;
            if (!Away) return; // Outside the mod the game works it out the way it always did.
            savedInside = __instance.insideLighting;
            forcedInside = !EyeOutside;
            __instance.insideLighting = forcedInside;
            restoreInside = true;
        }

        /// <summary>Puts the game's own value back, unless the game changed it while the lighting was worked out; the sun then shows where the eye is.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LightAfter(TimeOfDay __instance)
        {
            if (!restoreInside) return;
            restoreInside = false;
            // If insideLighting no longer equals forcedInside, the game wrote it during the call
            // and its value is kept; otherwise savedInside goes back.
            if (__instance.insideLighting == forcedInside) __instance.insideLighting = savedInside;
            bool outside = EyeOutside;
            // Both sun lights follow the eye: on while it is outside, off while it is inside.
            if (__instance.sunDirect != null) __instance.sunDirect.enabled = outside;
            if (__instance.sunIndirect != null) __instance.sunIndirect.enabled = outside;
        }

        /// <summary>
        /// While away, the indoor fog is on only while the eye is inside the facility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FogAroundCamera(PlayerControllerB __instance)
        {
            // LateUpdate runs for every player, so only the local player's pass changes the fog.
            if (!Away || __instance != Game.Local) return;
            RoundManager rm = RoundManager.Instance;
            if (rm != null && rm.indoorFog != null) rm.indoorFog.enabled = !EyeOutside;
        }
    }
}
