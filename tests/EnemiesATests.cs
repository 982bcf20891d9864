// Driving the enemies of JOBS.md D1-D17 (Bracken to Mask Hornets), typed as a player would: each is spawned
// from the example's list (cheats on for other moons' enemies) and taken, then its keys are pressed.
using System.Linq;
using BepInEx.Logging;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;
using static Typing;

public class EnemiesATests
{
    /// <summary>
    /// The panel gets a trailing newline and each row is looked up with a newline on both sides, so
    /// a row must match a whole panel line. "Shells: 1" therefore doesn't match "Shells: 1,
    /// aiming", and the panel's first line, with no newline before it, can never match. On failure
    /// the message prints the whole panel.
    /// </summary>
    static void Shows(params string[] rows) { foreach (var r in rows) Assert.True((Host.Panel + "\n").Contains("\n" + r + "\n"), r + " not in\n" + Host.Panel); }
    /// <summary>
    /// This is a plain substring check. Callers pass text like "Sneak  " with two spaces so that a
    /// key row is caught but a state word such as "Sneaking" is not.
    /// </summary>
    static void Hides(string s) => Assert.DoesNotContain(s, Host.Panel);

    // A fresh moon, the ghost outside or (teleported) inside, then the named enemy spawned by its list key
    // and taken.
    static E Take<E>(string name, bool inside, bool cheats = false, string moon = "Experimentation") where E : EnemyAI
    {
        // Each take starts from a fresh moon, so nothing spawned or toggled by an earlier test
        // carries over.
        Host.Start(moon);
        T("f1", "wait 30");
        // Whether cheats are on is read from a "Cheats" line on the panel; the steps below adjust
        // from that reading.
        bool on = Host.Panel.Contains("\nCheats\n");
        // The teleport inside is only done with cheats on. If they are off they are switched on
        // here first, and the step below switches them back.
        if (inside && !on) T("home", "wait 15");
        if (inside) T("end", "wait 20");
        // After the two steps above, cheats are on exactly when they were on already or the ghost
        // went inside. "home" toggles them once more when that differs from what was asked. For
        // example, inside with cheats off and not wanted: home (on), end, then home (off).
        if ((on || inside) != cheats) T("home", "wait 15");
        // The spawn key is the rest of the panel row "Name  Key", lowercased to the form T types.
        // A fallback row is appended so First never throws. If the name isn't listed, the typed
        // "key" becomes the panel text itself, and the test fails at the log check that follows.
        string key = Host.Panel.Split('\n').Concat(new[] { name + "  " + Host.Panel }).First(l => l.StartsWith(name + "  ")).Substring(name.Length + 2).ToLowerInvariant();
        T(key, "wait 20");
        // The log line must carry the AI class name after the parenthesis, so spawning a different
        // enemy under the same name fails here.
        Assert.Contains(Host.Log, l => l.Contains("Enemy control: took control of " + name + " (" + typeof(E).Name));
        // The taken enemy is taken to be the last one spawned. This holds only if nothing else
        // spawned during the wait.
        return (E)RoundManager.Instance.SpawnedEnemies.Last();
    }

    static void Removed(string name, int frames = 20)
    {
        // Removal is asked for with escape. The frame count lets callers shorten the wait when
        // removal shouldn't be delayed.
        T("escape", "wait " + frames);
        Assert.True(Logged("Enemy control: removed " + name), name + " not removed");
    }

    /// <summary>
    /// The key stays down through the wait, so a test can assert on the panel or the enemy while it
    /// is still held.
    /// </summary>
    static void Hold(string key, int frames) { UnityEngine.InputSystem.InputHost.Press(key); T("wait " + frames); }
    /// <summary>
    /// The two frames after release let the driver see the key come up before the next assertion.
    /// </summary>
    static void Let(string key) { UnityEngine.InputSystem.InputHost.Release(key); T("wait 2"); }

