/*
 * Drives the host through scripted frames and checks the panel text and log lines for four areas:
 * when the ghost key is allowed, the panel's rows and its hide key, the cheats toggle and its
 * enemy list, and the mod's keys going quiet while the player types. Each test calls Host.Start
 * first, then steps frames with Host.Run and Host.Type. Host.Log is checked for lines from the
 * current session. InWholeRun searches every line logged in the process, for messages the plug-in
 * writes only once per run.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// The BepInEx prefix of an info line from this plug-in, with the level name padded to a fixed
    /// width; comparisons against Host.Log are exact, so the padding must match.
    /// </summary>
    const string I = "[Info   : Control Company Reloaded] ";
    const string Title = "CONTROL COMPANY RELOADED";

    /// <summary>
    /// Counts exact matches under the list's own lock, because the log list is shared and appended
    /// to elsewhere; a count of 1 proves a message was not written again by a later session.
    /// </summary>
    static int InWholeRun(string line)
    {
        lock (ManualLogSource.Lines) return ManualLogSource.Lines.Count(l => l == line);
    }

    // A ghost is sent back when the round ends; outside a round and as a client the ghost key
    // is refused on the panel and in the log.
    [Fact]
    public void RoundAndHostGating()
    {
        Host.Start();
        // Ghost mode first, so that ending the round has a ghost to send back.
        Host.Run(new[] { "f1", "wait 5", "endround" });
        Assert.Contains(I + "Session: back in the body: the round is over", Host.Log);
        Assert.Contains(I + "Session: round over", Host.Log);
        // Back in orbit, F1 is refused on the panel and gets a reason in the log.
        Host.Type("f1");
        Assert.Equal(Title + "\nNot on a moon yet", Host.Panel);
        Assert.Contains(I + "Session: ghost key refused: no round is running (in orbit)", Host.Log);
        Host.Type("moon Rend");
        Assert.Contains(I + "Session: round on Rend: ready (host), F1 is ghost mode", Host.Log);
        // Becoming a client while a ghost also sends it back with the round-over line, which is
        // why the count below is 2 for this session.
        Host.Run(new[] { "f1", "wait 5", "client", "f1" });
        Assert.Equal(Title + "\nHost only", Host.Panel);
        Assert.Equal(2, Host.Log.Count(l => l == I + "Session: back in the body: the round is over"));
        Assert.Contains(I + "Session: ghost key refused: not the host", Host.Log);
        Assert.Equal(1, InWholeRun(I + "Session: you joined someone else's lobby: enemy control only works for the host"));
        // Lands on a moon again, so the session is left with a round running.
        Host.Type("moon Experimentation");
    }

    // The body's rows, then the ghost's; u hides and shows the panel.
    [Fact]
    public void PanelRowsAndToggle()
    {
        Host.Start();
        Host.Type("wait 250"); // earlier messages run out
        string body = Title + "\nGhost  F1\nPlayer  O / P\nHide  U";
        Assert.Equal(body, Host.Panel);
        // Scale 1 with the default panel size; ConfigFileValuesClamped expects 2 when the file
        // asks for 9.
        Assert.Equal(1f, GameObject.Find("Control Company Reloaded panel").transform.Find("Lines").localScale.x);
        Host.Type("u");
        Assert.Equal("", Host.Panel);
        Host.Type("u");
        Assert.Equal(body, Host.Panel);
        // Counted over the whole run: the OK line for the panel key comes once, however often U is
        // pressed.
        Assert.Equal(1, InWholeRun(I + "[OK] Keys: saw the panel key (U)"));
        Host.Run(new[] { "p", "wait 15" });
        // P moves the ghost's start to a player, and the first row then names them.
        Assert.Equal(Title + "\nGhost at Alice  F1\nPlayer  O / P\nHide  U", Host.Panel);
        Host.Run(new[] { "f1", "wait 15" });
        // In ghost mode the rows change to the ghost's keys, with the enemies to spawn listed
        // after them.
        Assert.StartsWith(Title + "\nBack  Escape\nNext player  Right Button\nEyeless dog  F1\n", Host.Panel);
        Host.Type("escape");
    }

    // Home turns cheats on and off, the list grows to every moon's
    // enemies for the side; the message stays 4 s.
    [Fact]
    public void CheatsAndTheirList()
    {
        Host.Start();
        Host.Run(new[] { "f1", "wait 15" });
        if (Host.Panel.StartsWith(Title + "\nCheats\n")) Host.Type("home"); // left on before
        Host.Run(new[] { "wait 250" });
        // Log lines checked after this point come from the cheats toggle.
        Host.Mark();
        Assert.DoesNotContain("Puma", Host.Panel);
        Host.Type("home");
        Assert.Contains(I + "Session: cheats on", Host.Log);
        Assert.Contains(Host.Log, l => l.StartsWith(I + "Enemy list: ") && l.EndsWith("outside, weeds today, cheats on: every moon's"));
        Assert.StartsWith(Title + "\nCheats\nBack  Escape\nNext player  Right Button\nTeleport inside  End\n", Host.Panel);
        Assert.Contains("Puma", Host.Panel);
        Assert.EndsWith("\nCheats on", Host.Panel);
        // The message stays 4 s, which is 240 frames at 60 frames a second: it is still there
        // after 230 frames.
        Host.Type("wait 230");
        Assert.EndsWith("\nCheats on", Host.Panel);
        // 250 frames in, past 240 and past the next panel rebuild, the message is gone.
        Host.Type("wait 20"); // the panel is rebuilt every 0.2 s
        Assert.DoesNotContain("Cheats on", Host.Panel);
        Host.Type("home");
        Assert.Contains(I + "Session: cheats off", Host.Log);
        Assert.DoesNotContain("Puma", Host.Panel);
        Assert.EndsWith("\nCheats off", Host.Panel);
        Host.Run(new[] { "escape", "wait 250" });
    }

    // Typing in chat, the terminal, the quick menu and the frame after: the mod's keys do
    // nothing and the driven hawk lets go of its fight stance and stands still.
    [Fact]
    public void KeysOffWhileTyping()
    {
        Host.Start();
        Host.Run(new[] { "f1", "wait 15" });
        var before = Object.FindObjectsOfType<BaboonBirdAI>();
        // The hawk's key is read from the panel, because the keys are handed out by the order of
        // the list.
        var key = Regex.Match(Host.Panel, @"Baboon hawk  (\S+)");
        Assert.True(key.Success, Host.Panel);
        Host.Run(new[] { key.Groups[1].Value, "wait 30" });
        // The driven hawk is the one that did not exist before the key was pressed.
        var hawk = Object.FindObjectsOfType<BaboonBirdAI>().Single(h => !before.Contains(h));
        InputHost.Press("leftButton");
        Host.Type("wait 3");
        // Holding the left button puts the hawk in its fight stance; opening chat must drop it
        // back to 0.
        Assert.Equal(1, hawk.aggressiveMode);
        Host.Type("chat");
        Assert.Equal(0, hawk.aggressiveMode);
        Vector3 at = hawk.transform.position;
        // With chat open, movement, cheats, hide and back all do nothing: the hawk moves under 5
        // cm and the panel still shows Chat.
        Host.Run(new[] { "hold w 30", "home", "u", "escape", "wait 15" });
        Assert.InRange(Vector3.Distance(at, hawk.transform.position), 0f, 0.05f);
        Assert.Equal(0, hawk.aggressiveMode);
        Assert.EndsWith("\nChat", Host.Panel);
        InputHost.Release("leftButton");
        // Closes chat, then opens and closes the terminal and opens the quick menu, pressing Home
        // while each is open; none of these presses may toggle cheats.
        Host.Run(new[] { "chat", "terminal", "home", "terminal", "menu", "home" });
        var local = GameNetworkManager.Instance.localPlayerController;
        // Home goes down on the frame the menu closes and comes up on the next; that frame still
        // counts as typing, so no cheats line may appear.
        InputHost.Press("home");
        local.quickMenuManager.isMenuOpen = false;
        Frames.Step();
        InputHost.Release("home");
        Frames.Step();
        Assert.DoesNotContain(Host.Log, l => l.Contains("Session: cheats"));
        // Once typing ends, the panel shows the hawk's rows again, the held button among them.
        Assert.Contains("Hold: fight stance", Host.Panel);
        Host.Type("home");
        Assert.Contains(Host.Log, l => l.StartsWith(I + "Session: cheats "));
        // Home turns cheats back to how they were, and Escape returns the player to the body.
        Host.Run(new[] { "home", "escape", "wait 30", "escape" });
        Assert.Contains(I + "Session: back in the body (Escape)", Host.Log);
    }
}
