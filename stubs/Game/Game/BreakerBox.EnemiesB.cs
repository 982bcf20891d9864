// Stand-in members of the game's BreakerBox for the Ghost Girl (owner enemies-b): its power switches.
// SetSwitchesOff turns the facility's power off (isPowerOn false).
using System.Runtime.CompilerServices;

public partial class BreakerBox
{
    public bool isPowerOn = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSwitchesOff()
    {
        isPowerOn = false;
    }
}
