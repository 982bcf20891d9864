// Stand-in for the game's ScanNodeProperties, what the scanner shows of an object (its header text).
using UnityEngine;
public partial class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
}
