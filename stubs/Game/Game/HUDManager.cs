// Stand-in for the game's HUDManager: hides or shows the HUD and says whether the local player may scan.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class HUDManager : Unity.Netcode.NetworkBehaviour
{
    public float holdButtonToEndGameEarlyHoldTime;
    public bool hudHidden;
    public static HUDManager Instance;

    private void Awake() { Instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideHUD(bool hide) { hudHidden = hide; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanPlayerScan()
    {
        PlayerControllerB p = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        return p != null && !p.isPlayerDead && !p.inSpecialInteractAnimation && !p.inTerminalMenu;
    }
}