    // Puts the player d metres in front of the enemy, facing it.
    static PlayerControllerB Before(int id, EnemyAI e, float d = 1f)
    {
        var p = Players[id];
        // The player is put d metres along the enemy's forward, so a negative d puts them behind
        // it.
        p.transform.position = e.transform.position + e.transform.forward * d;
        // The player is turned to face back along the enemy's forward, that is, toward the enemy.
        p.transform.rotation = Quaternion.LookRotation(-e.transform.forward);
        // Inside or outside is decided by height alone: below -80 counts as inside the facility.
        p.isInsideFactory = p.transform.position.y < -80f;
        return p;
    }

    // A removal that waits: asked for, still there after the given frames, then gone.
    static void RemovedAfter(string name, int before, int after)
    {
        // The first wait must end with the enemy still logged as present. This shows that the
        // removal is held back, not just slow.
        T("escape", "wait " + before);
        Assert.False(Logged("Enemy control: removed " + name), name + " removed too soon");
        Shows("Leaves when its animation ends");
        // The second wait is the upper bound for the delayed removal to finish.
        T("wait " + after);
        Assert.True(Logged("Enemy control: removed " + name), name + " not removed");
    }

    [Fact]
    public void BrackenAngersAndSneaks()
    {
        var f = Take<FlowermanAI>("Bracken", true);
        Shows("Sneaking", "Hold: anger  Left Button");
        Hides("Sneak  ");
        // At 60 frames a second, 150 frames is the 2.5 s that the comment on this line relies on.
        Hold("leftButton", 150); // 2.5 s: a second anger request keeps it angry
        Shows("Angry", "Sneak  Right Button");
        Let("leftButton");
        T("rightButton", "wait 15");
        Shows("Sneaking");
        // Sneaking again resets the anger meter to zero rather than letting it drain.
        Assert.Equal(0f, f.angerMeter);
        Removed("Bracken");
    }

    // Alice and Bob are caught by touch in their own games, the driven enemy's patches aside.
    [Fact]
    public void BrackenCarriesABodyAndDropsIt()
    {
        var f = Take<FlowermanAI>("Bracken", true);
        // Bob is put half a metre ahead, within reach of the short press that follows.
        Before(2, f, 0.5f);
        // A ten-frame press counts as a tap, which grabs Bob instead of building anger.
        Hold("leftButton", 10);
        Let("leftButton");
        Assert.True(f.inKillAnimation);
        T("wait 100");
        Shows("Drop body  Left Button");
        T("leftButton", "wait 5");
        Assert.False(f.carryingPlayerBody);
        Shows("Hold: anger  Left Button");
        // Removal waits for the kill animation, then drops the body.
        Before(1, f, 0.5f);
        Hold("leftButton", 10);
        Let("leftButton");
        // The removal is asked for mid-kill, so it must still be pending 30 frames later and done
        // 90 frames after that.
        RemovedAfter("Bracken", 30, 90);
        Assert.True(Players[1].isPlayerDead);
        Assert.False(f.carryingPlayerBody);
    }

    [Fact]
    public void ThumperRoarsChargesAndEatsABody()
    {
        var c = Take<CrawlerAI>("Thumper", true);
        Shows("Roar  Left Button", "Hold: charge  Right Button");
        T("leftButton", "wait 15");
        Assert.True(c.screechTimer > 0f);
        Hold("rightButton", 10);
        Shows("Charging");
        Let("rightButton");
        T("wait 15");
        Hides("Charging");
        var bob = Before(2, c, 2f);
        // Killing Bob in front of the Thumper leaves a body, which is what brings up the eat key.
        bob.KillPlayer(Vector3.zero);
        T("wait 10");
        Shows("Eat body  Left Button");
        T("leftButton", "wait 10");
        Assert.True(c.inSpecialAnimation);
        // Removal doesn't wait: the eat is stopped and the body dropped.
        Removed("Thumper", 3);
        Assert.Null(c.eatPlayerBodyCoroutine);
    }

