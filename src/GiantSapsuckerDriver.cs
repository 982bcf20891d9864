/*
 * Drives the Giant Sapsucker with the shared rules only: it has no actions of its own; a tall bird.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class GiantSapsuckerDriver : Driver
    {
        internal override Type Target { get { return typeof(GiantKiwiAI); } }
        internal override float Height { get { return 2.5f; } }
        internal override float CamHeight { get { return 3.5f; } }
        internal override float CamDistance { get { return 6f; } }
    }
}
