// Stand-in for the game's HoarderBugAI, the Hoarding Bug: it stays by its nest (where it first was)
// and chases a player who comes within 6 m of it (state 1), going home (state 0) once they are 15 m away.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class HoarderBugAI : EnemyAI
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
        PlayerControllerB p = EnemyStandIn.Nearest(this, currentBehaviourStateIndex == 1 ? 15f : 6f);
        if (p != null)
        {
            if (currentBehaviourStateIndex == 0) SwitchToBehaviourState(1);
            targetPlayer = p;
            EnemyStandIn.GoTo(this, p.transform.position);
            return;
        }
        if (currentBehaviourStateIndex == 1) SwitchToBehaviourState(0);
        targetPlayer = null;
        EnemyStandIn.GoTo(this, nest);
    }
}