    [Fact]
    public void CoilHeadFreezesWhenWatchedAndPowersDown()
    {
        var s = Take<SpringManAI>("Coil-Head", true);
        Shows("Power down  Left Button", "Hold: move while watched  Right Button");
        // Bob four metres ahead, facing the Coil-Head, counts as watching it.
        Before(2, s, 4f);
        T("wait 10");
        Shows("Frozen");
        Vector3 at = s.transform.position;
        T("hold a 30");
        // A strafe while watched leaves it exactly in place unless the right button is held.
        Assert.Equal(at, s.transform.position);
        Hold("rightButton", 2);
        T("hold a 30");
        Let("rightButton");
        Assert.NotEqual(at, s.transform.position);
        T("leftButton", "wait 15");
        Shows("Powered down 10 s");
        Hides("Power down  ");
        at = s.transform.position;
        T("hold d 30");
        Assert.Equal(at, s.transform.position);
        // 600 frames covers the ten-second power-down shown on the panel, after which the cooldown
        // flag is clear again.
        T("wait 600");
        Assert.False(s.setOnCooldown);
        Shows("Power down  Left Button");
        Removed("Coil-Head");
    }

    [Fact]
    public void NutcrackerShootsSweepsAndWaitsForItsAim()
    {
        var n = Take<NutcrackerEnemyAI>("Nutcracker", true);
        // The Nutcracker's own shot is let finish before it is driven, so the panel's shell count
        // is settled.
        T("wait 90"); // its own AI's shot at Bob, aimed before it was taken
        Shows("Shells: 1", "Shoot  Left Button", "Sentry sweep  Right Button");
        T("leftButton", "wait 15");
        Shows("Shells: 1, aiming");
        RemovedAfter("Nutcracker", 20, 60);
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see.
        Assert.True(n.gun == null); // despawned with it
        n = Take<NutcrackerEnemyAI>("Nutcracker", true);
        T("wait 90", "rightButton", "wait 15");
        Shows("Stop sweep  Right Button");
        T("rightButton", "wait 15");
        Shows("Sentry sweep  Right Button");
        // Gunless: no shot, "No gun".
        Object.Destroy(n.gun.gameObject);
        T("wait 15");
        Shows("No gun");
        Hides("Shoot");
        T("leftButton", "wait 15");
        // Without a gun the left button must not move the Nutcracker into behaviour state 2.
        Assert.NotEqual(2, n.currentBehaviourStateIndex);
        Removed("Nutcracker");
    }

    // Never listed (cheats on, inside, where Rend's list holds it); Rend's own one, ahead inside, can't be taken.
    [Fact]
    public void CadaverGrowthIsRefused()
    {
        Host.Start("Rend");
        // Cheats on, then the teleport inside, leaves the ghost where Rend's own list and its
        // Cadaver Growth ahead are.
        T("f1", "wait 30", "home", "wait 15", "end", "wait 20");
        Hides("Cadaver Growth");
        Assert.Contains("Mask hornets  ", Host.Panel);
        // The left button aims at what is ahead, which here is the Cadaver Growth; it must be
        // refused with a panel message and no take logged.
        T("leftButton", "wait 15");
        Shows("can't be controlled: it has no body");
        Assert.DoesNotContain(Host.Log, l => l.Contains("took control"));
        // Cheats are switched back off before leaving, so the next test starts without them.
        T("home", "escape", "wait 15");
        Assert.DoesNotContain("\nCheats\n", Host.Panel);
    }

    [Fact]
    public void SnareFleaReadiesClimbsAndClimbsDown()
    {
        var c = Take<CentipedeAI>("Snare Flea", true);
        Shows("Ready to cling  Left Button", "Climb  Right Button");
        T("leftButton", "wait 15");
        Shows("Ready", "Calm down  Left Button");
        // The second press calms the flea down before the climb is asked for.
        T("leftButton", "wait 15", "rightButton", "wait 20");
        Shows("Climbing");
        T("wait 100");
        Shows("On the ceiling", "Drop  Left Button", "Climb down  Right Button");
        // Climbing down takes up to 120 frames, and the flea must end back in behaviour state 0.
        T("rightButton", "wait 120");
        Assert.Equal(0, c.currentBehaviourStateIndex);
        Assert.True(Said("SnareFleaDriver: climbed down and walked on"));
        Removed("Snare Flea");
    }

