// Away from the body: hearing the body, walking it with the arrow keys, the body lock,
// the camera and the mic, through the keys a player types in the stand-in host.
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using ControlCompanyReloaded;
using Example;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

public class AwayTests
{
    static PlayerControllerB Me => GameNetworkManager.Instance.localPlayerController;
    static PlayerControllerB Player(int i) => StartOfRound.Instance.allPlayerScripts[i];
    /// <summary>
    /// Searches every line any ManualLogSource has written. It takes the same lock that Log takes
    /// when it appends, because the list is static and shared by all sources.
    /// </summary>
    static bool Logged(string text) { lock (ManualLogSource.Lines) return ManualLogSource.Lines.Any(l => l.Contains(text)); }
    static void Type(params string[] lines) => Host.Run(lines);

    [Fact]
    public void HearBodyFlattensTheVoicesNearTheBody()
    {
        Host.Start();
        Type("f1", "wait 5", "l", "wait 2");
        Assert.Contains(Host.Log, l => l.EndsWith("Hear body: on: the players near the body are heard too"));
        // Unity plays an AudioSource with spatialBlend 0 as flat 2D sound, at the same level
        // anywhere, and with 1 as fully 3D. So the player beside the body is flattened, while the
        // one inside keeps its distance falloff.
        Assert.Equal(0f, Player(1).currentVoiceChatAudioSource.spatialBlend);   // Alice, beside the body
        Assert.Equal(1f, Player(2).currentVoiceChatAudioSource.spatialBlend);   // Bob, inside the facility
        Assert.Contains("Hear body  L", Host.Panel);
        Type("l", "wait 2");
        Assert.Contains(Host.Log, l => l.EndsWith("Hear body: off"));
        Assert.Equal(1f, Player(1).currentVoiceChatAudioSource.spatialBlend);
        Type("escape");
    }

    [Fact]
    public void ArrowKeysWalkAndTurnTheBodyOnlyWhileFree()
    {
        Host.Start();
        Type("f1", "wait 5", "k");
        Assert.Contains(Host.Log, l => l.EndsWith("Body walk: on: the arrow keys walk the body"));
        Transform body = Me.thisPlayerBody;
        Vector3 start = body.position;
        Type("hold upArrow 30");
        // Measured along the body's facing: 30 held frames are the half second, and 4.6 × 0.5
        // gives 2.3 m, inside the 2 to 2.5 window.
        Assert.InRange(Vector3.Dot(body.position - start, body.forward), 2f, 2.5f);   // 0.5 s at 4.6 m/s
        float yaw = body.eulerAngles.y;
        Type("hold rightArrow 30", "wait 2");
        // The same 30 frames at 150 degrees a second give 75 degrees. DeltaAngle measures the turn
        // correctly even if the yaw wraps past 360.
        Assert.InRange(Mathf.DeltaAngle(yaw, body.eulerAngles.y), 70f, 80f);          // 150 degrees a second
        // sentYRot is a short, so the body's local yaw is truncated the same way before it is
        // compared.
        Assert.Equal((short)body.localEulerAngles.y, Me.sentYRot);                    // the final send
        Assert.True(Logged("[OK] Body walk: the arrow keys walked the body"));
        Assert.True(Logged("[OK] Body walk: the arrow keys turned the body"));
        Assert.True(Logged("[OK] Body walk: sent the turned body's facing to the other players"));

        // Busy: the body stands still; on a ladder in a special animation it walks.
        System.Action<bool>[] busy =
        {
            b => Me.isTypingChat = b, b => Me.inTerminalMenu = b, b => Me.inVehicleAnimation = b,
            b => Me.quickMenuManager.isMenuOpen = b, b => Me.inSpecialInteractAnimation = b,
        };
        // Each flag is raised alone for 20 frames of both arrows and cleared before the asserts,
        // so every flag is tested on an otherwise free body.
        foreach (var set in busy)
        {
            set(true);
            start = body.position;
            yaw = body.eulerAngles.y;
            Type("hold upArrow rightArrow 20");
            set(false);
            Assert.Equal(start, body.position);
            Assert.Equal(yaw, body.eulerAngles.y);
        }
        // The special-animation flag that blocked walking above lets the body walk when the player
        // is also climbing a ladder.
        Me.inSpecialInteractAnimation = Me.isClimbingLadder = true;
        start = body.position;
        Type("hold upArrow 20");
        Me.inSpecialInteractAnimation = Me.isClimbingLadder = false;
        Assert.NotEqual(start, body.position);

        // Off with k; on again and back in the body, the arrows don't walk it either.
        foreach (string off in new[] { "k", "escape" })
        {
            // The first k switches walking off for the check, and the second k switches it on
            // again. The escape round therefore starts with walking on and shows that returning to
            // the body alone stops the arrows.
            Type(off, "wait 2");
            start = body.position;
            Type("hold upArrow 20");
            Assert.Equal(start, body.position);
            if (off == "k") Type("k");
        }
        Assert.Contains(Host.Log, l => l.EndsWith("Body walk: off"));
        Type("f1", "wait 2", "k", "escape");
    }

