// Stand-in for the game's EntranceTeleport, one side of a facility door: the main entrance has entranceId 0,
// fire exits 1 and up; isEntranceToBuilding is true on the outside door. entrancePoint is where one stands
// on this side; FindExitPoint finds the other side's door (same id, other side), and TeleportPlayer takes
// the local player through.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class EntranceTeleport : Unity.Netcode.NetworkBehaviour
{
    public int entranceId;
    public bool isEntranceToBuilding;
    public Transform entrancePoint;
    public Transform exitPoint;
    public EntranceTeleport exitScript;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool FindExitPoint()
    {
        foreach (EntranceTeleport e in FindObjectsOfType<EntranceTeleport>())
            if (e.entranceId == entranceId && e.isEntranceToBuilding != isEntranceToBuilding)
            {
                exitScript = e;
                exitPoint = e.entrancePoint;
                return exitPoint != null;
            }
        return false;
    }

    public void TeleportPlayer()
    {
        PlayerControllerB p = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (p == null || p.isPlayerDead || !FindExitPoint()) return;
        p.transform.position = exitPoint.position;
        p.transform.rotation = Quaternion.Euler(0f, exitPoint.eulerAngles.y, 0f);
        p.isInsideFactory = isEntranceToBuilding;
    }
}
