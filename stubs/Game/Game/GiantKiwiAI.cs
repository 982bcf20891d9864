// Stand-in for the game's GiantKiwiAI, the Giant Sapsucker: it guards its nest (where it first was),
// attacking a player within 10 m of the nest (state 1) and walking back to it (state 0) otherwise.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class GiantKiwiAI : EnemyAI
{
    private Vector3 nest;
    private bool hasNest;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        if (!hasNest) { nest = transform.position; hasNest = true; }
        PlayerControllerB p = EnemyStandIn.Nearest(this, 30f);
        bool guard = p != null && Vector3.Distance(p.transform.position, nest) < 10f;
        if (guard != (currentBehaviourStateIndex == 1)) SwitchToBehaviourState(guard ? 1 : 0);
        targetPlayer = guard ? p : null;
        EnemyStandIn.GoTo(this, guard ? p.transform.position : nest);
    }
}