    [Fact]
    public void SnareFleaClingsToAliceAndLetsGo()
    {
        var c = Take<CentipedeAI>("Snare Flea", true);
        T("leftButton", "wait 15");
        Before(1, c, 0.5f);
        T("wait 15");
        Shows("On Alice's head", "Let go  Right Button");
        // After letting go, the flea is readied again so that a second cling can be tested with
        // removal.
        T("rightButton", "wait 60");
        Assert.Null(c.clingingToPlayer);
        T("leftButton", "wait 15");
        Before(1, c, 0.5f);
        T("wait 15");
        Shows("On Alice's head");
        // Removal lets go first.
        RemovedAfter("Snare Flea", 10, 40);
        Assert.Equal(0, Players[1].enemiesOnPerson);
        Assert.False(Players[1].isPlayerDead);
    }

    // Outside (the game's own flea, taken in the crosshair) there is no ceiling to climb.
    [Fact]
    public void SnareFleaFindsNoCeilingOutside()
    {
        Host.Start();
        T("f1", "wait 30");
        var cam = GameObject.Find("Control Company Reloaded camera").transform;
        // The flea is put six metres ahead of the camera at ground height, so the left button
        // takes it from the crosshair.
        var at = cam.position + cam.forward * 6f;
        at.y = 0f;
        RoundManager.Instance.SpawnEnemyGameObject(at, 0f, 0, RoundManager.Instance.currentLevel.Enemies.First(x => x.enemyType.enemyName == "Snare Flea").enemyType);
        T("wait 20", "leftButton", "wait 20", "rightButton", "wait 15");
        Shows("No ceiling");
        // The failed climb leaves the flea in its first behaviour state.
        Assert.Equal(0, RoundManager.Instance.SpawnedEnemies.Last().currentBehaviourStateIndex);
        T("wait 160");
        // The "No ceiling" notice is temporary and clears on its own within 160 frames.
        Hides("No ceiling");
        T("escape", "wait 15");
    }

    [Fact]
    public void EyelessDogHowlsLungesAndCalms()
    {
        var d = Take<MouthDogAI>("Eyeless dog", false);
        Shows("Roaming", "Howl and chase  Right Button");
        Hides("Lunge");
        // Eighty frames covers the howl before the chase state and its keys show.
        T("rightButton", "wait 80");
        Shows("Chasing", "Lunge  Left Button", "Calm down  Right Button");
        T("leftButton", "wait 15");
        Shows("Lunging");
        Assert.True(Said("EyelessDogDriver: lunged on the player's key"));
        T("wait 160");
        Shows("Chasing");
        T("rightButton", "wait 15");
        Shows("Suspicious", "Howl and chase  Right Button");
        Removed("Eyeless dog");
    }

    [Fact]
    public void EyelessDogEatsAndIsRemovedAfter()
    {
        var d = Take<MouthDogAI>("Eyeless dog", false);
        T("rightButton", "wait 80");
        // Alice is put half a metre ahead of the chasing dog, close enough for it to catch and eat
        // her.
        Before(1, d, 0.5f);
        T("wait 5");
        Shows("Eating");
        // Eating holds the removal back, so it must still be pending after 60 frames and done
        // within 300 more.
        RemovedAfter("Eyeless dog", 60, 300);
        Assert.True(Players[1].isPlayerDead);
    }

    [Fact]
    public void ForestKeeperGrabsAndEats()
    {
        var g = Take<ForestGiantAI>("Forest Keeper", false);
        // Four metres ahead is close enough for the grab key to name Alice.
        Before(1, g, 4f);
        T("wait 30");
        Shows("Grab Alice  Left Button");
        T("leftButton", "wait 15");
        Shows("Eating");
        RemovedAfter("Forest Keeper", 60, 150);
        Assert.True(Players[1].isPlayerDead);
    }

