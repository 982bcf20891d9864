// Ghost mode, the enemy list, spawning, taking over, leaving and driving enemies, typed as a player would;
// the moons are MoonLoader's (Host outside, Alice outside, Bob inside).
using System.IO;
using System.Linq;
using BepInEx.Logging;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using static Typing;

public class GhostTests
{
    static void Shows(string s) { T("wait 13"); Assert.Contains(s, Host.Panel); }
    static Transform Body => GameObject.Find("Control Company Reloaded body").transform;
    static Transform Cam => GameObject.Find("Control Company Reloaded camera").transform;
    static bool Lit => Cam.GetComponentInChildren<Light>().enabled;
    static string Message => Host.Panel.Split('\n').Last();

    // A new moon after the ship has left the last one (as in the game, so the plug-in forgets that
    // round), with cheats off (the plug-in keeps them between moons).
    static void Start(string moon = "Experimentation", string config = null)
    {
        T("endround", "wait 1");
        Host.Start(moon, config);
        T("wait 2");
        if (Host.Panel.Contains("\nCheats\n")) T("home", "wait 2");
        Host.Mark();
    }

    static string Config(string text)
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("ccr-t9-").FullName, "c.cfg");
        File.WriteAllText(file, text);
        return file;
    }

    // Puts a player somewhere, facing +z (the game moves them; the ghost starts behind them).
    static void Put(PlayerControllerB p, float x, float y, float z)
    {
        p.transform.position = new Vector3(x, y, z);
        p.transform.rotation = Quaternion.identity;
        p.isInsideFactory = y < -80f;
    }

    [Fact]
    public void GhostStartsBehindThePickedBodyAndGoesToTheNextPlayer()
    {
        Start();
        var p = Players;
        T("wait 2", "o");
        Shows("Ghost at Bob  F1");
        Shows("Player  O / P");
        T("p", "p");
        Shows("Ghost at Alice  F1");
        p[0].inVehicleAnimation = true;
        T("f1");
        Shows("Get out of the vehicle first");
        p[0].inVehicleAnimation = false;
        T("f1", "wait 2");
        Assert.True(Logged("Session: ghost mode (body alive, outside, at Alice)"));
        Assert.True(Vector3.Distance(Body.position, p[1].transform.position - Vector3.forward * 1.2f) < 0.2f);
        // Next player: the living ones in order, wrapping; the first press goes on from the last one.
        string[] names = { "Your body", "Alice", "Bob" };
        T("rightButton");
        int i = System.Array.IndexOf(names, Message);
        Assert.True(i >= 0, Message);
        for (int n = 1; n <= 3; n++)
        {
            T("rightButton");
            Assert.Equal(names[(i + n) % 3], Message);
            Vector3 at = p[(i + n) % 3].transform.position;
            Assert.True(Vector3.Distance(Body.position, at - Vector3.forward * 1.2f) < 0.2f);
        }
        T("escape");
        Assert.True(Logged("Session: back in the body (Escape)"));

        // Dead, with the picked body dead too: the ghost starts at the spectated player.
        p[0].isPlayerDead = p[1].isPlayerDead = true;
        p[0].spectatedPlayerScript = p[2];
        T("wait 15");
        Shows("Ghost at Bob  F1");
        Shows("Player  O / P");
        T("f1", "wait 2");
        Assert.True(Logged("Session: ghost mode (body dead, inside, at Bob)"));
        T("rightButton", "wait 2");
        Shows("Bob");
        p[2].isPlayerDead = true;
        T("rightButton", "wait 2");
        Shows("Nobody is alive");
        T("escape");
    }

    [Fact]
    public void GhostWalksSprintsFliesLandsAndLooksAtItsSettings()
    {
        Start(config: Config("[General]\nGhost walk speed = 14\nLook speed = 2\n"));
        T("wait 2", "f1", "wait 5");
        Vector3 a = Body.position;
        T("hold w 60");
        Vector3 b = Body.position;
        Assert.InRange(b.z - a.z, 13.5f, 14.5f);
        T("hold w leftShift 60");
        Assert.InRange(Body.position.z - b.z, 17.7f, 18.7f);
        T("space", "space", "hold space 30", "wait 60");
        Assert.InRange(Body.position.y - a.y, 6f, 8f);
        T("hold leftCtrl 120", "hold space 5", "wait 90");
        Assert.InRange(Body.position.y - a.y, -0.2f, 0.2f);
        float yaw = Cam.eulerAngles.y;
        T("mouse 100 0");
        Assert.InRange(Mathf.DeltaAngle(yaw, Cam.eulerAngles.y), 15.9f, 16.1f);
        T("escape");
    }

    // The number row picks straight from a list of 12 or fewer; the list keys take the page.
    [Fact]
    public void ListKeysSpawnWhereTheGhostStandsAndTakeItOver()
    {
        Start();
        T("wait 2", "f1", "wait 5");
        Assert.True(Logged("Enemy list: 9 enemies for Experimentation, outside, weeds today"));
        Shows("Kidnapper Fox  F9");
        T("f12");
        Assert.True(Logged("Session: key F12: nothing on it (9 enemies listed)"));
        Vector3 feet = Body.position;
        T("4", "wait 3");
        Assert.True(Logged("Session: key 4: spawned Old Bird (outside)"));
        Assert.True(Logged("Enemy control: took control of Old Bird (RadMechAI, driver OldBirdDriver)"));
        Assert.IsType<RadMechAI>(Last);
        Assert.True(Flat(Last.transform.position, feet) < 0.5f);
        Assert.True(Said("Session: an enemy that needs a nest started at the one made for it, where the ghost stood"));
        Assert.Empty(RoundManager.Instance.enemyNestSpawnObjects);
        Assert.DoesNotContain(Host.Log, l => l.Contains("[PROBLEM]"));
        T("x", "wait 2");
        Shows("Set free");

        // Refused: a nest-bound type with no nest here, a daytime one after its hour, no ground in reach.
        T("home", "wait 2");
        Assert.True(Logged("Enemy list: 13 enemies for Experimentation, outside, weeds today, cheats on: every moon's"));
        T("f11");
        Assert.True(Logged("Session: key F11 (Giant Sapsucker) refused: no nest on this moon"));
        Shows("Giant Sapsucker: no nest on this moon");
        TimeOfDay.Instance.timeHasStarted = true;
        TimeOfDay.Instance.normalizedTimeOfDay = 0.9f;
        T("f6");
        Assert.True(Logged("Session: key F6 (Manticoil) refused: gone for the day"));
        TimeOfDay.Instance.normalizedTimeOfDay = 0.1f;
        T("space", "space", "hold space 300", "f1");
        Assert.True(Logged("Session: key F1 (Eyeless dog) refused: no ground an enemy can walk on near here"));
        T("home", "escape");
    }

    [Fact]
    public void WheelPagesAListLongerThanTheKeys()
    {
        Start(config: Config("[Keys]\nEnemy list keys = f1,f2,f3,f4,nokey\n"));
        var p = Players;
        T("wait 2", "p", "p", "f1", "wait 5");
        Assert.True(Logged("Enemy list: 15 enemies for Experimentation, inside"));
        Shows("Bracken  F1");
        Shows("1/4  scroll");
        T("scroll 1");
        Shows("4/4  scroll");
        Shows("Barber  F2");
        T("f4");
        Assert.True(Logged("Session: key F4: nothing on it (15 enemies listed)"));
        T("1");
        Assert.DoesNotContain(Host.Log, l => l.Contains("key 1"));
        T("scroll -1", "scroll -1");
        Shows("2/4  scroll");
        Shows("Snare Flea  F1");
        T("home", "wait 2");
        Shows("1/5  scroll");
        T("f2", "wait 3");
        Assert.True(Logged("Session: key F2: spawned Thumper (inside)"));
        T("escape", "home", "escape");

        // No list key on this keyboard: the pages show no keys.
        Start(config: Config("[Keys]\nEnemy list keys = nokey\n"));
        T("f1", "wait 5");
        Shows("1/9  scroll");
        T("escape");
    }

    [Fact]
    public void ListFollowsTheSideCheatsAndMoon()
    {
        Start("Rend");
        T("wait 2", "f1", "wait 5");
        Assert.True(Logged("Enemy list: 4 enemies for Rend, outside"));
        T("home", "wait 2");
        Assert.True(Logged("Enemy list: 12 enemies for Rend, outside, cheats on: every moon's"));
        Shows("Eyeless dog");
        T("end", "wait 40");
        Assert.True(Logged("Session: now inside"));
        Assert.True(Logged("Enemy list: 18 enemies for Rend, inside, cheats on: every moon's"));
        Shows("Bracken");
        T("home", "wait 2");
        Assert.True(Logged("Enemy list: 4 enemies for Rend, inside"));
        Shows("Maneater  F1");
        T("endround", "wait 1", "moon Experimentation", "wait 2", "f1", "wait 5");
        Assert.True(Logged("Enemy list: 9 enemies for Experimentation, outside, weeds today"));
        T("escape");

        // The Company's moon lists the desk only; without it the list is empty.
        Start("Gordion");
        T("wait 2", "f1", "wait 5");
        Shows("The Company  F1");
        Object.Destroy(Object.FindObjectOfType<DepositItemsDesk>().gameObject);
        T("wait 15");
        Assert.True(Logged("Enemy list: 0 enemies for Gordion, outside"));
        Shows("No enemies out here");
        T("f1");
        Assert.True(Logged("Session: key F1: nothing on it (0 enemies listed)"));
        T("escape");
    }

    // Spawned near Bob, inside: the hoarding bug chases a player within 6 m when its AI runs.
    [Fact]
    public void DrivenEnemyMovesAtItsDriversSpeedsWhileItsAIPauses()
    {
        Start();
        T("wait 2", "p", "p", "f1", "wait 5", "hold s 60", "f6", "wait 3");
        var bug = Last;
        Assert.IsType<HoarderBugAI>(bug);
        Assert.Equal(0, bug.currentBehaviourStateIndex);
        Assert.True(Logged("Enemy control: took control of Hoarding bug (HoarderBugAI, driver HoardingBugDriver)"));
        Vector3 a = bug.transform.position, sent = bug.serverPosition;
        T("hold d 60");
        Vector3 b = bug.transform.position;
        Assert.InRange(b.x - a.x, 4.8f, 5.2f);
        Assert.NotEqual(sent, bug.serverPosition);
        Assert.True(Said("Enemy control: moved Hoarding bug with the player's keys"));
        Assert.True(Said("Enemy control: sent Hoarding bug's position to the other players"));
        T("hold a leftShift 60");
        Assert.InRange(b.x - bug.transform.position.x, 7.8f, 8.2f);
        T("space", "wait 10");
        Assert.True(bug.transform.position.y > a.y + 1f);
        T("wait 60");

        // Turning: the body eases to the camera's yaw while moving, and keeps it under free look.
        T("mouse 1125 0", "hold w 30");
        Assert.InRange(bug.transform.eulerAngles.y, 89f, 91f);
        T("hold leftAlt 2", "mouse -1125 0", "hold leftAlt w 30");
        Assert.InRange(bug.transform.eulerAngles.y, 89f, 91f);
        Assert.True(Vector3.Distance(bug.transform.position, Players[2].transform.position) < 6f);
        Assert.Equal(0, bug.currentBehaviourStateIndex);

        // Handed to its AI it chases Bob; taken back, it stops.
        T("f1", "wait 30");
        Assert.True(Logged("Enemy control: handed Hoarding bug to its AI"));
        Shows("AI");
        Shows("Take back  F1");
        Assert.Equal(1, bug.currentBehaviourStateIndex);
        T("f1");
        Assert.True(Logged("Enemy control: took Hoarding bug back from its AI"));
        Shows("AI  F1");

        // The Hygrodere can't jump.
        T("escape", "wait 2", "f7", "wait 3");
        var blob = Last;
        Assert.IsType<BlobAI>(blob);
        float y = blob.transform.position.y;
        T("space", "wait 10");
        Assert.InRange(blob.transform.position.y - y, -0.1f, 0.1f);
        T("escape", "escape");
    }

    [Fact]
    public void BackRemovesOurSpawnLeavesOthersAndLeavesTheDead()
    {
        Start();
        T("wait 2", "p", "p", "f1", "wait 5", "f6", "wait 3");
        var ours = Last;
        Shows("Despawn  Escape");
        T("escape", "wait 2");
        Assert.True(Logged("Enemy control: removed Hoarding bug"));
        Assert.True(ours == null);
        Shows("Back  Escape");

        // The moon's own bug, in front of the ghost: left in the round with its AI.
        var bug = RoundManager.Instance.SpawnedEnemies.OfType<HoarderBugAI>().First();
        bug.agent.Warp(Body.position + new Vector3(0f, 0f, 6f));
        T("mouse 0 -60", "wait 10");
        Shows("Take over Hoarding bug  Left Button");
        T("leftButton", "wait 2");
        Shows("Leave  Escape");
        T("escape", "wait 2");
        Assert.True(Logged("Enemy control: left Hoarding bug in the round, with its AI"));
        Assert.True(bug != null && !bug.isEnemyDead);

        // Dead: "Dead" and "Leave"; three seconds later, the ghost.
        T("wait 10", "leftButton", "wait 2");
        bug.KillEnemyOnOwnerClient();
        T("wait 15");
        Shows("Dead");
        Shows("Leave  Escape");
        T("wait 180");
        Shows("Back  Escape");
        T("escape");
        Assert.True(Logged("Session: back in the body (Escape)"));
    }

    [Fact]
    public void CrosshairTakesOverAndXFreesRemovesOrDespawns()
    {
        Start();
        var p = Players;
        // The Cadaver Bloom on Alice hasn't burst: it can't be taken over.
        T("wait 2", "p", "f1", "wait 5", "mouse 0 -300", "wait 10", "leftButton");
        Shows("hasn't burst out yet");
        Assert.DoesNotContain(Host.Log, l => l.Contains("took control"));

        // The moon's bug, in front of Bob: X does nothing without cheats, removes it with them.
        Put(p[2], 25f, -200f, 15f);
        T("escape", "p", "f1", "wait 5", "mouse 0 -60", "wait 10");
        var bug = RoundManager.Instance.SpawnedEnemies.OfType<HoarderBugAI>().First();
        Shows("Take over Hoarding bug  Left Button");
        Assert.DoesNotContain("Despawn", Host.Panel);
        T("leftButton", "wait 2", "x", "wait 2");
        Assert.True(bug != null);
        Assert.DoesNotContain("  X", Host.Panel);
        T("home", "wait 2");
        Shows("Despawn  X");
        T("x", "wait 2");
        Assert.True(Logged("Enemy control: removed Hoarding bug (cheat: it wasn't one of ours)"));
        Assert.True(bug == null);

        // One of ours, set free; taken through to the other side, it can't be.
        float power = RoundManager.Instance.currentEnemyPower;
        T("f6", "wait 3");
        var ours = Last;
        ours.SetEnemyOutside(true);
        T("x");
        Shows("It can't stay on this side");
        ours.SetEnemyOutside(false);
        T("x", "wait 2");
        Shows("Set free");
        Assert.True(Logged("Enemy control: set Hoarding bug free: it stays in the round with its AI"));

        // As a ghost with cheats: the one in sight is despawned and the ghost stays where it was.
        Vector3 at = Body.position;
        T("hold s 30", "mouse 0 -60", "wait 10");
        Vector3 back = Body.position;
        Shows("Despawn  X");
        T("x", "wait 2");
        Assert.True(ours == null);
        // Its power is given back to the round.
        Assert.Equal(power, RoundManager.Instance.currentEnemyPower);
        Assert.True(Vector3.Distance(Body.position, back) < 0.3f);
        T("home", "escape");
    }

    [Fact]
    public void NightVisionSwitchesByKeyAndFollowsTheSide()
    {
        Start();
        T("wait 2", "f1", "wait 5");
        Assert.False(Lit);
        T("n");
        Assert.True(Lit);
        T("n");
        Assert.False(Lit);
        T("escape", "p", "p", "f1", "wait 5");
        Assert.True(Logged("Session: now inside"));
        Assert.True(Lit);
        T("f6", "wait 3", "n");
        Assert.False(Lit);
        T("escape", "wait 2", "n");
        Assert.True(Lit);
        T("escape");
        Assert.False(Lit);
    }

    [Fact]
    public void EndAndEntrancesTakeTheGhostThrough()
    {
        Start();
        T("wait 2", "f1", "wait 5", "end");
        Assert.True(Body.position.y > -80f);
        T("home", "wait 2");
        Shows("Teleport inside  End");
        T("end", "wait 40");
        Assert.True(Body.position.y < -190f);
        Shows("Teleport outside  End");
        Shows("Go outside  E");
        T("e", "wait 40");
        Assert.True(Body.position.y > -80f);
        Assert.True(Said("Session: the ghost went through an entrance door"));
        Shows("Go inside  E");
        T("home", "escape");

        // The Company's moon has no entrance; one made here without a partner leads nowhere.
        Start("Gordion");
        var lone = new GameObject("lone entrance");
        lone.transform.position = Players[0].transform.position;
        var door = lone.AddComponent<EntranceTeleport>();
        door.entranceId = 5;
        door.isEntranceToBuilding = true;
        door.entrancePoint = lone.transform;
        T("wait 2", "f1", "wait 5", "home", "end");
        Shows("No main entrance on this moon");
        T("e");
        Shows("This door leads nowhere");
        T("home", "escape");
    }

    // Host by the third door (4.2 m off), Alice by the locked one, Bob by the first (2.2 m off).
    [Fact]
    public void DoorsOpenForTheGhostAndADrivenEnemyButNotLocked()
    {
        Start();
        var p = Players;
        var doors = Object.FindObjectsOfType<DoorLock>().OrderBy(d => d.transform.position.z).ToArray();
        DoorLock first = doors[0], locked = doors[1], third = doors[2];
        Assert.True(locked.isLocked);
        Put(p[0], -20f, -200f, 7f);
        Put(p[1], 20f, -200f, -1f);
        Put(p[2], 0f, -200f, -21f);
        T("wait 2", "f1", "wait 5", "e");
        Assert.False(third.isDoorOpened);
        T("f6", "wait 3", "hold w 60");
        Assert.True(third.isDoorOpened);
        T("x", "escape", "p", "f1", "wait 5", "e");
        Assert.False(locked.isDoorOpened);
        T("escape", "p", "f1", "wait 5", "e");
        Assert.True(first.isDoorOpened);
        T("escape");
    }
}
