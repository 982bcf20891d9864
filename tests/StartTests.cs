using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using ControlCompanyReloaded;
using Example;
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
        int loaded = System.Array.FindIndex(lines, l => Regex.IsMatch(l, @"\] Control Company Reloaded 1\.0\.0 \(build [^)]+\) loaded in \d+ ms, \d+ patches$"));
        Assert.True(loaded >= 0, "no load line");
        Assert.DoesNotContain(lines.Take(loaded), l => l.Contains("[PROBLEM]"));
    }

    // A second instance of the plug-in with Enabled = false in its config; the next Host.Start binds
    // the settings again from its own config.
    [Fact]
    public void EnabledFalseStopsIt()
    {
        Host.Start();
        Paths.ConfigPath = Directory.CreateTempSubdirectory("ccr-off-").FullName;
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg"), "[General]\n# off\nEnabled = false\n");
        Host.Mark();
        Object.Destroy(new GameObject("second", typeof(Plugin)));
        Assert.Equal(new[] { "[Info   : Control Company Reloaded] Control Company Reloaded 1.0.0 is turned off in its settings (General > Enabled)" }, Host.Log);
    }
}