    [Fact]
    public void OldBirdBroadcastsFiresFliesAndLands()
    {
        var r = Take<RadMechAI>("Old Bird", false);
        Shows("Hold: missiles  Left Button", "Fly  E", "Broadcast  Left Control");
        T("leftCtrl", "wait 15");
        Assert.True(Said("OldBirdDriver: broadcast a voice line on the player's key"));
        // Holding for 60 frames keeps the missiles firing while the panel is checked.
        Hold("leftButton", 60);
        Shows("Firing");
        Let("leftButton");
        T("e", "wait 170");
        Assert.True(Said("OldBirdDriver: took off on the player's key"));
        Shows("Flying", "Land  E", "Fly there  Right Button");
        // Six hundred frames covers the flight to the chosen spot and the landing.
        T("e", "wait 600");
        Assert.True(Said("OldBirdDriver: landed where the player chose"));
        Shows("Fly  E");
        Removed("Old Bird");
    }

    [Fact]
    public void OldBirdTorchesAliceAndIsRemovedAfter()
    {
        var r = Take<RadMechAI>("Old Bird", false);
        // Alice, two and a half metres ahead, is in reach of the torch on the right button.
        Before(1, r, 2.5f);
        T("rightButton", "wait 10");
        Shows("Torching a player");
        RemovedAfter("Old Bird", 60, 180);
        Assert.True(Players[1].isPlayerDead);
    }

    [Fact]
    public void EarthLeviathanRumblesAndBurstsOutAwayFromTheShip()
    {
        var w = Take<SandWormAI>("Earth Leviathan", false);
        // Taken while its own AI chased the host's body: rumbling.
        Shows("Rumbling", "Stop rumbling  Left Button", "Burst out  Right Button");
        // The burst is asked for next to the ship, so it is refused and no emerge starts.
        T("rightButton", "wait 15");
        Shows("Too close to the ship");
        Assert.False(w.inEmergingState);
        T("leftButton", "wait 200");
        Shows("Underground", "Rumble  Left Button");
        T("leftButton", "wait 15");
        Shows("Rumbling");
        Assert.Equal(1, w.currentBehaviourStateIndex);
        // After it stops rumbling, walking back for 200 frames moves it away from the ship before
        // the next burst.
        T("leftButton", "hold s 200");
        // Under a roof the game's emerge declines.
        var roof = new GameObject("roof") { layer = 8 };
        roof.transform.position = w.transform.position + Vector3.up * 6f;
        roof.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
        T("rightButton", "wait 15");
        Shows("No room here");
        Object.Destroy(roof);
        // After the roof is gone, a second burst is asked for once the 160 frames have passed.
        T("wait 160", "rightButton", "wait 15");
        Shows("Bursting out");
        // Removal waits till it has landed.
        RemovedAfter("Earth Leviathan", 30, 300);
    }

    [Fact]
    public void BaboonHawkPicksScrapFightsAndStrikes()
    {
        var h = Take<BaboonBirdAI>("Baboon hawk", false);
        Shows("Hold: fight stance  Left Button", "Caw  E", "Strike  Left Control");
        Hides("Pick up scrap");
        // Walking back brings the hawk to scrap, which is what shows the pick-up key.
        T("hold s 40", "wait 15");
        Shows("Pick up scrap  Right Button");
        T("rightButton", "wait 15");
        Shows("Drop scrap  Right Button");
        Hold("leftButton", 90);
        // Holding the left button for 90 frames puts it into aggressive mode 2.
        Assert.Equal(2, h.aggressiveMode);
        Let("leftButton");
        T("e", "wait 90");
        Before(1, h, 1.5f);
        T("leftCtrl", "wait 15");
        Assert.True(Said("BaboonHawkDriver: strike on the player's key hit Alice"));
        // The strike took Alice down to 80 health rather than killing her.
        Assert.Equal(80, Players[1].health);
        T("wait 120");
        // With nobody in reach no player of the game gets the death animation.
        Before(1, h, 10f);
        T("leftCtrl", "wait 2");
        Assert.False(h.doingKillAnimation);
        // The scrap is kept before removal, so the drop can be checked on the object afterwards.
        var scrap = h.heldScrap;
        // Removal drops the scrap.
        Removed("Baboon hawk");
        Assert.False(scrap.isHeldByEnemy);
    }