    [Fact]
    public void BodyLockIgnoresTheBodysInputWhileAway()
    {
        Host.Start();
        Type("f1", "wait 5");
        Vector3 at = Me.transform.position;
        float yaw = Me.transform.eulerAngles.y, looked = Me.lastLookInput;
        Type("mouse 200 50", "hold w 20");
        Assert.Equal(yaw, Me.transform.eulerAngles.y);
        Assert.Equal(looked, Me.lastLookInput);
        // Only the horizontal position is compared, to three decimal places, because that is where
        // the held w would have moved the player.
        Assert.Equal(at.x, Me.transform.position.x, 3);
        Assert.Equal(at.z, Me.transform.position.z, 3);
        Assert.True(Me.disableMoveInput);
        Assert.False(HUDManager.Instance.CanPlayerScan());
        // While away, the player's own model renders in full and the first-person arms are off.
        // Back in the body, the model returns to Unity's ShadowsOnly mode, casting shadows without
        // being drawn.
        Assert.Equal(ShadowCastingMode.On, Me.thisPlayerModel.shadowCastingMode);
        Assert.False(Me.thisPlayerModelArms.enabled);

        // Back in the body, w moves the player and space starts a jump: the input the lock blocked
        // while away.
        Type("escape", "hold w 20", "space");
        Assert.False(Me.disableMoveInput);
        Assert.True(HUDManager.Instance.CanPlayerScan());
        Assert.True(Me.isJumping);
        Assert.NotEqual(at.z, Me.transform.position.z);
        Assert.Equal(ShadowCastingMode.ShadowsOnly, Me.thisPlayerModel.shadowCastingMode);
        Assert.True(Me.thisPlayerModelArms.enabled);

        // Move input the game had already taken away stays taken on return.
        Me.disableMoveInput = true;
        // The flag was set before going away. Coming back must not clear it, and it is cleared by
        // hand after the check.
        Type("f1", "wait 5", "escape");
        Assert.True(Me.disableMoveInput);
        Me.disableMoveInput = false;

        // A handler the game lacks: skipped, counted, the rest still locked.
        var bodyLock = typeof(Plugin).Assembly.GetType("ControlCompanyReloaded.BodyLock");
        // The handler names are a private static array of BodyLock. The first name is swapped for
        // one PlayerControllerB lacks and Start is run again; the finally puts the name back even
        // if Invoke throws.
        var names = (string[])bodyLock.GetField("handlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        string kept = names[0];
        names[0] = "Fly_performed";
        Host.Mark();
        try { bodyLock.GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }
        finally { names[0] = kept; }
        // The log must hold exactly these two lines: one for the missing handler and a count of
        // one.
        Assert.Equal(new[]
        {
            "[Info   : Control Company Reloaded] Body lock: the game has no PlayerControllerB.Fly_performed (skipped)",
            "[Info   : Control Company Reloaded] Body lock: 1 input handler(s) not found; the rest are locked",
        }, Host.Log);
        // With the name restored, going away again still locks the mouse, so the yaw stays as it
        // was.
        Type("f1", "wait 5", "mouse 200 50", "escape");
        Assert.Equal(yaw, Me.transform.eulerAngles.y);
    }

    [Fact]
    public void CameraGoesToTheGhostAndBack()
    {
        Host.Start();
        Camera own = Me.gameplayCamera;
        Type("f1", "wait 5");
        // While away, the active camera is a different one with a 66 degree field of view. The
        // player's own camera is disabled, and the audio listener is parented to the new camera,
        // so sound is heard from its position.
        Camera ours = StartOfRound.Instance.activeCamera;
        Assert.NotEqual(own, ours);
        Assert.Equal(66f, ours.fieldOfView);
        Assert.False(own.enabled);
        Assert.Equal(ours.transform, StartOfRound.Instance.audioListener.transform.parent);

        // The ghost goes inside (cheats' teleport), the body stays outside.
        Type("home", "end", "wait 20");
        Assert.True(Logged("[OK] Camera: camera and body on different sides of the facility wall: culling, sun and fog follow the camera"));
        // The occlusion culler follows the away camera's position. With that camera inside, the
        // sun is off and the indoor fog is on; going back out reverses both.
        Assert.Equal(ours.transform.position, StartOfRound.Instance.occlusionCuller.position);
        Assert.False(TimeOfDay.Instance.sunDirect.enabled);
        Assert.True(RoundManager.Instance.indoorFog.enabled);
        Type("end", "wait 20", "home");
        Assert.True(TimeOfDay.Instance.sunDirect.enabled);
        Assert.False(RoundManager.Instance.indoorFog.enabled);

        Type("escape");
        Assert.Equal(own, StartOfRound.Instance.activeCamera);
        Assert.True(own.enabled && !ours.enabled);
        Assert.Equal(own.transform, StartOfRound.Instance.audioListener.transform.parent);

        // Dying while away: the game switches to its spectate camera, ours takes over again; back, spectate.
        Type("f1", "wait 5");
        // Killing the local player while away makes the game switch cameras. After five frames the
        // away camera must be active again and the hear-body line gone from the panel; on escape,
        // the game's spectate camera takes over.
        Host.Mark();
        Me.KillPlayer(Vector3.zero);
        Type("wait 5");
        Assert.Contains("[Info   : Control Company Reloaded] Camera: the game switched cameras; back to ours", Host.Log);
        Assert.Equal(ours, StartOfRound.Instance.activeCamera);
        Assert.DoesNotContain("Hear body", Host.Panel);
        Type("escape");
        Assert.Equal(StartOfRound.Instance.spectateCamera, StartOfRound.Instance.activeCamera);
        Host.Start();
    }

    [Fact]
    public void MicWhileAwayFollowsTheSetting()
    {
        Host.Start();
        var comms = IngamePlayerSettings.Instance.comms;
        Type("f1", "wait 5");
        // Away with the default setting, the mic is muted. Holding t opens it after 15 frames, and
        // releasing t mutes it again.
        Assert.True(comms.IsMuted);
        Assert.True(Logged("[OK] Voice: mic set to 'PushToTalk' while away"));
        InputHost.Press("t");
        Type("wait 15");
        Assert.False(comms.IsMuted);
        Assert.Contains("Talking  T", Host.Panel);
        InputHost.Release("t");
        Type("wait 15");
        Assert.True(comms.IsMuted);
        Assert.Contains("Talk  T", Host.Panel);
        Type("escape");
        Assert.False(comms.IsMuted);

        // The game's mic off: t doesn't open it, and it stays muted on return.
        IngamePlayerSettings.Instance.settings.micEnabled = false;
        // With the game's mic setting off, holding t while away leaves the mic muted, and escape
        // keeps it muted.
        Type("f1", "wait 5", "hold t 5");
        Assert.True(comms.IsMuted);
        Type("escape");
        Assert.True(comms.IsMuted);

        foreach (string mode in new[] { "Open", "Muted" })
        {
            // Each mode gets its own new temp folder, so the config file is written fresh before
            // Host.Start reads it.
            string file = Path.Combine(Directory.CreateTempSubdirectory("ccr-mic-").FullName, "mic.cfg");
            File.WriteAllText(file, "[General]\nMic while away = " + mode + "\n");
            Host.Start(config: file);
            comms = IngamePlayerSettings.Instance.comms;
            Type("f1", "wait 5");
            InputHost.Press("t");
            Type("wait 5");
            // With t held, Open leaves the mic unmuted and shows 'Mic open', while Muted keeps it
            // muted. In both modes the mic is unmuted on return.
            Assert.Equal(mode == "Muted", comms.IsMuted);
            Assert.Equal(mode == "Open", Host.Panel.Contains("Mic open"));
            InputHost.Release("t");
            Type("wait 2", "escape");
            Assert.False(comms.IsMuted);
        }
        Host.Start();
    }
}
