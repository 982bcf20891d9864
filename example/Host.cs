// The host's part, shared by the example and the tests: loads the plug-in as BepInEx does (once per
// process), loads a moon, and types lines, each one or more frames at 60 a second:
//   f1 | w leftShift     these controls down for one frame, then up for one
//   hold w leftShift 30  held for 30 frames, then up for one;   wait 60   60 frames, nothing pressed
//   mouse 120 -40        the mouse moves that much in one frame; scroll -1   the wheel turns
//   chat | terminal | menu   the local player starts or stops typing in chat / using the terminal / the menu
//   endround | client | moon NAME   the ship leaves / join someone else's lobby / load another moon
//   lobby NAME public | lobby NAME private   host a lobby;   lobbies   the lobby list, a line a public lobby
//   pickup NAME | drop NAME   that player picks up the Maneater baby within a grab's reach / lets go of it
//   quit
// Log lines go to the console as they are written; the panel's lines are printed when they change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using ControlCompanyReloaded;
using Dissonance;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
public static class Host
{
    static bool loaded;
    static string folder;
    static int mark;
    static List<string> shown = new List<string>();

    // Log lines written since the last Start (or Mark).
    public static List<string> Log { get { lock (ManualLogSource.Lines) return ManualLogSource.Lines.Skip(mark).ToList(); } }
    public static void Mark() { lock (ManualLogSource.Lines) mark = ManualLogSource.Lines.Count; }

    // The panel's visible lines, rich-text tags taken out, one per line.
    public static string Panel { get { return string.Join("\n", PanelLines()); } }

    // Loads the plug-in the first time (the asked mods first), otherwise binds its settings again
    // from the given config file (or the defaults); then loads the moon.
    public static void Start(string moon = "Experimentation", string config = null, bool voiceMod = false, bool aiFix = false)
    {
        Mark();
        Paths.ConfigPath = folder ??= Directory.CreateTempSubdirectory("ccr-config-").FullName;
        string file = Path.Combine(folder, Plugin.Guid + ".cfg");
        File.Delete(file);
        if (config != null) File.Copy(config, file);
        if (voiceMod) LoadMods("Mirage.Core", "Mirage");
        if (aiFix) LoadMods("StarlancerAI");
        if (!loaded) { Chainloader.Load(typeof(Plugin)); loaded = true; }
        else BindSettings(new ConfigFile(file, false));
        LoadMoon(moon);
        // Cheats outlive a moon, as in the game; each start begins with them off, with its own key.
        var cheats = typeof(Plugin).Assembly.GetType("ControlCompanyReloaded.Session").GetProperty("Cheats", BindingFlags.NonPublic | BindingFlags.Static);
        if ((bool)cheats.GetValue(null)) { Type("home"); Advance(300); }
    }

    // Settings.Bind is the plug-in's own (internal) binding of every setting.
    public static void BindSettings(ConfigFile config)
    {
        typeof(Plugin).Assembly.GetType("ControlCompanyReloaded.Settings")
            .GetMethod("Bind", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { config });
    }

    // Loads each named assembly and its BepInEx plug-ins, as the loader finds them in the plug-ins folder.
    static void LoadMods(params string[] assemblies)
    {
        foreach (string name in assemblies)
        {
            Assembly assembly;
            try { assembly = Assembly.Load(new AssemblyName(name)); }
            catch (Exception e) { Console.WriteLine("host: " + name + " not found: " + e.Message); continue; }
            foreach (var type in assembly.GetTypes())
            {
                var meta = type.GetCustomAttribute<BepInPlugin>();
                if (meta != null && typeof(BaseUnityPlugin).IsAssignableFrom(type) && !Chainloader.PluginInfos.ContainsKey(meta.GUID))
                    Chainloader.Load(type);
            }
        }
    }

    // Plays a WAV file into the voice chat's microphone (heard while the game's mic is on), on this
    // moon and the next ones.
    public static void Mic(string wav)
    {
        using var reader = new WaveFileReader(wav);
        var provider = reader.ToSampleProvider();
        var samples = new List<float>();
        var buffer = new float[4096];
        int n;
        while ((n = provider.Read(buffer, 0, buffer.Length)) > 0) samples.AddRange(buffer.Take(n));
        mic = (samples.ToArray(), reader.WaveFormat.SampleRate, reader.WaveFormat.Channels);
        PlayMic();
    }

    static (float[] samples, int rate, int channels)? mic;

    // The ship leaves the moon it is on first, as in the game, so the plug-in sees the round end.
    static void LoadMoon(string moon)
    {
        if (StartOfRound.Instance != null && StartOfRound.Instance.shipHasLanded) { MoonLoader.EndRound(); Advance(2); }
        MoonLoader.Load(moon);
        shown.Clear();
        PlayMic();
    }

