/*
 * Binds settings and stops at once if the Enabled setting is off. Otherwise each feature starts in
 * turn through Run, so a failing feature has its patches taken out and is reported while later
 * features still start.
 */
using System;
using System.Diagnostics;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace ControlCompanyReloaded
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.syritix.controlcompanyreloaded";
        public const string Name = "Control Company Reloaded";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log;
        internal static Harmony Harmony;

        void Awake()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Log = Logger;
            Harmony = new Harmony(Guid);

            // Must come before the Enabled check, which reads a bound setting.
            Settings.Bind(Config);
            if (!Settings.Enabled.Value) { Log.LogInfo(Name + " " + Version + " is turned off in its settings (General > Enabled)"); return; }

            // Features start in this fixed order, and Session.Begin runs last.
            Run("Body lock", BodyLock.Start);
            Run("Camera", View.Start);
            Run("Voice", Voice.Start);
            Run("Body walk", BodyWalk.Start);
            Run("Enemy control", Possession.Start);
            Run("Enemies", Drivers.Start);
            Run("Company desk", CompanyDesk.Start);
            Run("Lobby marking", Lobby.Start);
            Run("Session", Session.Begin);

            // The time covers settings binding and every feature start, failed ones included.
            Log.LogInfo(Name + " " + Version + " (build " + BuildInfo.Stamp + ") loaded in " + watch.ElapsedMilliseconds + " ms, " + Hooks.Count + " patches");
        }

        // A part that fails to start has its own patches taken out again, and the reason is reported.
        private static void Run(string part, Action start)
        {
            try { start(); }
            catch (Exception error)
            {
                // Undo is keyed by the part name; its count only shapes the message: 3 adds " (3
                // patches taken out again)", 0 adds nothing.
                int taken = Hooks.Undo(part);
                Check.Problem(part, "couldn't start, it stays off" + (taken > 0 ? " (" + taken + " patches taken out again)" : string.Empty) + ": " + error);
            }
        }
    }

    internal static class BuildInfo
    {
        internal const string Stamp = "2026-12-06 07:09";
    }

    enum Mode { Body, Ghost, Enemy, Desk }

    enum MicMode { PushToTalk, Open, Muted }
}
