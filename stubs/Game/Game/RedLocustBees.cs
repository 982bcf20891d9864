// Stand-in for the game's RedLocustBees (the Circuit Bees): state 0 guarding, 1 defending (a player within 10 m),
// 2 enraged (a player within 4 m: the swarm chases them until they are 20 m away).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class RedLocustBees : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        var p = EnemyStandIn.Nearest(transform.position, 20f);
        float d = p != null ? Vector3.Distance(p.transform.position, transform.position) : 99f;
        int s = d < 4f || (currentBehaviourStateIndex == 2 && p != null) ? 2 : d < 10f ? 1 : 0;
        if (s != currentBehaviourStateIndex) SwitchToBehaviourState(s);
        if (s == 2) EnemyStandIn.Go(this, p.transform.position);
    }
}
