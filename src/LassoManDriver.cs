/*
 * Drives the Lasso Man with the shared rules only: it has no actions of its own. Possession keeps
 * it from touching the host's own body.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class LassoManDriver : Driver
    {
        internal override Type Target { get { return typeof(LassoManAI); } }
    }
}
