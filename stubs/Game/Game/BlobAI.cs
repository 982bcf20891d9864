// Stand-in for the game's BlobAI, the Hygrodere: it creeps after the nearest player within 15 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class BlobAI : EnemyAI
{
    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (!isEnemyDead) EnemyStandIn.Chase(this, 15f);
    }
}
