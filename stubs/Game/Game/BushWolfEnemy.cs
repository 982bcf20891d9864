// Stand-in for the game's BushWolfEnemy, the Kidnapper Fox: it lies hidden (state 0) until a player
// comes within 12 m, then hunts them (state 1) until they are 25 m away.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class BushWolfEnemy : EnemyAI
{
    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        bool hunting = EnemyStandIn.Chase(this, currentBehaviourStateIndex == 1 ? 25f : 12f) != null;
        if (hunting != (currentBehaviourStateIndex == 1)) SwitchToBehaviourState(hunting ? 1 : 0);
    }
}
