/*
 * Drives the Hygrodere with the shared rules only: it has no actions of its own; a low, slow body
 * that can't jump.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class HygrodereDriver : Driver
    {
        internal override Type Target { get { return typeof(BlobAI); } }
        internal override float Walk { get { return 2f; } }
        internal override float Run { get { return 3f; } }
        internal override float Radius { get { return 0.8f; } }
        internal override float Height { get { return 0.8f; } }
        internal override bool CanJump { get { return false; } }
    }
}
