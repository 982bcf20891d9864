// Stand-in for the game's ButlerBeesEnemyAI (the Mask Hornets): a swarm that chases the nearest player.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ButlerBeesEnemyAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        var p = EnemyStandIn.Nearest(transform.position, 60f);
        targetPlayer = p;
        if (p != null) EnemyStandIn.Go(this, p.transform.position);
    }
}
