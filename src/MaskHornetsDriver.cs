/*
 * Sets the walk and run speeds, body radius and height, and camera height used when the hornet
 * swarm is driven; it has no actions of its own.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class MaskHornetsDriver : Driver
    {
        internal override Type Target { get { return typeof(ButlerBeesEnemyAI); } }
        internal override float Walk { get { return 3; } }
        internal override float Run { get { return 5.4f; } }
        internal override float Radius { get { return 0.5f; } }
        internal override float Height { get { return 1.2f; } }
        internal override float CamHeight { get { return 2; } }
    }
}
