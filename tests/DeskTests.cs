using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The Company's desk on Gordion, taken as the list's first entry and driven on its keys.
public class DeskTests
{
    const string Desk = "[Info   : Control Company Reloaded] Company desk: ";

    // The ship leaves first, as in the game, so the plug-in forgets the last moon's (missing) desk.
    static DepositItemsDesk TakeDesk(int w = 0)
    {
        Host.Type("endround");
        Host.Start("Gordion");
        if (w > 0) Host.Type("hold w " + w);
        Host.Type("f1");
        Host.Type("wait 30");
        Host.Mark();
        Host.Type("f1");
        Host.Type("wait 10");
        return Object.FindObjectOfType<DepositItemsDesk>();
    }

    static void Says(string line) => Assert.Contains(Desk + line, Host.Log);
    static void Ok(string line) => Assert.Contains("[Info   : Control Company Reloaded] [OK] Company desk: " + line, Host.Log);

    [Fact]
    public void DrivingTheDesk()
    {
        var desk = TakeDesk(w: 350);   // the body walks up to the counter first
        var body = GameNetworkManager.Instance.localPlayerController;
        Assert.Contains("[Info   : Control Company Reloaded] Session: key F1: took The Company", Host.Log);
        Says("took the desk: mood Irritable, Hand, 3 attack animations; patience 3.0, hatch shut; camera circles (0.0, 1.0, 30.0)");
        Assert.Contains("Hand  Left Button\nGrowl  Right Button\nOpen hatch  E\nTake scrap  Left Control", Host.Panel);

        Host.Type("leftButton");
        Host.Type("wait 60");
        Ok("attacked on the player's key");
        Ok("its attack passed over the host's own body");
        Assert.True(desk.attacking);
        Assert.False(body.isPlayerDead);
        Assert.DoesNotContain("Hand  ", Host.Panel);        // hidden while busy

        Host.Type("wait 600");   // past the attack, and a patience step of the desk
        Ok("kept its patience while driven");
        Assert.Equal(3f, desk.patienceLevel);
        Assert.Contains("Hand  Left Button", Host.Panel);
        // The attack is named after the mood's creature; any but the hand and the tongue is tentacles.
        desk.currentMood.manifestation = CompanyMonster.Tongue;
        Host.Type("wait 15");
        Assert.Contains("Tongue  Left Button", Host.Panel);
        desk.currentMood.manifestation = (CompanyMonster)2;
        Host.Type("wait 15");
        Assert.Contains("Tentacles  Left Button", Host.Panel);

        Host.Type("rightButton");
        Host.Type("e");
        Host.Type("wait 70");
        Assert.True(desk.doorOpen);
        Assert.Contains("Shut hatch  E", Host.Panel);
        Host.Type("e");
        Host.Type("wait 70");
        Assert.False(desk.doorOpen);
        foreach (string ok in new[] { "growled", "opened the hatch", "shut the hatch" })
            Ok(ok + " on the player's key");

        Host.Type("f1");
        Says("handed back to its own temper");
        Host.Type("wait 15");
        Assert.Contains("Take back  F1", Host.Panel);
        Assert.DoesNotContain("Growl", Host.Panel);
        Host.Type("f1");
        Says("taken back from its own temper");

        Host.Type("endround");
        Says("left to its own temper (the round is over)");
    }

    // The counter's automatic grab waits for the scrap key; the key lets it run (opening the hatch),
    // and gives up when the counter has emptied first.
    [Fact]
    public void ScrapKeyGrabs()
    {
        var desk = TakeDesk();
        var cam = GameObject.Find("Control Company Reloaded camera").transform;
        var pivot = new Vector3(0f, 1f, 30f);
        Assert.True(Vector3.Angle(cam.forward, pivot - cam.position) < 20f && Vector3.Distance(cam.position, pivot) < 7f);

        Host.Type("e");
        Host.Type("wait 300");
        Assert.True(desk.doorOpen);
        Assert.Equal(2, desk.itemsOnCounter.Count);

        Host.Type("e");
        Host.Type("wait 70");
        Host.Type("leftCtrl");
        Host.Type("wait 30");
        Ok("took the scrap on the counter on the player's key");
        Assert.Contains("Selling", Host.Panel);
        Assert.DoesNotContain("Take scrap", Host.Panel);
        Host.Type("wait 200");
        Assert.Equal(2, desk.itemsSold);
        Assert.False(desk.doorOpen);

        desk.PlaceItemOnCounter(new GameObject("Scrap").AddComponent<GrabbableObject>());
        Host.Type("wait 10");
        InputHost.Press("leftCtrl");
        Frames.Step();
        desk.itemsOnCounter.Clear();   // someone took it back first
        InputHost.Release("leftCtrl");
        Frames.Step();
        Says("the scrap key's grab didn't happen (nothing left on the counter)");
        Host.Type("escape");
        Host.Type("escape");
    }
}
