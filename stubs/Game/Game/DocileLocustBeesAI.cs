// Stand-in for the game's DocileLocustBeesAI (the Roaming Locusts): state 0 roaming, 1 scattered (a player within
// 6 m).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class DocileLocustBeesAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        int s = EnemyStandIn.Nearest(transform.position, 6f) != null ? 1 : 0;
        if (s != currentBehaviourStateIndex) SwitchToBehaviourState(s);
        if (s == 0) EnemyStandIn.Go(this, transform.position + transform.right * 5f);
    }
}
