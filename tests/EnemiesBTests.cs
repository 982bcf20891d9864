// Driving the enemies of JOBS.md D18-D33 (Maneater to the generic driver), typed as a player would: each is
// spawned from the example's list (cheats on for other moons' enemies) and taken, then its keys are pressed.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Typing;

public class EnemiesBTests : System.IDisposable
{
    // Back to the body with cheats off, as the other tests expect.
    public void Dispose()
    {
        T("escape", "wait 30", "escape", "wait 5");
        if (Host.Panel.Contains("\nCheats\n")) T("home", "wait 5");
    }

    // The panel is redrawn every 0.2 s.
    static void Shows(params string[] rows) { T("wait 13"); foreach (var r in rows) Assert.Contains("\n" + r + "\n", Host.Panel + "\n"); }
    static void Hides(string s) { T("wait 13"); Assert.DoesNotContain(s, Host.Panel); }

    // A fresh moon and the ghost, outside or (teleported) inside; cheats as asked.
    static void Ghost(string moon, bool inside, bool cheats)
    {
        Host.Start(moon);
        T("wait 5", "escape", "wait 5", "f1", "wait 30");
        if (Host.Panel.Contains("\nCheats\n") != cheats) T("home", "wait 5");
        if (inside) T("end", "wait 20");
    }

    static string Key(string name)
        => Host.Panel.Split('\n').First(l => l.StartsWith(name + "  ")).Substring(name.Length + 2).ToLowerInvariant();

    // Spawns the named enemy with its key in the list; it is taken at once.
    static E Take<E>(string name) where E : EnemyAI
    {
        T(Key(name), "wait 20");
        Assert.True(Logged("Enemy control: took control of " + name + " (" + typeof(E).Name + ", driver "
            + Drivers(typeof(E)) + ")"), name + " not taken");
        return (E)Last;
    }

    static string Drivers(System.Type t) => t == typeof(TestEnemy) ? "GenericDriver" : t.Name switch
    {
        "CaveDwellerAI" => "ManeaterDriver", "ClaySurgeonAI" => "BarberDriver", "FlowerSnakeEnemy" => "TulipSnakeDriver",
        "PufferAI" => "SporeLizardDriver", "SandSpiderAI" => "BunkerSpiderDriver", "StingrayAI" => "StingrayDriver",
        "CadaverBloomAI" => "CadaverBloomDriver", "DressGirlAI" => "GhostGirlDriver", "PumaAI" => "PumaDriver",
        "JesterAI" => "JesterDriver", "HoarderBugAI" => "HoardingBugDriver", "BlobAI" => "HygrodereDriver",
        "BushWolfEnemy" => "KidnapperFoxDriver", "GiantKiwiAI" => "GiantSapsuckerDriver", _ => "LassoManDriver",
    };

    static void Removed(string name)
    {
        T("escape", "wait 20");
        Assert.True(Logged("Enemy control: removed " + name), name + " not removed");
    }


    // Puts a player a metre in front of the enemy.
    static void Before(PlayerControllerB p, EnemyAI e, float d = 1f)
    {
        p.transform.position = e.transform.position + e.transform.forward * d;
        p.isInsideFactory = p.transform.position.y < -80f;
    }

    [Fact]
    public void ManeaterBabyCriesSitsGrowsUpAndLeaps()
    {
        Ghost("Experimentation", true, true);
        var m = Take<CaveDwellerAI>("Maneater");
        Shows("Baby", "Cry  Left Button", "Grow up now  Right Button", "Sit down  Left Control");
        T("leftButton", "wait 40");
        Assert.True(m.babyCrying);
        Assert.True(Said("ManeaterDriver: crying started by the key"));
        Shows("Stop crying  Left Button");
        Hides("Sit down");
        T("leftButton", "wait 40", "leftCtrl", "wait 15");
        Assert.True(Said("ManeaterDriver: crying stopped by the key and stayed off"));
        Assert.True(m.sittingDown);
        Shows("Stand up  Left Control");
        T("wait 200");
        Assert.True(m.sittingDown); // its own sitting cycle is skipped while driven
        T("rightButton", "wait 150");
        Assert.Equal(1, m.currentBehaviourStateIndex);
        Shows("Adult", "Scream and leap  Left Button", "Fake baby cry  Right Button", "Click mandibles  E");
        T("e", "wait 15");
        Assert.True(Said("ManeaterDriver: mandible clicks switched on by the key"));
        Shows("Stop clicking  E");
        Players[2].transform.position = new Vector3(30f, -200f, 30f); // Bob out of the leap
        T("leftButton", "wait 15");
        Shows("Screaming");
        Hides("Scream and leap");
        T("wait 80");
        Assert.True(Said("ManeaterDriver: screamed on the key (scream 1.5 s)"));
        Assert.True(Said("ManeaterDriver: leapt after the scream (speed 16, 1 s, then 2 s cooldown)"));
        T("wait 250");
        Assert.True(Said("ManeaterDriver: attack carried out: scream, leap, cooldown, then back to roaming"));
        Assert.Equal(1, m.currentBehaviourStateIndex);
        Removed("Maneater");
    }

