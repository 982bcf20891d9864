// Stand-in for the game's SandSpiderWebTrap: one web a SandSpiderAI laid, from startPosition to endPosition.
using UnityEngine;

public partial class SandSpiderWebTrap : MonoBehaviour
{
    public SandSpiderAI mainScript;
    public Vector3 startPosition;
    public Vector3 endPosition;
}
