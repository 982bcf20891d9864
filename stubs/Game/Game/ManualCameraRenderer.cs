// Stand-in for the game's ManualCameraRenderer, the ship's map screen: the camera it draws from, high above the moon.
using UnityEngine;

public partial class ManualCameraRenderer : Unity.Netcode.NetworkBehaviour
{
    public Camera mapCamera;
}
