/*
 * Checks how the plug-in starts: a load line with no problem before it, Enabled = false in the
 * config, values from a config file and their clamping, and parts whose start throws having their
 * patches taken out. Extra plug-in instances are made by creating a GameObject with the Plugin
 * component, which runs its Awake, and are then destroyed. Host.Mark beforehand makes Host.Log
 * hold only that Awake's lines. The fault test uses two Harmony instances of its own to make two
 * parts throw and to skip Session.Begin, and removes both sets of patches in a finally block.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using ControlCompanyReloaded;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void PluginLoads()
    {
        Host.Start();
        string[] lines;
        lock (ManualLogSource.Lines) lines = ManualLogSource.Lines.ToArray();
        // The load line is matched at the end of a log line: version, a build label in brackets,
        // the load time and the patch count.
        int loaded = System.Array.FindIndex(lines, l => Regex.IsMatch(l, @"\] Control Company Reloaded 1\.0\.0 \(build [^)]+\) loaded in \d+ ms, \d+ patches$"));
        Assert.True(loaded >= 0, "no load line");
        // Only the lines before the load line are searched for problems.
        Assert.DoesNotContain(lines.Take(loaded), l => l.Contains("[PROBLEM]"));
    }

    // A second instance of the plug-in with Enabled = false in its config; the next Host.Start binds
    // the settings again from its own config.
    [Fact]
    public void EnabledFalseStopsIt()
    {
        Host.Start();
        // The second instance reads its config from a fresh temp folder, a file named after the
        // plug-in's GUID.
        Paths.ConfigPath = Directory.CreateTempSubdirectory("ccr-off-").FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), "[General]\n# off\nEnabled = false\n");
        Host.Mark();
        // Adding the component through the constructor runs Awake at once; the object is then
        // destroyed, so the second instance goes away.
        Object.Destroy(new GameObject("second", typeof(Plugin)));
        Assert.Equal(new[] { "[Info   : Control Company Reloaded] Control Company Reloaded 1.0.0 is turned off in its settings (General > Enabled)" }, Host.Log);
    }

    // The file's values are used (terminal keys stay on); out-of-range ones are clamped.
    [Fact]
    public void ConfigFileValuesClamped()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("ccr-j1-").FullName, "my.cfg");
        // Panel size 9 comes out as scale 2, and walk speed 100 as 40 m/s; the terminal keys are
        // switched on through this file.
        File.WriteAllText(file, "[General]\nPanel size = 9\nGhost walk speed = 100\nLook speed = 0.01\nKeys off in the terminal = false\n");
        Host.Start(config: file);
        Host.Run(new[] { "f1", "wait 11" }); // the panel is rebuilt every 13 frames (0.2 s)
        Assert.Equal(2f, GameObject.Find("Control Company Reloaded panel").transform.Find("Lines").localScale.x);
        var body = GameObject.Find("Control Company Reloaded body").transform;
        var cam = GameObject.Find("Control Company Reloaded camera").transform;
        Vector3 from = body.position;
        float yaw = cam.eulerAngles.y;
        Host.Type("hold w 30");
        // 30 frames at 60 frames a second is 0.5 s; at 40 m/s that is 20 m, with a metre of slack
        // either way.
        Assert.InRange(Vector3.Distance(from, body.position), 19f, 21f); // 40 m/s for 0.5 s
        Host.Type("mouse 1000 0");
        Assert.InRange(Mathf.DeltaAngle(yaw, cam.eulerAngles.y), 15.5f, 16.5f); // 1000 x 0.008 x 10 x 0.2
        // With the terminal keys on, Home inside the terminal still toggles cheats; the next line
        // toggles them back and leaves.
        Host.Run(new[] { "terminal", "home" });
        Assert.Contains(Host.Log, l => l.StartsWith("[Info   : Control Company Reloaded] Session: cheats "));
        Host.Run(new[] { "home", "terminal", "escape" });
    }

    /// <summary>
    /// Set by the SkipBegin prefix; it shows that start got past the failing parts as far as
    /// Session.Begin.
    /// </summary>
    static bool sessionBegun;
    /// <summary>
    /// Used as a postfix, so it throws after the patched method has already run and applied its own
    /// patches.
    /// </summary>
    static void Fail() => throw new System.InvalidOperationException("test fault");
    /// <summary>
    /// A Harmony prefix returning false skips the original, so these extra starts make no second
    /// session.
    /// </summary>
    static bool SkipBegin() { sessionBegun = true; return false; }

    // A second start with "Lobby marking" and the Eyeless dog's driver failing after their
    // patches (Session.Begin skipped, so no second session); then a start without the faults.
    [Fact]
    public void FailingPartsLoseTheirPatches()
    {
        Host.Start();
        var asm = typeof(Plugin).Assembly;
        MethodInfo M(string type, string name) => asm.GetType("ControlCompanyReloaded." + type)
            .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        var faults = new Harmony("tests.faults");
        var skip = new Harmony("tests.skip");
        var fail = new HarmonyMethod(typeof(StartTests).GetMethod(nameof(Fail), BindingFlags.NonPublic | BindingFlags.Static));
        // Both faults fire after their part's patches are in place, so the log must report those
        // patches as taken out again.
        faults.Patch(M("Lobby", "Start"), postfix: fail);
        faults.Patch(M("EyelessDogDriver", "Patch"), postfix: fail);
        skip.Patch(M("Session", "Begin"), prefix: new HarmonyMethod(typeof(StartTests).GetMethod(nameof(SkipBegin), BindingFlags.NonPublic | BindingFlags.Static)));
        // Lobby marking puts a postfix owned by the plug-in's GUID on LobbyCreated; it must be
        // absent while lobby marking fails and present once the fault is gone.
        var lobbyCreated = typeof(GameNetworkManager).GetMethod("LobbyCreated");
        try
        {
            // Two starts with the faults: the first logs the problems, the second shows that they
            // are not logged again.
            string[] failed = Awake(), again = Awake();
            Assert.True(sessionBegun, "the parts after the failed ones didn't start");
            Assert.DoesNotContain(Harmony.GetPatchInfo(lobbyCreated)?.Postfixes ?? Enumerable.Empty<Patch>(), p => p.owner == Plugin.Guid);
            faults.UnpatchAll(faults.Id);
            string[] fixedUp = Awake();
            Assert.Contains(Harmony.GetPatchInfo(lobbyCreated).Postfixes, p => p.owner == Plugin.Guid);
            // With the faults removed there are 6 more patches: lobby marking's 2 plus the Eyeless
            // dog driver's 4, the counts named in the two problem lines.
            Assert.Equal(Patches(fixedUp) - 6, Patches(failed));
            Assert.Equal(Patches(failed), Patches(again));
            Assert.Contains(failed, l => l.StartsWith("[Error  : Control Company Reloaded] [PROBLEM] Lobby marking: couldn't start, it stays off (2 patches taken out again): System.InvalidOperationException: test fault"));
            Assert.Contains("[Error  : Control Company Reloaded] [PROBLEM] EyelessDogDriver: its extra patches failed (4 taken out), so its own AI may fight the player at times: test fault", failed);
            // Problems once per run, info lines each time.
            Assert.DoesNotContain(again, l => l.Contains("[PROBLEM]"));
            foreach (var lines in new[] { failed, again })
                Assert.Contains("[Info   : Control Company Reloaded] Enemies: 32 enemy drivers, 31 with all their patches", lines);
            Assert.Contains("[Info   : Control Company Reloaded] Enemies: 32 enemy drivers, 32 with all their patches", fixedUp);
        }
        finally { faults.UnpatchAll(faults.Id); skip.UnpatchAll(skip.Id); }
    }

    // Plugin.Awake of another instance; its log lines.
    static string[] Awake()
    {
        // Marks the log so that the array returned holds only this Awake's lines.
        Host.Mark();
        Object.Destroy(new GameObject("another", typeof(Plugin)));
        return Host.Log.ToArray();
    }

    static int Patches(string[] lines)
    {
        // Single requires exactly one load line among the lines given; the captured group is its
        // patch count.
        return int.Parse(lines.Select(l => Regex.Match(l, @"loaded in \d+ ms, (\d+) patches$")).Single(m => m.Success).Groups[1].Value);
    }
}
