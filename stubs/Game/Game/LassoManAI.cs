// Stand-in for the game's LassoManAI: it walks after the nearest player within 25 m; touching a player
// (OnCollideWithPlayer, through the game's collision check) lassoes them for 20 damage, once a second.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class LassoManAI : EnemyAI
{
    private float lastHit = -10f;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (!isEnemyDead) EnemyStandIn.Chase(this, 25f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnCollideWithPlayer(Collider other)
    {
        base.OnCollideWithPlayer(other);
        PlayerControllerB p = MeetsStandardPlayerCollisionConditions(other, false, false);
        if (p == null || Time.time - lastHit < 1f) return;
        lastHit = Time.time;
        p.DamagePlayerFromOtherClientServerRpc(20, (p.transform.position - transform.position).normalized, -1);
    }
}
