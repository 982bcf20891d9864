// What the test files share: typing lines into the host, and reading the log and the players.
using System.Linq;
using BepInEx.Logging;
using Example;
using GameNetcodeStuff;
using UnityEngine;

static class Typing
{
    internal static void T(params string[] lines) { foreach (var l in lines) Host.Type(l); }
    internal static bool Logged(string s) => Host.Log.Any(l => l.EndsWith("] " + s));
    // [OK] lines are written once per run, so they are looked for in the whole run.
    internal static bool Said(string s) { lock (ManualLogSource.Lines) return ManualLogSource.Lines.Any(l => l.EndsWith("] [OK] " + s)); }
    internal static PlayerControllerB[] Players => StartOfRound.Instance.allPlayerScripts;
    internal static EnemyAI Last => RoundManager.Instance.SpawnedEnemies.Last();
    internal static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0f; return Vector3.Distance(a, b); }
}
