/*
 * Drives the Jester with the shared rules only: it has no actions of its own.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class JesterDriver : Driver
    {
        internal override Type Target { get { return typeof(JesterAI); } }
    }
}
