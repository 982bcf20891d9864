// Stand-in for the game's ShotgunItem, the part its Nutcracker uses: the shells loaded (2 when made), which the
// Nutcracker's shots use up and its reload refills.
public partial class ShotgunItem : GrabbableObject
{
    public int shellsLoaded = 2;
}
