/*
 * Sets the Dissonance mic mute while the player is away from the body, once per frame after the
 * game's StartOfRound update. The mute follows the MicWhileAway mode and whether the voice comes
 * from the enemy. The touched flag records that the mute is the mod's. Back clears that flag and
 * sets the mute from the game's own mic setting, and Away calls Back itself when Open needs no
 * override. State, TalkLabel and OpenMic only read this state, for display.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Dissonance;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// The mic while the player is away from the body: push to talk, open or muted as set,
    /// and off while the voice comes from the enemy. Putting it back follows the game's own mic setting.
    /// </summary>
    internal static class Voice
    {
        internal const string Part = "Voice";

        /// <summary>True while the mic's muted setting is ours.</summary>
        private static bool touched;

        /// <summary>
        /// The game's voice key, looked up on first need and then reused.
        /// </summary>
        private static InputAction talk;

        internal static void Start() => Hooks.Patch(Part, typeof(StartOfRound), "Update", Type.EmptyTypes, postfix: Hooks.Method(typeof(Voice), nameof(AfterGame)));

        /// <summary>Runs after the game's own update every frame, while away.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AfterGame()
        {
            if (BodyLock.Away) Away();
        }

        internal static string State
        {
            get
            {
                DissonanceComms comms = Comms();
                if (comms == null) return "unknown";
                if (!MicOn()) return "off in the game's settings";
                // Open mode still mutes the mic while the voice comes from the enemy.
                if (Settings.MicWhileAway.Value == MicMode.Open) return EnemyVoice.Talking ? "muted" : "open";
                if (Settings.MicWhileAway.Value == MicMode.Muted) return "muted";
                // Here IsMuted true means the key is not held, so the label names the key to
                // press.
                return comms.IsMuted ? "push to talk (" + Keys.GameLabel("VoiceButton") + ")" : "talking";
            }
        }

        /// <summary>Only while Enabled and Away; the change's end puts the mic back.</summary>
        internal static void Away()
        {
            DissonanceComms comms = Comms();
            if (comms == null) return;
            MicMode mode = Settings.MicWhileAway.Value;
            bool enemy = EnemyVoice.Talking; // While the voice comes from the enemy, the body's mic stays off.
            // Open mode, with the enemy not talking, needs no override, so any earlier change is
            // undone and the call ends.
            if (mode == MicMode.Open && !enemy)
            {
                if (touched) Back();
                return;
            }
            if (talk == null) talk = Keys.Game("VoiceButton");
            // Example: PushToTalk, mic on, key held and not talking as the enemy gives true. Any
            // other mode, a mic that is off, a missing key or the enemy voice gives false, so
            // Muted always mutes.
            bool talking = !enemy && mode == MicMode.PushToTalk && MicOn() && talk != null && talk.IsPressed();

            // Writes only when the mute differs from the wanted one, so the mute is not rewritten
            // every frame.
            if (comms.IsMuted == talking) comms.IsMuted = !talking;
            if (!touched)
            {
                touched = true;
                Check.Ok(Part, "mic set to '" + mode + "' while away");
            }
        }

        /// <summary>Puts the mic back the setting says; does nothing while the mod didn't touch it.</summary>
        internal static void Back()
        {
            if (!touched) return;
            touched = false;
            try
            {
                DissonanceComms comms = Comms();
                // If the game's mic is off, the body stays muted; if it is on, the body is
                // unmuted, whatever state the mod left.
                if (comms != null) comms.IsMuted = !MicOn();
            }
            catch (Exception e) { Check.Problem(Part, "putting the mic back: " + e.Message); }
        }

        /// <summary>The talk key's label while it matters, null when it does not (shown under the panel).</summary>
        internal static string TalkLabel
        {
            get
            {
                DissonanceComms comms = Comms();
                if (comms == null || Settings.MicWhileAway.Value != MicMode.PushToTalk || !MicOn()) return null;
                // The warning shows only while the mute is the mod's and open.
                return touched && !comms.IsMuted ? Panel.Warn("Talking") : "Talk";
            }
        }

        /// <summary>True while the mic is the body's and open: the player can be thought to be being heard through us.</summary>
        internal static bool OpenMic { get { return Settings.MicWhileAway.Value == MicMode.Open && MicOn() && !EnemyVoice.Talking; } }

        internal static bool MicOn() { return IngamePlayerSettings.Instance != null && IngamePlayerSettings.Instance.settings != null && IngamePlayerSettings.Instance.settings.micEnabled; }
        private static DissonanceComms Comms() { return IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.comms : null; }
    }
}
