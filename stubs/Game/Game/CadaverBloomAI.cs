// Stand-in for the game's CadaverBloomAI. It only comes out of an infected player: Infect(player, seconds)
// puts it inside them (not burst yet: hasBurst false, inSpecialAnimation, it rides along with them) and
// BurstOut, when the time is up or at once, bursts it out of the player (burstPlayer.redirectToEnemy points
// at it). Out, state 0 searches and state 1 chases the nearest player until it loses them
// (lostPlayerInChase). SyncChompingAnimRpc shows its chest plant biting; a bite hurts a player within 2 m
// for 15 once a second while it chomps.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class CadaverBloomAI : EnemyAI
{
    public PlayerControllerB burstPlayer;
    public AudioSource burstSource;
    public bool chestPlantVisible;
    public bool hasBurst;
    public bool lostPlayerInChase;
    public float burstTimer;
    private float biteTimer;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
        burstSource = EnemyStandIn.Speaker(this, "Burst", 2f);
    }

    public void Infect(PlayerControllerB player, float burstIn)
    {
        burstPlayer = player;
        hasBurst = false;
        inSpecialAnimation = true;
        burstTimer = burstIn;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BurstOut()
    {
        if (hasBurst || burstPlayer == null) return;
        hasBurst = true;
        inSpecialAnimation = false;
        transform.position = burstPlayer.transform.position;
        burstPlayer.redirectToEnemy = this;
        if (burstSource != null) burstSource.Play();
        SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (isEnemyDead) return;
        if (!hasBurst)
        {
            if (burstPlayer == null) return;
            transform.position = burstPlayer.transform.position;
            if ((burstTimer -= Time.deltaTime) <= 0f) BurstOut();
            return;
        }
        if (!chestPlantVisible || (biteTimer -= Time.deltaTime) > 0f) return;
        biteTimer = 1f;
        PlayerControllerB p = EnemyStandIn.Nearest(this, 2f, true);
        if (p != null) p.DamagePlayerFromOtherClientServerRpc(15, (p.transform.position - transform.position).normalized, -1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || !hasBurst) return;
        PlayerControllerB p = EnemyStandIn.Chase(this, currentBehaviourStateIndex == 1 ? 30f : 15f);
        if (currentBehaviourStateIndex == 0 && p != null)
        {
            lostPlayerInChase = false;
            SwitchToBehaviourState(1);
        }
        else if (currentBehaviourStateIndex == 1 && p == null)
        {
            lostPlayerInChase = true;
            SwitchToBehaviourState(0);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncChompingAnimRpc(bool chomping)
    {
        chestPlantVisible = chomping;
        biteTimer = 0f;
        EnemyStandIn.Anim(this, "ChestBite", chomping);
    }
}