    static void PlayMic()
    {
        var comms = UnityEngine.Object.FindObjectOfType<DissonanceComms>();
        if (mic != null && comms != null) comms.PlayIntoMic(mic.Value.samples, mic.Value.rate, mic.Value.channels);
    }

    public static void Run(IEnumerable<string> lines)
    {
        foreach (string line in lines) if (!Type(line)) break;
    }

    // Runs one typed line; false for quit.
    public static bool Type(string line)
    {
        var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "wait": Advance(Number(words[1])); break;
                case "hold": Press(words.Skip(1).Take(words.Length - 2), Number(words[words.Length - 1])); break;
                case "mouse": InputHost.MouseDelta(new Vector2(Number(words[1]), Number(words[2]))); Advance(1); break;
                case "scroll": InputHost.Scroll(Number(words[1])); Advance(1); break;
                case "chat": Local().isTypingChat = !Local().isTypingChat; Advance(1); break;
                case "terminal": Local().inTerminalMenu = !Local().inTerminalMenu; Advance(1); break;
                case "menu": Local().quickMenuManager.isMenuOpen = !Local().quickMenuManager.isMenuOpen; Advance(1); break;
                case "endround": MoonLoader.EndRound(); Advance(1); break;
                case "client": MoonLoader.BeClient(true); Advance(1); break;
                case "moon": LoadMoon(words[1]); Advance(1); break;
                case "lobby": GameNetworkManager.Instance.StartHost(string.Join(" ", words.Skip(1).Take(words.Length - 2)), words[words.Length - 1] == "public"); Advance(1); break;
                case "lobbies": Lobbies(); break;
                case "pickup": Baby(words[1], true); Advance(1); break;
                case "drop": Baby(words[1], false); Advance(1); break;
                default: Press(words, 1); break;
            }
        }
        catch (Exception e) { Console.WriteLine("host: " + line + ": " + e.Message); }
        return true;
    }

    // The lobby list as the game shows it: a slot for each public lobby, its text printed with its rich text.
    static void Lobbies()
    {
        foreach (var lobby in GameNetworkManager.lobbiesMade.Where(l => l.GetData("visibility") == "public"))
        {
            var slot = new GameObject("lobby slot").AddComponent<LobbySlot>();
            slot.LobbyName = slot.gameObject.AddComponent<Text>();
            slot.SetLobby(lobby);
            Console.WriteLine("lobby: " + slot.LobbyName.text);
        }
    }

    // The named player picks up the Maneater baby within a grab's reach (3 m), or lets go of the one they hold.
    static void Baby(string name, bool pickUp)
    {
        var player = StartOfRound.Instance.allPlayerScripts.FirstOrDefault(p => p.playerUsername == name)
            ?? throw new ArgumentException("no player " + name);
        var baby = UnityEngine.Object.FindObjectsOfType<CaveDwellerPhysicsProp>().FirstOrDefault(b => pickUp
            ? Vector3.Distance(b.transform.position, player.transform.position) < 3f : b.playerHeldBy == player);
        if (baby == null) throw new InvalidOperationException(pickUp ? "no Maneater baby within reach" : "holds no Maneater baby");
        if (!pickUp) baby.Drop();
        else if (!baby.PickUp(player)) throw new InvalidOperationException("the baby can't be picked up now");
    }

    static int Number(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }

    static GameNetcodeStuff.PlayerControllerB Local() { return GameNetworkManager.Instance.localPlayerController; }

    // Down for the given frames, then up for one, so the next press counts as new.
    static void Press(IEnumerable<string> controls, int frames)
    {
        foreach (string c in controls) InputHost.Press(c);
        Advance(frames);
        foreach (string c in controls) InputHost.Release(c);
        Advance(1);
    }

    static void Advance(int count)
    {
        for (int i = 0; i < count; i++)
        {
            UnityEngine.Frames.Step();
            var lines = PanelLines();
            for (int j = 0; j < lines.Count; j++)
                if (j >= shown.Count || shown[j] != lines[j]) Console.WriteLine("panel: " + lines[j]);
            if (lines.Count < shown.Count) Console.WriteLine("panel: (" + lines.Count + " lines)");
            shown = lines;
        }
    }

    // The Text components on the plug-in's canvas that are shown (Panel.cs names the canvas object).
    static List<string> PanelLines()
    {
        return UnityEngine.Object.FindObjectsOfType<Text>()
            .Where(t => { var c = t.GetComponentInParent<Canvas>(); return c != null && c.gameObject.name == "Control Company Reloaded panel"; })
            .Select(t => Regex.Replace(t.text ?? string.Empty, "<[^>]*>", string.Empty))
            .ToList();
    }
}
}
