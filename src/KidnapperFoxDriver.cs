/*
 * Drives the Kidnapper Fox with the shared rules only: it has no actions of its own.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class KidnapperFoxDriver : Driver
    {
        internal override Type Target { get { return typeof(BushWolfEnemy); } }
    }
}
