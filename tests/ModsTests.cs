// The other mods' stand-ins as the plug-in uses them: talking through the voice mod's AudioStream with the
// voice chat's microphone playing a WAV file, and the AI-fix mod's lists of spawned enemies.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Example;
using Mirage.Unity;
using NAudio.Wave;
using StarlancerAIFix.Patches;
using Xunit;
using Object = UnityEngine.Object;

public class ModsTests
{
    /// <summary>
    /// Searches every log line of the run, not just Host.Log, holding a lock on the shared list
    /// while reading it.
    /// </summary>
    static bool Logged(string text) { lock (ManualLogSource.Lines) return ManualLogSource.Lines.Any(l => l.Contains(text)); }

    // The plug-in looks for the other mods once per run; an earlier test ran without them.
    static void StartWithMods()
    {
        // Resets both looked flags to false and empties Compat.lists through reflection, so the
        // next look sees the mods this Host.Start loaded.
        Host.Start(voiceMod: true, aiFix: true);
        var asm = typeof(ControlCompanyReloaded.Plugin).Assembly;
        var f = BindingFlags.NonPublic | BindingFlags.Static;
        asm.GetType("ControlCompanyReloaded.Compat").GetField("looked", f).SetValue(null, false);
        ((IList)asm.GetType("ControlCompanyReloaded.Compat").GetField("lists", f).GetValue(null)).Clear();
        asm.GetType("ControlCompanyReloaded.EnemyVoice").GetField("looked", f).SetValue(null, false);
    }

    [Fact]
    public void TalkAsEnemySendsTheMicThroughTheEnemy()
    {
        StartWithMods();
        // 88200 stereo float frames at 44100 Hz make two seconds of a 220 Hz sine at amplitude
        // 0.4; its RMS is 0.4/√2 ≈ 0.28, inside the 0.15 to 0.45 range checked below.
        string wav = Path.Combine(Path.GetTempPath(), "ccr-voice.wav");
        using (var w = new WaveFileWriter(wav, WaveFormat.CreateIeeeFloatWaveFormat(44100, 2)))
            for (int i = 0; i < 88200; i++) { float x = 0.4f * (float)Math.Sin(2 * Math.PI * 220 * i / 44100.0); w.WriteSample(x); w.WriteSample(x); }
        Host.Mic(wav);
        Host.Run(new[] { "wait 5", "f1", "wait 5", "f2", "wait 20" });
        // The enemy spawned here is the only one with removedPowerLevel set; Single fails if none
        // or several match.
        var stream = Object.FindObjectsOfType<AudioStream.AudioStream>().Single(s => s.GetComponent<EnemyAI>().removedPowerLevel);
        var mimic = stream.GetComponent<MimicPlayer.MimicPlayer>();
        // The mimicked player is kept so that after talking the test can check the same player, or
        // null, is mimicked again.
        var before = mimic.MimickingPlayer;
        Host.Run(new[] { "hold y 90" });
        Assert.Contains(Host.Log, l => l.Contains("Enemy voice: talking as "));
        Assert.True(Logged("[OK] Enemy voice: sent a second of the host's voice through the enemy"));
        // 1.5 s of mic at 48 kHz mono, in whole 960-sample packets, playing.
        Assert.InRange(stream.Samples.Count, 68 * 960, 78 * 960);
        Assert.True(stream.Audio.isPlaying);
        double rms = Math.Sqrt(stream.Samples.Average(x => (double)x * x));
        Assert.InRange(rms, 0.15, 0.45);
        Host.Run(new[] { "wait 150" });
        Assert.Same(before, mimic.MimickingPlayer);
        Assert.Contains(Host.Log, l => l.Contains("Enemy voice: the enemy mimics " + (before != null ? before.playerUsername : "nobody") + " again"));
        Host.Run(new[] { "hold y 20" });
        // After the short hold the count is exactly 50 × 960 = 48000 samples, one second at 48
        // kHz, which matches the padding message.
        Assert.Equal(50 * 960, stream.Samples.Count);
        Assert.True(Logged("was padded to a second, or it wouldn't play"));
        // Typing in chat ends a line while the key is still held.
        UnityEngine.InputSystem.InputHost.Press("y");
        Host.Run(new[] { "wait 20" });
        Assert.Contains("Talking as enemy", Host.Panel);
        Host.Run(new[] { "chat", "wait 15" });
        int ended = stream.Samples.Count;
        Host.Run(new[] { "wait 30" });
        Assert.Equal(ended, stream.Samples.Count);
        UnityEngine.InputSystem.InputHost.Release("y");
        Host.Run(new[] { "chat", "wait 5" });
    }

    [Fact]
    public void OurSpawnsAreLeftOutOfTheAiFixLists()
    {
        StartWithMods();
        // The weed list is included. The moon's enemies are listed before F1 and F2, so only
        // enemies that existed before this spawn must appear in some list; null entries are
        // skipped.
        var lists = new IList[] { AIFix.insideSpawnedEnemies, AIFix.outsideSpawnedEnemies, AIFix.daytimeSpawnedEnemies, AIFix.weedSpawnedEnemies };
        var moons = RoundManager.Instance.SpawnedEnemies.ToList();
        Host.Run(new[] { "wait 5", "f1", "wait 5", "f2", "wait 20" });
        var ours = RoundManager.Instance.SpawnedEnemies.Single(e => e.removedPowerLevel);
        Assert.DoesNotContain(lists, l => l.Contains(ours));
        Assert.All(moons.Where(e => e != null), e => Assert.Contains(lists, l => l.Contains(e)));
        Assert.True(Logged("Other mods: Starlancer AI Fix found: enemies this mod spawns are left out of its power count"));
        // The message names the spawned enemy by its runtime type name.
        Assert.True(Logged("[OK] Other mods: left " + ours.GetType().Name + " out of Starlancer AI Fix's power count"));
    }
}
