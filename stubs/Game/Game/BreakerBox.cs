// Stand-in for the game's BreakerBox, the facility's power switches (on one moon only, Experimentation).
// SetSwitchesOff, which the Ghost Girl uses, turns the facility's power off (isPowerOn false).
using System.Runtime.CompilerServices;
using Unity.Netcode;

public partial class BreakerBox : NetworkBehaviour
{
    public bool isPowerOn = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSwitchesOff()
    {
        isPowerOn = false;
    }
}