    [Fact]
    public void ManticoilScreechesTakesOffAndLands()
    {
        var m = Take<DoublewingAI>("Manticoil", false);
        Shows("Screech  Left Button", "Take off  Right Button");
        T("leftButton", "rightButton", "wait 30");
        Assert.Equal(1, m.currentBehaviourStateIndex);
        Shows("Land  Right Button");
        T("rightButton", "wait 30");
        Assert.Equal(0, m.currentBehaviourStateIndex);
        // Handed to its AI it leaves for the day; taken back, it is stopped.
        T("f1", "wait 5");
        m.DaytimeEnemyLeave();
        T("wait 5", "f1", "wait 5");
        // Taking it back clears the leaving flag and logs that it had already been leaving.
        Assert.True(m.daytimeEnemyLeaving == false && Host.Log.Any(l => l.Contains("ManticoilDriver: it was already leaving for the day")));
        Removed("Manticoil");
    }

    [Fact]
    public void CircuitBeesAndLocustsChangeMood()
    {
        var b = Take<RedLocustBees>("Circuit Bees", false);
        Shows("Hold: enrage  Left Button");
        Hold("leftButton", 15);
        Shows("Enraged");
        Let("leftButton");
        T("wait 15");
        Shows("Defending", "Calm down  Right Button");
        T("rightButton", "wait 15");
        Shows("Guarding", "Defend  Right Button");
        Removed("Circuit Bees");
        var l = Take<DocileLocustBeesAI>("Roaming locusts", false);
        Shows("Hold: scatter  Left Button");
        Hold("leftButton", 15);
        Assert.Equal(1, l.currentBehaviourStateIndex);
        Let("leftButton");
        // The scatter lasts only while held: two frames after release the locusts are back in
        // state 0.
        Assert.Equal(0, l.currentBehaviourStateIndex);
        Removed("Roaming locusts");
    }

    [Fact]
    public void MaskedCrouchesHoldsArmsOutAndGrabs()
    {
        var m = Take<MaskedPlayerEnemy>("Masked", true);
        Shows("Grab  Left Button", "Hold: arms out  Right Button", "Crouch  Left Control");
        T("leftCtrl", "wait 15");
        Shows("Stand up  Left Control");
        T("leftCtrl", "wait 15");
        // Bob, 1.2 metres ahead, is close enough for the grab key to name him.
        Before(2, m, 1.2f);
        T("wait 15");
        Shows("Grab Bob  Left Button");
        T("leftButton", "wait 15");
        Assert.True(m.inKillAnimation);
        RemovedAfter("Masked", 30, 120);
        Assert.True(Players[2].isPlayerDead);
    }

    [Fact]
    public void ButlerKnifeStabAndFadeBeforeRemoval()
    {
        var b = Take<ButlerEnemyAI>("Butler", true);
        Shows("Knife out  Left Button", "Hold: sweep  Right Button");
        T("leftButton", "wait 15");
        Shows("Knife away  Left Button", "Stab  Right Button");
        T("rightButton", "wait 15");
        Assert.True(Said("ButlerDriver: stab swing on the player's key"));
        // Escape is pressed after the stab. The Butler must still be present, back in state 0,
        // after 60 frames while it puts the knife away and its music fades.
        T("escape", "wait 60");
        Assert.False(Logged("Enemy control: removed Butler"));
        Assert.Equal(0, b.currentBehaviourStateIndex);
        T("wait 120");
        Assert.True(Said("ButlerDriver: knife away and its music faded before removing"));
        Assert.True(Logged("Enemy control: removed Butler"));
    }

    // Listed with the Butler that brings them; movement only.
    [Fact]
    public void MaskHornetsOnlyMove()
    {
        var h = Take<ButlerBeesEnemyAI>("Mask hornets", true);
        Vector3 at = h.transform.position;
        T("hold w 30");
        // Hornets have no action keys, so moving more than a metre on the walk key is their whole
        // test.
        Assert.True(Vector3.Distance(at, h.transform.position) > 1f);
        Hides("Left Button");
        Removed("Mask hornets");
    }
}
