// Stand-in for the game's Threat, something an Old Bird tracks: where it was last seen.
using UnityEngine;
public partial class Threat
{
    public Vector3 lastSeenPosition;
}
