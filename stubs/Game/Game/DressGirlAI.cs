// Stand-in for the game's DressGirlAI, the Ghost Girl. She haunts one player (hauntingPlayer, chosen by
// ChooseNewHauntingPlayerClientRpc). State 0 haunts: timer counts up; past 8 s she appears and stares at
// them (staringInHaunt) for 3 s, then disappears (DisappearDuringHaunt); at the third stare she chases them
// (state 1) for 15 s, then StopChasing. MessWithLightsServerRpc flickers the lights; FlipLightsBreakerClientRpc
// turns off the moon's BreakerBox.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class DressGirlAI : EnemyAI
{
    public bool couldNotStareLastAttempt;
    public bool staringInHaunt;
    public float timer;
    public PlayerControllerB hauntingPlayer;
    public int timesStared;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        timer += Time.deltaTime;
        if (staringInHaunt && timer > 3f) DisappearDuringHaunt();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        if (hauntingPlayer == null || hauntingPlayer.isPlayerDead) { ChooseNewHauntingPlayerClientRpc(); return; }
        if (currentBehaviourStateIndex == 1)
        {
            targetPlayer = hauntingPlayer;
            EnemyStandIn.GoTo(this, hauntingPlayer.transform.position);
            if (timer > 15f) StopChasing();
            return;
        }
        if (staringInHaunt || timer < 8f) return;
        if (++timesStared >= 3)
        {
            timesStared = 0;
            timer = 0f;
            SwitchToBehaviourState(1);
            return;
        }
        transform.position = hauntingPlayer.transform.position + EnemyStandIn.Flat(hauntingPlayer.transform.forward) * 8f;
        staringInHaunt = true;
        couldNotStareLastAttempt = false;
        timer = 0f;
    }

    /// <summary>
    /// In this stub every Rpc method here is a plain call that runs only on this object and sends
    /// nothing, unlike a Netcode ClientRpc, which the server sends to every client.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChooseNewHauntingPlayerClientRpc()
    {
        hauntingPlayer = null;
        foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
            if (p != null && p.isPlayerControlled && !p.isPlayerDead && (hauntingPlayer == null || Random.Range(0, 2) == 0)) hauntingPlayer = p;
        staringInHaunt = false;
        timesStared = 0;
        timer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisappearDuringHaunt()
    {
        staringInHaunt = false;
        timer = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopChasing()
    {
        targetPlayer = null;
        moveTowardsDestination = false;
        timer = 0f;
        SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MessWithLightsServerRpc()
    {
        if (RoundManager.Instance != null) RoundManager.Instance.FlickerLights(true, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FlipLightsBreakerClientRpc()
    {
        BreakerBox box = FindObjectOfType<BreakerBox>();
        if (box != null) box.SetSwitchesOff();
    }
}