    // A baby in a player's hands is theirs until they let go; removing it makes them let go.
    [Fact]
    public void ManeaterBabyHeldIsTheHolders()
    {
        Ghost("Experimentation", true, true);
        var m = Take<CaveDwellerAI>("Maneater");
        var alice = Players[1];
        Assert.True(m.propScript.PickUp(alice));
        T("wait 15");
        Assert.True(Logged("Enemy control: Maneater is in a player's hands: theirs until they let go"));
        Assert.Equal(1ul, m.OwnerClientId);
        Shows("Baby, being carried");
        Hides("Sit down");
        Vector3 at = m.transform.position;
        T("hold w 30");
        Assert.True(Vector3.Distance(at, m.transform.position) < 0.1f);
        m.propScript.Drop();
        T("wait 15");
        Assert.True(Logged("Enemy control: Maneater was let go: back with the host"));
        Assert.Equal(0ul, m.OwnerClientId);
        Assert.True(m.propScript.PickUp(alice));
        T("wait 5");
        Removed("Maneater");
        Assert.Null(alice.currentlyHeldObjectServer);
    }

    // The Barber moves only on its beat or with the key held; a second one is refused.
    [Fact]
    public void BarberKeepsItsBeatAndComesOnce()
    {
        Ghost("Experimentation", true, true);
        var b = Take<ClaySurgeonAI>("Barber");
        Shows("Hold: move off the beat  Right Button");
        Vector3 at = b.transform.position;
        T("hold w 150");
        float onBeat = Flat(at, b.transform.position);
        Assert.InRange(onBeat, 2f, 8f); // 6 m/s for one or two 0.6 s jumps of 2.5 s
        at = b.transform.position;
        T("hold w rightButton 60");
        Assert.InRange(Flat(at, b.transform.position), 5.5f, 6.5f);
        T("x", "wait 10");
        T(Key("Barber"), "wait 5");
        Assert.Contains(Host.Log, l => l.EndsWith(" (Barber) refused: one is already here"));
        Shows("Barber: one is already here");
        Assert.Single(RoundManager.Instance.SpawnedEnemies.OfType<ClaySurgeonAI>());
        T("escape", "wait 5");
    }

    [Fact]
    public void TulipSnakeFliesLeapsClingsAndFlaps()
    {
        Ghost("Rend", false, false);
        var s = Take<FlowerSnakeEnemy>("Tulip Snake");
        T("wait 60"); // a leap its AI began as it spawned
        Shows("Leap  Left Button", "Fly  Right Button", "Chuckle  E");
        T("e", "wait 2");
        Assert.True(s.creatureSFX.isPlaying);
        T("rightButton", "wait 5");
        Assert.True(Said("TulipSnakeDriver: flew on the player's key"));
        Shows("Land  Right Button");
        T("hold space 30");
        Assert.True(s.transform.position.y > 1f);
        T("rightButton", "wait 60");
        Shows("Fly  Right Button");
        Assert.True(s.transform.position.y < 0.1f);
        Before(Players[1], s);
        T("leftButton", "wait 10");
        Assert.Equal(Players[1], s.clingingToPlayer);
        Shows("Clinging to Alice", "Let go  Left Button", "Flap  Right Button");
        T("rightButton", "wait 5");
        Assert.True(s.flapping);
        Assert.True(Said("TulipSnakeDriver: flapped on a player on the player's key"));
        Shows("Stop flapping  Right Button");
        T("wait 30", "leftButton", "wait 5");
        Assert.Null(s.clingingToPlayer);
        Assert.False(s.flapping);
        // A lift on another snake, the lead on Alice, ends with its flap when the driven one lets go.
        Before(Players[1], s);
        RoundManager.Instance.SpawnEnemyGameObject(Players[1].transform.position, 0f, 0, s.enemyType);
        var lead = (FlowerSnakeEnemy)Last;
        lead.StartLeapOnLocalClient(Vector3.down);
        T("wait 2", "leftButton", "wait 10", "rightButton", "wait 5");
        Assert.Equal(3, s.clingPosition);
        Assert.True(lead.flapping);
        T("leftButton", "wait 5");
        Assert.False(lead.flapping);
        Removed("Tulip Snake");
    }

