/*
 * Drives the giant. A prefix skips its LookForPlayers while it is driven. OnTake stops its roam
 * and player searches and drops it from state 1 to 0, and Tick keeps it out of state 1 and zeroes
 * stopAndLookTimer on every pass. The grab key takes the player Victim finds: the one
 * Driver.InFront reports within 6 units and 70, not already in an animation, with a clear line
 * from the giant's eye. Steering and removal both wait for any eating or special animation to end.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded;

/// <summary>
/// The Forest Keeper. Its own player search is held off while driven; the grab key takes the
/// player in front of it.
/// </summary>
internal sealed class ForestKeeperDriver : Driver
{
    internal override System.Type Target { get { return typeof(ForestGiantAI); } }

    internal override float Walk { get { return 5f; } }
    internal override float Run { get { return 7f; } }
    internal override float Radius { get { return 1.2f; } }
    internal override float Height { get { return 6f; } }
    internal override float CamHeight { get { return 8f; } }
    internal override float CamDistance { get { return 11f; } }

    internal override void Patch()
    {
        SkipWhileDriven(typeof(ForestGiantAI), "LookForPlayers", System.Type.EmptyTypes);
    }

    internal override bool CanMove(EnemyAI e)
    {
        ForestGiantAI g = (ForestGiantAI)e;
        return !g.inEatingPlayerAnimation && e.inSpecialAnimationWithPlayer == null && base.CanMove(e);
    }

    internal override string PrimaryLabel(EnemyAI e)
    {
        PlayerControllerB v = Victim((ForestGiantAI)e);
        return v != null ? "Grab " + v.playerUsername : "Grab";
    }

    internal override string Status(EnemyAI e)
    {
        ForestGiantAI g = (ForestGiantAI)e;
        // State 2 reads as burning and also blocks grabbing.
        if (e.currentBehaviourStateIndex == 2) { return "Burning"; }
        return g.inEatingPlayerAnimation ? "Eating" : null;
    }

    internal override void OnTake(EnemyAI e)
    {
        base.OnTake(e);
        ForestGiantAI g = (ForestGiantAI)e;
        // Searches still in progress are stopped so they do not steer it.
        if (g.roamPlanet != null && g.roamPlanet.inProgress) { e.StopSearch(g.roamPlanet, true); }
        if (g.searchForPlayers != null && g.searchForPlayers.inProgress) { e.StopSearch(g.searchForPlayers, true); }
        if (e.currentBehaviourStateIndex == 1) { e.SwitchToBehaviourState(0); }
    }

    internal override void PrimaryDown(EnemyAI e)
    {
        ForestGiantAI g = (ForestGiantAI)e;
        PlayerControllerB v = Victim(g);
        if (v != null) { g.GrabPlayerServerRpc((int)v.playerClientId); }
    }

    private static PlayerControllerB Victim(ForestGiantAI g)
    {
        // No victim while eating, in an animation with a player, stunned or burning.
        if (g.inEatingPlayerAnimation || g.inSpecialAnimationWithPlayer != null || g.stunNormalizedTimer > 0f || g.currentBehaviourStateIndex == 2) { return null; }
        PlayerControllerB p = Driver.InFront(g, 6f, 70f);
        if (p == null || p.inAnimationWithEnemy != null || p.inSpecialInteractAnimation) { return null; }
        // Without centerPosition, the eye is taken 4 units above the root.
        Vector3 eye = g.centerPosition != null ? g.centerPosition.position : g.transform.position + Vector3.up * 4f;
        // Aims 1.5 units above the player's feet and ignores triggers; any collider in between
        // cancels the grab.
        if (Physics.Linecast(eye, p.transform.position + Vector3.up * 1.5f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) { return null; }
        return p;
    }

    internal override void Tick(EnemyAI e, bool moving, bool sprinting)
    {
        ForestGiantAI g = (ForestGiantAI)e;
        g.stopAndLookTimer = 0f;
        if (e.currentBehaviourStateIndex == 1) { e.SwitchToBehaviourState(0); }
    }

    internal override bool ReadyToRemove(EnemyAI e)
    {
        ForestGiantAI g = (ForestGiantAI)e;
        return !g.inEatingPlayerAnimation && e.inSpecialAnimationWithPlayer == null;
    }
}
