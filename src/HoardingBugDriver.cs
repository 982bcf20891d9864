/*
 * Drives the Hoarding Bug with the shared rules only: it has no actions of its own; its body is
 * smaller than the default.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class HoardingBugDriver : Driver
    {
        internal override Type Target { get { return typeof(HoarderBugAI); } }
        internal override float Radius { get { return 0.3f; } }
        internal override float Height { get { return 1f; } }
        internal override float CamHeight { get { return 1.6f; } }
    }
}