    // Attacks wake it first; it calms 3 s after the last one unless agitated.
    [Fact]
    public void SporeLizardStompsPuffsAndCalms()
    {
        Ghost("Experimentation", true, true);
        var p = Take<PufferAI>("Spore Lizard");
        Shows("Stomp  Left Button", "Spore puff  Right Button", "Agitate  Left Control");
        Assert.Equal(0, p.currentBehaviourStateIndex);
        // The host's own body, outside, is far from a stomp inside: no touch of it is reported. The line is
        // written once a run, so it is made new again here.
        const string touched = "Enemy control: the driven enemy touched the host's own body and left it alone";
        var plugin = typeof(ControlCompanyReloaded.Plugin).Assembly;
        const BindingFlags own = BindingFlags.NonPublic | BindingFlags.Static;
        plugin.GetType("ControlCompanyReloaded.Possession").GetField("saidOwnBody", own).SetValue(null, false);
        ((HashSet<string>)plugin.GetType("ControlCompanyReloaded.Check").GetField("said", own).GetValue(null)).Remove("ok|" + touched.Replace(": ", "|"));
        Host.Mark();
        T("leftButton", "wait 10");
        Assert.False(Logged("[OK] " + touched));
        Assert.Equal(1, p.currentBehaviourStateIndex);
        Assert.True(p.inStompingAnimation);
        T("wait 70", "rightButton", "wait 10");
        Assert.True(p.inPuffingAnimation);
        T("wait 200");
        Assert.Equal(1, p.currentBehaviourStateIndex);
        T("wait 100");
        Assert.Equal(0, p.currentBehaviourStateIndex);
        T("leftCtrl", "wait 300");
        Assert.True(Said("SporeLizardDriver: agitated on the player's key"));
        Assert.Equal(1, p.currentBehaviourStateIndex);
        Shows("Calm down  Left Control");
        T("leftCtrl", "wait 5");
        Assert.Equal(0, p.currentBehaviourStateIndex);
        // A stomp on the body itself touches it, and leaves it alone.
        Before(Players[0], p);
        T("leftButton", "wait 10");
        Assert.True(Logged("[OK] " + touched));
        Assert.Equal(100, Players[0].health);
        Removed("Spore Lizard");
    }

    [Fact]
    public void BunkerSpiderLaysWebsAndHangsBodies()
    {
        Ghost("Experimentation", true, true);
        var s = Take<SandSpiderAI>("Bunker Spider");
        Shows("Web  Left Button", "Webs: 0");
        T("mouse 2250 0", "wait 5", "leftButton", "wait 5");
        Assert.Single(s.webTraps);
        Assert.True(Said("BunkerSpiderDriver: laid a web"));
        Shows("Webs: 1");
        var bob = Players[2];
        Before(bob, s, -1.5f);
        bob.KillPlayer(Vector3.zero);
        T("wait 10");
        Shows("Pick up body  E");
        T("e", "wait 120");
        Assert.True(Said("BunkerSpiderDriver: picked up a body"));
        Shows("Hang body  E");
        T("e", "wait 5");
        Assert.Null(s.currentlyHeldBody);
        Assert.True(Said("BunkerSpiderDriver: hung a body"));
        Removed("Bunker Spider");
    }

    [Fact]
    public void StingrayCloaksAndAmbushes()
    {
        Ghost("Rend", false, false);
        var s = Take<StingrayAI>("Cloak Stingray");
        Shows("Cloak  Right Button");
        T("rightButton", "wait 5");
        Shows("Cloaked", "Ambush  Left Button");
        Vector3 at = s.transform.position;
        T("hold w 30");
        Assert.True(Flat(at, s.transform.position) < 0.1f);
        T("leftButton", "wait 30");
        Assert.Equal(0, s.currentBehaviourStateIndex);
        Assert.InRange(Flat(at, s.transform.position), 2f, 5f); // a lunge of 14 m/s fading over 0.5 s
        Removed("Cloak Stingray");
    }

