/*
 * Drives the girl. OnTake ends any stare during a haunt and any chase, then marks a silence as
 * pending. The first Tick on which this game owns her sends state 0 to every game and asks for a
 * new haunting player, and after that her timer is held at zero whenever she is idle and not
 * staring. The primary key flickers the lights locally and through her server RPC at most every 3
 * s. The breaker key works at most every 5 s, and only if a breaker box was found at take time.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded;

/// <summary>
/// The Ghost Girl. Taking her over ends her haunt and chase and silences her on every game;
/// her keys flicker the lights and flip the breaker.
/// </summary>
internal sealed class GhostGirlDriver : Driver
{
    private float nextFlicker;
    private float nextBreaker;
    private bool hasBreaker;
    private bool silencePending;

    internal override System.Type Target { get { return typeof(DressGirlAI); } }
    internal override float Walk { get { return 4f; } }
    internal override float Run { get { return 7f; } }
    internal override float CamHeight { get { return 1.8f; } }
    internal override float CamDistance { get { return 3f; } }

    internal override string PrimaryLabel(EnemyAI e) { return "Flicker lights"; }

    internal override string SecondaryLabel(EnemyAI e) { return hasBreaker ? "Breaker off" : null; }

    internal override void OnTake(EnemyAI e)
    {
        base.OnTake(e);
        // Looked up once when she is taken; the breaker label and key depend on it.
        hasBreaker = UnityEngine.Object.FindObjectOfType<BreakerBox>() != null;
        DressGirlAI d = (DressGirlAI)e;
        if (d.staringInHaunt) { d.DisappearDuringHaunt(); }
        if (e.currentBehaviourStateIndex == 1) { d.StopChasing(); }
        silencePending = true;
    }

    internal override void Tick(EnemyAI e, bool moving, bool sprinting)
    {
        DressGirlAI d = (DressGirlAI)e;
        // Stays pending across passes until this game owns her, then runs once.
        if (silencePending && e.IsOwner)
        {
            // once, on the next pass where this game owns her
            silencePending = false;
            e.SwitchToBehaviourClientRpc(0);
            d.couldNotStareLastAttempt = false;
            d.ChooseNewHauntingPlayerClientRpc();
            Check.Ok(Part, "told every game to end what she was doing and silence her");
        }
        // Held at zero while she is idle and not staring.
        if (e.currentBehaviourStateIndex == 0 && !d.staringInHaunt) { d.timer = 0f; }
    }

    internal override string Status(EnemyAI e)
    {
        return "Invisible";
    }

    internal override void PrimaryDown(EnemyAI e)
    {
        if (!Driver.Ready(ref nextFlicker, 3f)) { return; }
        if (RoundManager.Instance == null) { return; }
        // Flickers here and also sends her own light RPC.
        RoundManager.Instance.FlickerLights(true, true);
        ((DressGirlAI)e).MessWithLightsServerRpc();
    }

    internal override void SecondaryDown(EnemyAI e)
    {
        if (!hasBreaker || !Driver.Ready(ref nextBreaker, 5f)) { return; }
        ((DressGirlAI)e).FlipLightsBreakerClientRpc();
    }

    internal override bool ReadyToRemove(EnemyAI e)
    {
        // Removal never waits for her.
        return true;
    }
}
