// Stand-in for the game's CaveDwellerPhysicsProp: the Maneater baby as an item a player can carry (on the
// same object as its CaveDwellerAI). PickUp is the game's grab of the baby by a player (the host's tests use
// it to make another player hold it): the holder owns the enemy while holding it. Drop lets it go at the
// holder's feet. Neither works once the baby has grown up.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class CaveDwellerPhysicsProp : GrabbableObject
{
    public CaveDwellerAI caveDwellerScript;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PickUp(PlayerControllerB player)
    {
        CaveDwellerAI ai = caveDwellerScript;
        if (player == null || player.isPlayerDead || isHeld || ai == null || ai.isEnemyDead || ai.currentBehaviourStateIndex != 0)
            return false;
        playerHeldBy = player;
        isHeld = true;
        heldByPlayerOnServer = true;
        player.currentlyHeldObjectServer = this;
        ai.holdingBaby = true;
        ai.SetBabySittingServerRpc(false);
        ai.ChangeOwnershipOfEnemy(player.playerClientId);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Drop()
    {
        if (!isHeld) return;
        PlayerControllerB by = playerHeldBy;
        isHeld = false;
        heldByPlayerOnServer = false;
        playerHeldBy = null;
        if (by != null && by.currentlyHeldObjectServer == this) by.currentlyHeldObjectServer = null;
        if (caveDwellerScript == null) return;
        caveDwellerScript.holdingBaby = false;
        if (by != null) caveDwellerScript.transform.position = by.transform.position + EnemyStandIn.Flat(by.transform.forward) * 0.6f;
    }
}