    // Never listed; taken only once it has burst out of Alice.
    [Fact]
    public void CadaverBloomTakenOnceBurstBitesWithItsChest()
    {
        Ghost("Experimentation", true, true);
        Hides("Cadaver Bloom");
        T("escape", "wait 5");
        int steps = 0; // the body's pick of a player is kept between moons: put back at the end
        for (; steps < 3 && !Host.Panel.Contains("Ghost at Alice"); steps++) T("p");
        T("f1", "wait 5", "mouse 0 -300", "wait 10", "leftButton", "wait 5");
        Shows("hasn't burst out yet");
        var c = RoundManager.Instance.SpawnedEnemies.OfType<CadaverBloomAI>().Single();
        c.BurstOut();
        T("wait 10", "leftButton", "wait 20");
        Assert.True(Logged("Enemy control: took control of Cadaver Bloom (CadaverBloomAI, driver CadaverBloomDriver)"));
        Shows("Hold: chest bite  Left Button");
        Assert.Equal(1, c.currentBehaviourStateIndex);
        int hp = Players[1].health;
        InputHost.Press("leftButton");
        T("wait 10");
        Assert.True(c.chestPlantVisible);
        Assert.True(Players[1].health < hp);
        InputHost.Release("leftButton");
        T("wait 2");
        Assert.False(c.chestPlantVisible);
        Assert.Equal(c, Players[1].redirectToEnemy);
        T("x", "wait 20");
        Assert.True(Logged("Enemy control: removed Cadaver Bloom (cheat: it wasn't one of ours)"));
        Assert.Null(Players[1].redirectToEnemy);
        T("escape", "wait 5");
        for (; steps > 0; steps--) T("o");
    }

    // "Breaker off" only where the moon has a breaker box (Experimentation, not Rend).
    [Fact]
    public void GhostGirlFlickersAndTurnsTheBreakerOff()
    {
        Ghost("Experimentation", true, true);
        Take<DressGirlAI>("Ghost Girl");
        T("wait 5");
        Assert.True(Said("GhostGirlDriver: told every game to end what she was doing and silence her"));
        Shows("Invisible", "Flicker lights  Left Button", "Breaker off  Right Button");
        var box = Object.FindObjectOfType<BreakerBox>();
        T("rightButton", "wait 2");
        Assert.False(box.isPowerOn);
        T("leftButton", "wait 2");
        Removed("Ghost Girl");
        Ghost("Rend", true, true);
        Take<DressGirlAI>("Ghost Girl");
        T("wait 5");
        Shows("Flicker lights  Left Button");
        Hides("Breaker off");
        Removed("Ghost Girl");
    }

    [Fact]
    public void PumaClimbsLeapsDropsAndScratches()
    {
        Ghost("Rend", false, false);
        var p = Take<PumaAI>("Puma");
        Shows("Hold: attack  Left Button");
        Hides("Climb");
        T("hold a 20", "wait 5");
        Shows("Climb  Right Button");
        T("rightButton", "wait 80");
        Assert.True(Said("PumaDriver: climbed a tree at the player's key"));
        Shows("In a tree", "Leap  Left Button", "Drop down  Right Button");
        GameObject tree = p.TargetTree;
        T("leftButton", "wait 80");
        Assert.True(Said("PumaDriver: leapt to the tree the player looked at"));
        Assert.NotEqual(tree, p.TargetTree);
        T("rightButton", "wait 80");
        Assert.False(p.clingingToTree);
        Shows("Hold: attack  Left Button");
        Before(Players[1], p, 1.5f);
        int hp = Players[1].health;
        T("hold leftButton 130");
        Assert.Equal(hp - 21, Players[1].health); // 7 a second
        Assert.True(Said("PumaDriver: attacked on the player's key: its attack animation plays (PumaAttack1)"));
        Removed("Puma");
    }

    // The six drivers with only their Target: each is picked for its enemy, moves and is removed.
    [Fact]
    public void SixPlainDriversTakeMoveAndRemove()
    {
        Ghost("Experimentation", false, true);
        Go<BushWolfEnemy>("Kidnapper Fox");
        T("end", "wait 20");
        Go<JesterAI>("Jester");
        Go<HoarderBugAI>("Hoarding bug");
        Go<BlobAI>("Hygrodere");
        Ghost("Rend", false, true); // the Sapsucker needs Rend's nest
        Go<GiantKiwiAI>("Giant Sapsucker");
        T("end", "wait 20");
        Go<LassoManAI>("Lasso");
    }

    static void Go<E>(string name) where E : EnemyAI
    {
        var e = Take<E>(name);
        Vector3 at = e.transform.position;
        T("hold w 30");
        Assert.True(Flat(at, e.transform.position) > 0.9f, name + " didn't move");
        Removed(name);
    }

    // The generic driver steps its enemy's states with the right button; its AI keeps running.
    [Fact]
    public void GenericDriverStepsBehaviours()
    {
        Ghost("Rend", true, true);
        var e = Take<TestEnemy>("Test Enemy");
        Shows("Next behaviour  Right Button");
        T("rightButton", "wait 5");
        Assert.Equal(1, e.currentBehaviourStateIndex);
        T("rightButton", "wait 5", "rightButton", "wait 5");
        Assert.Equal(0, e.currentBehaviourStateIndex);
        Removed("Test Enemy");
    }
}
