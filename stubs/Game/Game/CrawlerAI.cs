// Stand-in for the game's CrawlerAI (the Thumper): state 0 searching, 1 chasing. A roar plays its sound for 1.2 s
// (screechTimer); an eat holds inSpecialAnimation for 3 s, then the body is gone (deactivated, no longer grabbable)
// and eatPlayerBodyCoroutine is cleared. Its own AI starts a chase on a player within 15 m and drops it past 25 m.
using System.Collections;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class CrawlerAI : EnemyAI
{
    public bool ateTargetPlayerBody;
    public bool beginningChasingThisClient;
    public float checkLineOfSightInterval;
    public Coroutine eatPlayerBodyCoroutine;
    public bool hasEnteredChaseMode;
    public bool lostPlayerInChase;
    public float noticePlayerTimer;
    public float screechTimer;
    public DeadBodyInfo bodyBeingEaten;
    float eatEnds;

    [MethodImpl(MethodImplOptions.NoInlining)] public void BeginChasingPlayerServerRpc(int playerObjectId)
    {
        targetPlayer = EnemyStandIn.Player(playerObjectId);
        hasEnteredChaseMode = true;
        lostPlayerInChase = false;
        noticePlayerTimer = 0f;
        if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
    }

    // Lets go of a body it was eating; the body stays where it is.
    [MethodImpl(MethodImplOptions.NoInlining)] public void DropPlayerBody() { bodyBeingEaten = null; }

    [MethodImpl(MethodImplOptions.NoInlining)] public IEnumerator EatPlayerBodyAnimation(int playerId)
    {
        StartEating(playerId);
        while (bodyBeingEaten != null) yield return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void EatPlayerBodyServerRpc(int playerId) { StartEating(playerId); }

    void StartEating(int playerId)
    {
        var p = EnemyStandIn.Player(playerId);
        if (bodyBeingEaten != null || p == null || p.deadBody == null) return;
        bodyBeingEaten = p.deadBody;
        targetPlayer = p;
        ateTargetPlayerBody = true;
        inSpecialAnimation = true;
        eatEnds = Time.time + 3f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void MakeScreechNoiseServerRpc()
    {
        screechTimer = 1.2f;
        if (creatureSFX != null) creatureSFX.Play();
    }

    public override void Update()
    {
        base.Update();
        if (screechTimer > 0f && (screechTimer -= Time.deltaTime) <= 0f && creatureSFX != null) creatureSFX.Stop();
        if (bodyBeingEaten != null && Time.time >= eatEnds)
        {
            bodyBeingEaten.deactivated = true;
            if (bodyBeingEaten.grabBodyObject != null) bodyBeingEaten.grabBodyObject.grabbableToEnemies = false;
            bodyBeingEaten.gameObject.SetActive(false);
            bodyBeingEaten = null;
            inSpecialAnimation = false;
            eatPlayerBodyCoroutine = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inSpecialAnimation) return;
        if (currentBehaviourStateIndex == 0)
        {
            var p = EnemyStandIn.Nearest(transform.position, 15f);
            if (p != null) BeginChasingPlayerServerRpc((int)p.playerClientId);
            return;
        }
        if (targetPlayer == null || targetPlayer.isPlayerDead || Vector3.Distance(targetPlayer.transform.position, transform.position) > 25f)
        {
            lostPlayerInChase = true;
            SwitchToBehaviourState(0);
            return;
        }
        EnemyStandIn.Go(this, targetPlayer.transform.position);
    }
}
