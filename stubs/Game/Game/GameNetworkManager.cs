// Stand-in for the game's GameNetworkManager: the game-wide singleton that knows the local player.
using GameNetcodeStuff;
using UnityEngine;

public partial class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() { Instance = this; }
}
