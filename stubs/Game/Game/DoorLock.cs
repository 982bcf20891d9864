// Stand-in for the game's DoorLock, a facility door: shut doors block with their collider, locked ones
// don't open until unlocked. Players open and shut it (OpenOrCloseDoor, through its AnimatedObjectTrigger),
// enemies only open it (OpenDoorAsEnemyServerRpc).
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class DoorLock : Unity.Netcode.NetworkBehaviour
{
    public bool isDoorOpened;
    public bool isLocked;

    public void OpenOrCloseDoor(PlayerControllerB playerWhoTriggered)
    {
        if (isLocked) return;
        AnimatedObjectTrigger t = GetComponent<AnimatedObjectTrigger>();
        if (t != null) t.TriggerAnimation(playerWhoTriggered);
        else SetOpen(!isDoorOpened);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenDoorAsEnemyServerRpc()
    {
        if (!isLocked) SetOpen(true);
    }

    public void SetOpen(bool open)
    {
        isDoorOpened = open;
        foreach (BoxCollider c in GetComponents<BoxCollider>()) if (!c.isTrigger) c.enabled = !open;
    }
}
