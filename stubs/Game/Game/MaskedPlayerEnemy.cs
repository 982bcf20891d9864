// Stand-in for the game's MaskedPlayerEnemy (the Masked): state 0 roaming, 1 chasing. Its server rpcs set its arms
// out, crouching and running flags (and animator bools). KillPlayerAnimationServerRpc holds the player in front of it
// for 2 s, then kills them. TeleportMaskedEnemyAndSync moves it through the main entrance to the given side, and
// mainEntrancePosition is kept at its side's entrance. A noise makes it look that way for 2 s; its own AI follows
// the nearest player within 20 m and grabs them within 1.5 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class MaskedPlayerEnemy : EnemyAI
{
    public bool crouching;
    public bool handsOut;
    public bool inKillAnimation;
    public float lookAtPositionTimer;
    public Vector3 lookAtPosition;
    public Vector3 mainEntrancePosition;
    public bool running;
    public AISearchRoutine searchForPlayers;
    bool entranceKnown;
    float killEnds, wakeAt = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)] public void KillPlayerAnimationServerRpc(int playerObjectId)
    {
        var p = EnemyStandIn.Player(playerObjectId);
        if (p == null || p.isPlayerDead || inKillAnimation || p.inAnimationWithEnemy != null) return;
        inKillAnimation = true;
        EnemyStandIn.Hold(this, p, true);
        killEnds = Time.time + 2f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetCrouchingServerRpc(bool setOut)
    {
        crouching = setOut;
        if (creatureAnimator != null) creatureAnimator.SetBool("Crouching", setOut);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetHandsOutServerRpc(bool setOut)
    {
        handsOut = setOut;
        if (creatureAnimator != null) creatureAnimator.SetBool("HandsExtended", setOut);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetRunningServerRpc(bool setRunning)
    {
        running = setRunning;
        if (creatureAnimator != null) creatureAnimator.SetBool("Running", setRunning);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopLookingAtTransformServerRpc() { lookAtPositionTimer = 0f; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void TeleportMaskedEnemyAndSync(Vector3 pos, bool setOutside)
    {
        if (agent != null) agent.Warp(pos);
        transform.position = pos;
        SetEnemyOutside(setOutside);
        isOutside = setOutside;
        mainEntrancePosition = RoundManager.FindMainEntrancePosition(true, setOutside);
        entranceKnown = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        lookAtPosition = noisePosition;
        lookAtPositionTimer = 2f;
    }

    public override void Update()
    {
        base.Update();
        if (!entranceKnown)
        {
            entranceKnown = true;
            mainEntrancePosition = RoundManager.FindMainEntrancePosition(true, transform.position.y > -80f);
        }
        if (lookAtPositionTimer > 0f) lookAtPositionTimer -= Time.deltaTime;
        var p = inSpecialAnimationWithPlayer;
        if (!inKillAnimation || p == null) return;
        p.transform.position = transform.position + transform.forward * 0.8f;
        if (Time.time < killEnds) return;
        inKillAnimation = false;
        EnemyStandIn.Hold(this, p, false);
        if (!p.isPlayerDead) p.KillPlayer(Vector3.zero);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inKillAnimation || !EnemyStandIn.Awake(ref wakeAt)) return;
        var p = EnemyStandIn.Nearest(transform.position, 20f);
        int s = p != null ? 1 : 0;
        if (s != currentBehaviourStateIndex) SwitchToBehaviourState(s);
        if (p == null)
        {
            if (searchForPlayers == null) searchForPlayers = new AISearchRoutine();
            searchForPlayers.inProgress = true;
            if (lookAtPositionTimer > 0f) EnemyStandIn.Go(this, lookAtPosition);
            return;
        }
        EnemyStandIn.Go(this, p.transform.position);
        if (Vector3.Distance(p.transform.position, transform.position) < 1.5f) KillPlayerAnimationServerRpc((int)p.playerClientId);
    }
}
