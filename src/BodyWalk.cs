/*
 * Lets the arrow keys drive the local body while its owner is away from it and walking is switched
 * on. ArrowsIn is a postfix on the player's SetFaceUnderwaterFilters. It overwrites the move input
 * with the up and down keys, so the game's own movement code walks the body. Turn rotates the body
 * with left and right and sends its facing through the rotation RPC, at most every 0.05 s while
 * turning. It sends once more when the turn ends. Stop and Toggle make sure that last send also
 * happens when walking is switched off.
 */
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
namespace ControlCompanyReloaded
{
    /// <summary>
    /// The arrow keys, pointed at the body while its owner is away from it.
    /// <para>
    /// Up and down walk it through the game's own move input; left and right turn it. The turn
    /// is told to the other players with the game's own rotation RPC, spaced out.
    /// </para>
    /// </summary>
    internal static class BodyWalk
    {
        internal const string Part = "Body walk";
        /// <summary>
        /// Degrees per second: holding right for half a second turns the body 75 degrees.
        /// </summary>
        const float TurnSpeed = 150f;
        /// <summary>
        /// Seconds between rotation RPCs while turning. At 50 frames per second, every third frame
        /// sends (0.02 + 0.02 + 0.02 = 0.06).
        /// </summary>
        const float SendEvery = 0.05f;
        static float sinceSent;
        /// <summary>
        /// Whether the last Turn rotated the body. It triggers the final send once the keys are let
        /// go.
        /// </summary>
        static bool turning;
        static bool saidWalk, saidTurn, saidSent;
        /// <summary>
        /// Independent of BodyLock.Away; ArrowsIn needs both.
        /// </summary>
        internal static bool On { get; private set; }
        internal static void Start()
        {
            Hooks.Patch(Part, typeof(PlayerControllerB), "SetFaceUnderwaterFilters", Type.EmptyTypes, null,
                Hooks.Method(typeof(BodyWalk), nameof(ArrowsIn)));
        }
        internal static bool Can(PlayerControllerB p)
        {
            return p != null && p.isPlayerControlled && !p.isPlayerDead;
        }
        internal static void Toggle(PlayerControllerB p)
        {
            On = !On;
            // Switching off sends the body's resting facing if it was turning.
            if (!On) Stop(p);
            Check.Info(Part, On ? "on: the arrow keys walk the body" : "off");
        }
        // The body does not walk or turn while its owner is busy in a menu, the chat, the
        // terminal or an interaction.
        static bool Free(PlayerControllerB p)
        {
            // Special interaction animations block walking, except ladder climbing and the
            // shocking minigame.
            return !p.isTypingChat && !p.inTerminalMenu && !p.inVehicleAnimation &&
                   (p.quickMenuManager == null || !p.quickMenuManager.isMenuOpen) &&
                   (!p.inSpecialInteractAnimation || p.isClimbingLadder || p.inShockingMinigame);
        }
        static float Axis(Key plus, Key minus)
        {
            // Both keys held cancel out: 1 - 1 = 0.
            return (plus.Held ? 1f : 0f) - (minus.Held ? 1f : 0f);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ArrowsIn(PlayerControllerB __instance)
        {
            if (!On || !BodyLock.Away || __instance != Game.Local ||
                Keys.BodyForward == null || !Can(__instance) || !Free(__instance)) return;
            float forward = Axis(Keys.BodyForward, Keys.BodyBack);
            // X stays 0, so the body never strafes; left and right go to Turn instead.
            __instance.moveInputVector = new Vector2(0f, forward);
            if (forward != 0f && !saidWalk)
            {
                saidWalk = true;
                Check.Ok(Part, "the arrow keys walked the body");
            }
        }
        // Turns the body with the left and right keys, and sends its facing while it turns and
        // once more when it stops.
        internal static void Turn(PlayerControllerB p, bool keysOff)
        {
            if (!On || p == null || !Can(p) || p.thisPlayerBody == null) return;
            sinceSent += Time.deltaTime;
            // keysOff or a busy owner count as no key held. That also ends a turn with its final
            // send.
            float across = keysOff || !Free(p) ? 0f
                : Axis(Keys.BodyRight, Keys.BodyLeft);
            if (across != 0f)
            {
                // Rotates about the body's own Y axis.
                p.thisPlayerBody.Rotate(0f, across * TurnSpeed * Time.deltaTime, 0f, Space.Self);
                turning = true;
                if (!saidTurn)
                {
                    saidTurn = true;
                    Check.Ok(Part, "the arrow keys turned the body");
                }
                if (sinceSent >= SendEvery) Send(p, false);
            }
            else if (turning)
            {
                // The final send ignores the 1.5 degree threshold, so the others see the exact
                // resting facing.
                turning = false;
                Send(p, true);
            }
        }
        internal static void Stop(PlayerControllerB p)
        {
            if (turning && p != null && Can(p) && p.thisPlayerBody != null) Send(p, true);
            turning = false;
        }
        static void Send(PlayerControllerB p, bool always)
        {
            float y = p.thisPlayerBody.localEulerAngles.y;
            // DeltaAngle wraps around. From 359 to 1 is 2 degrees, which is sent; from 359 to 0.5
            // is 1.5, which is skipped.
            if (!always && Mathf.Abs(Mathf.DeltaAngle(p.previousYRot, y)) <= 1.5f) return;
            // The timer restarts even when the checks below end the send without an RPC.
            sinceSent = 0f;
            var playersManager = p.playersManager;
            if (playersManager != null && playersManager.newGameIsLoading) return;
            // Stored before the RPC, so the next threshold check measures from this facing.
            p.oldCameraUp = p.cameraUp;
            p.previousYRot = y;
            if (playersManager != null && p.IsServer && playersManager.connectedPlayersAmount < 1) return;
            // Both angles are truncated to short: 123.7 degrees goes out as 123.
            p.UpdatePlayerRotationServerRpc((short)p.cameraUp, (short)y);
            if (!saidSent)
            {
                saidSent = true;
                Check.Ok(Part, "sent the turned body's facing to the other players");
            }
        }
    }
}
