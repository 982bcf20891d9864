// Stand-in for the game's StingrayHidingSpot: where a StingrayAI means to hide (held by value in the AI).
using UnityEngine;

public partial struct StingrayHidingSpot
{
    public bool gotHidingSpot;
    public Vector3 position;
}
