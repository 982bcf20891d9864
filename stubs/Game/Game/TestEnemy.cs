// Stand-in for the game's TestEnemy, a test creature with no driver of its own (the generic driver):
// its AI never changes state by itself; in state 0 it stands, in 1 it follows the nearest player within 20 m,
// in 2 it backs away from them.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class TestEnemy : EnemyAI
{
    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(3);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || currentBehaviourStateIndex == 0) return;
        PlayerControllerB p = EnemyStandIn.Chase(this, 20f);
        if (p != null && currentBehaviourStateIndex == 2)
            EnemyStandIn.GoTo(this, transform.position + (transform.position - p.transform.position).normalized * 5f);
    }
}
