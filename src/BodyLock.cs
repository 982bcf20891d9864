/*
 * Keeps the local player's body from acting on his input while he is away from it. Start puts one
 * shared prefix on each listed input handler and on the look input, and a postfix on scanning, and
 * all of them read the static Away flag. Leave and Return go in pairs: Leave sets Away, disables
 * movement and draws the body whole. Return undoes only what Leave changed.
 */
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
namespace ControlCompanyReloaded
{
    /// <summary>
    /// While the local player is away from his body, its input handlers and its look input are
    /// skipped for him, and scanning is off. Movement input is disabled while he is out, and the
    /// body is drawn whole so that it can be watched from outside.
    /// </summary>
    internal static class BodyLock
    {
        internal const string Part = "Body lock";
        /// <summary>
        /// Each name is patched on its own, so a handler the game lacks costs only that handler.
        /// </summary>
        static readonly string[] handlers =
        {
            "Jump_performed", "Crouch_performed", "Interact_performed", "Discard_performed",
            "InspectItem_performed", "ItemSecondaryUse_performed", "ItemTertiaryUse_performed",
            "QEItemInteract_performed", "ScrollMouse_performed", "UseUtilitySlot_performed",
            "ActivateItem_performed", "ActivateItem_canceled", "OpenMenu_performed",
            "Emote1_performed", "Emote2_performed", "Look_performed", "SetFreeCamera_performed",
            "SpeedCheat_performed", "ClickHoldInteraction"
        };
        /// <summary>
        /// Set by Leave and cleared by Return. The prefixes here and BodyWalk's arrow keys read it.
        /// </summary>
        internal static bool Away;
        /// <summary>
        /// True only when Leave itself switched disableMoveInput on, so Return clears the flag only
        /// then. If the game had already disabled movement, it stays disabled on return.
        /// </summary>
        static bool setMoveFlag;
        internal static void Start()
        {
            var stop = Hooks.Method(typeof(BodyLock), nameof(SkipWhileAway));
            int missing = 0;
            foreach (var handler in handlers)
            {
                // Only PatchTargetMissing is counted and skipped; any other exception leaves
                // Start.
                try { Hooks.Patch(Part, typeof(PlayerControllerB), handler, null, stop, null); }
                catch (PatchTargetMissing)
                {
                    missing++;
                    Check.Info(Part, "the game has no PlayerControllerB." + handler + " (skipped)");
                }
            }
            Hooks.Patch(Part, typeof(PlayerControllerB), "PlayerLookInput", Type.EmptyTypes, stop, null);
            Hooks.Patch(Part, typeof(HUDManager), "CanPlayerScan", Type.EmptyTypes, null,
                Hooks.Method(typeof(BodyLock), nameof(NoScan)));
            if (missing > 0)
            {
                Check.Info(Part, missing + " input handler(s) not found; the rest are locked");
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool SkipWhileAway(PlayerControllerB __instance) => !(Away && __instance == Game.Local);
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void NoScan(ref bool __result)
        {
            // Otherwise the game's own answer stands.
            if (Away) __result = false;
        }
        internal static void Leave(PlayerControllerB local)
        {
            Away = true;
            if (!local.disableMoveInput)
            {
                local.disableMoveInput = true;
                setMoveFlag = true;
            }
            ShowBody(local, true);
        }
        internal static void Return(PlayerControllerB local)
        {
            Away = false;
            // With no body left, only the flag is cleared, so the next Leave starts fresh.
            if (local == null)
            {
                setMoveFlag = false;
                return;
            }
            if (setMoveFlag) local.disableMoveInput = false;
            setMoveFlag = false;
            ShowBody(local, false);
        }
        // Seen from outside, the body is drawn whole, without its first-person arms; back inside,
        // only its shadow is cast again.
        static void ShowBody(PlayerControllerB local, bool outside)
        {
            try
            {
                // A dead body is left as it is.
                if (local.isPlayerDead) return;
                if (local.thisPlayerModel != null)
                {
                    local.thisPlayerModel.shadowCastingMode = outside
                        ? UnityEngine.Rendering.ShadowCastingMode.On
                        : UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                }
                if (local.thisPlayerModelArms != null) local.thisPlayerModelArms.enabled = !outside;
            }
            catch (Exception ex) { Check.Problem(Part, "showing the body: " + ex.Message); }
        }
    }
}
