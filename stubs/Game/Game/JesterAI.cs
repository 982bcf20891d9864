// Stand-in for the game's JesterAI: state 0 follows the nearest player within 20 m; a player within 8 m
// sets it cranking (state 1), and 25 AI intervals later it pops out (state 2) and chases anyone within
// 40 m, closing up again (state 0) when nobody is left.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class JesterAI : EnemyAI
{
    private int crankCount;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(3);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        if (currentBehaviourStateIndex == 2)
        {
            if (EnemyStandIn.Chase(this, 40f) == null) SwitchToBehaviourState(0);
            return;
        }
        PlayerControllerB p = EnemyStandIn.Chase(this, 20f);
        if (currentBehaviourStateIndex == 0 && p != null && Vector3.Distance(p.transform.position, transform.position) < 8f)
        {
            crankCount = 0;
            SwitchToBehaviourState(1);
        }
        else if (currentBehaviourStateIndex == 1 && ++crankCount >= 25) SwitchToBehaviourState(2);
    }
}
