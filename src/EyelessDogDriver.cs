/*
 * Drives the dog. Harmony prefixes skip its noise and howl reactions while it is driven, skip its
 * collide handler, and refuse state changes asked through the server RPC, except a lunge with a
 * player within TouchRange. The secondary key sets a chase flag that every Tick enforces by
 * raising suspicion and holding state 2. The primary key starts a lunge through the game's
 * EnterLunge. Tick also caps lunge length, rewrites inLunge and lungeCooldown each pass outside a
 * lunge, and resends the current state to every game after a refused change. States read here: 0
 * roam, 1 suspicious, 2 chase, 3 lunge.
 */
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded;

/// <summary>
/// The Eyeless Dog. While driven, its own hearing and other games' state changes are held off,
/// and the owner's keys lunge, howl and chase, or calm it down.
/// </summary>
internal sealed class EyelessDogDriver : Driver
{
    private const string PartName = "EyelessDogDriver";
    private const int Enraged = 11;
    private const float TouchRange = 8f;
    private float nextLunge;
    /// <summary>
    /// Time the current lunge was first seen; -1 when not lunging or when eating.
    /// </summary>
    private float lungeSince = -1f;
    private bool chase;
    /// <summary>
    /// True only for a lunge started by PrimaryDown; Lunging, Dash and the longer cap depend on it.
    /// </summary>
    private bool ownLunge;

    /// <summary>True while standing still over a kill.</summary>
    private bool killing;

    internal override System.Type Target { get { return typeof(MouthDogAI); } }
    internal override float Walk { get { return 3.5f; } }
    internal override float Run { get { return 6f; } }
    internal override float Radius { get { return 0.7f; } }
    internal override float Height { get { return 1.4f; } }
    internal override float CamHeight { get { return 2.2f; } }
    internal override float CamDistance { get { return 5.5f; } }

    internal override void Patch()
    {
        SkipWhileDriven(typeof(MouthDogAI), "DetectNoise");
        SkipWhileDriven(typeof(MouthDogAI), "ReactToOtherDogHowl");
        Hooks.Patch(Part, typeof(MouthDogAI), "OnCollideWithPlayer", new System.Type[] { typeof(UnityEngine.Collider) },
            Hooks.Method(typeof(EyelessDogDriver), "NotOwnBody"));
        Hooks.Patch(Part, typeof(EnemyAI), "SwitchToBehaviourServerRpc", new System.Type[] { typeof(int) },
            Hooks.Method(typeof(EyelessDogDriver), "HostDecides"));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool NotOwnBody(MouthDogAI __instance, UnityEngine.Collider __0)
    {
        if (!Possession.Driving(__instance)) { return true; }
        // a landing on the host's own player body
        if (!saidBody && __0 != null && Game.Local != null && __0.gameObject == Game.Local.gameObject)
        {
            saidBody = true; Check.Ok(PartName, "touched the host's own body and left it alone");
        }
        // Every collision is skipped while driven; only a touch on the host's own body is logged,
        // and only once.
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool HostDecides(EnemyAI __instance, int __0)
    {
        if (!(__instance is MouthDogAI) || __0 == __instance.currentBehaviourStateIndex || !Possession.Driving(__instance)) { return true; }
        // A request for the lunge state still goes through when some player is within 8 units.
        if (__0 == 3 && Driver.NearestPlayer(__instance.transform.position, TouchRange) != null) { return true; }
        // Tick sends the dog's current state to every game four seconds later, bringing the asking
        // game back in step.
        resendAt = Time.time + 4f;
        if (!saidRefused) { saidRefused = true; Check.Ok(PartName, "kept its state when another player's game asked to change it"); }
        return false;
    }

    internal override float Speed(EnemyAI e, bool sprint)
    {
        switch (e.currentBehaviourStateIndex)
        {
            // State 1 is slower than roaming; state 2 is the fastest.
            case 1: return sprint ? 7f : 4.5f;
            case 2: return sprint ? 16f : 12f;
            default: return sprint ? Run : Walk;
        }
    }

    private bool Lunging(EnemyAI e) { return ownLunge && e.currentBehaviourStateIndex == 3; }

    internal override bool CanMove(EnemyAI e)
    {
        return !((MouthDogAI)e).inKillAnimation && base.CanMove(e);
    }

    /// <summary>
    /// No turning during the driver's own lunge; Dash keeps it moving forward at the agent's speed.
    /// </summary>
    internal override bool CanTurn(EnemyAI e) { return !Lunging(e) && CanMove(e); }

    internal override bool Dash(EnemyAI e, out Vector3 dir, out float speed)
    {
        dir = e.transform.forward;
        speed = e.agent != null ? e.agent.speed : 0f;
        return Lunging(e) && !((MouthDogAI)e).inKillAnimation;
    }

    internal override string PrimaryLabel(EnemyAI e)
    {
        return e.currentBehaviourStateIndex == 2 && !((MouthDogAI)e).inKillAnimation ? "Lunge" : null;
    }

    internal override string SecondaryLabel(EnemyAI e)
    {
        if (e.currentBehaviourStateIndex == 3 || ((MouthDogAI)e).inKillAnimation) { return null; }
        return chase ? "Calm down" : "Howl and chase";
    }

    internal override string Status(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        if (d.inKillAnimation) { return "Eating"; }
        switch (e.currentBehaviourStateIndex)
        {
            case 1: return "Suspicious";
            case 2: return d.hasEnteredChaseModeFully ? "Chasing" : "Howling";
            case 3: return "Lunging";
            default: return "Roaming";
        }
    }

    internal override void OnTake(EnemyAI e)
    {
        base.OnTake(e);
        MouthDogAI d = (MouthDogAI)e;
        // Chase is kept if it was taken while chasing or lunging.
        chase = e.currentBehaviourStateIndex >= 2;
        killing = d.inKillAnimation;
        ownLunge = false;
        lungeSince = -1f;
        resendAt = -1f;
        // Outside a lunge, the same values Tick writes on each pass; OnGiveBack later sets them to
        // false and 0.25.
        if (e.currentBehaviourStateIndex != 3)
        {
            d.inLunge = true;
            d.lungeCooldown = 1f;
        }
    }

    internal override void PrimaryDown(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        // A lunge only starts from chase, not while eating or stunned.
        if (e.currentBehaviourStateIndex != 2 || d.inKillAnimation || e.stunNormalizedTimer > 0f) { return; }
        // nextLunge spaces lunges 1.5 s apart.
        if (!Driver.Ready(ref nextLunge, 1.5f)) { return; }
        d.inLunge = true;
        d.EnterLunge();
        ownLunge = true;
        lungeSince = Time.time;
        Check.Ok(PartName, "lunged on the player's key");
    }

    internal override void SecondaryDown(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        if (e.currentBehaviourStateIndex == 3 || d.inKillAnimation) { return; }
        if (chase)
        {
            Calm(d);
        }
        else
        {
            chase = true;
            d.suspicionLevel = Enraged;
            if (e.currentBehaviourStateIndex != 2) { e.SwitchToBehaviourState(2); }
        }
    }

    private void Calm(MouthDogAI d)
    {
        chase = false;
        // Suspicion drops to 2 with a 2 s AI timer, and only chase state 2 steps down to 1.
        d.suspicionLevel = 2;
        d.AITimer = 2f;
        if (d.currentBehaviourStateIndex == 2) { d.SwitchToBehaviourState(1); }
    }

    internal override void Tick(EnemyAI e, bool moving, bool sprinting)
    {
        MouthDogAI d = (MouthDogAI)e;
        // While eating, nothing else runs; lungeSince is cleared so a later lunge is timed afresh.
        if (d.inKillAnimation)
        {
            if (!killing) { Check.Ok(PartName, "stood still for a kill"); }
            killing = true;
            lungeSince = -1f;
            return;
        }
        int s = e.currentBehaviourStateIndex;
        if (killing)
        {
            killing = false;
            // A lunge still set after a kill is ended, and the state is read again after the RPC.
            if (s == 3)
            {
                d.EndLungeServerRpc();
                s = e.currentBehaviourStateIndex;
            }
        }
        if (s == 3)
        {
            if (lungeSince < 0f) { lungeSince = Time.time; }
            // An own lunge started at t=10 is ended after 12.5; any other lunge after half a
            // second.
            float cap = ownLunge ? 2.5f : 0.5f;
            if (Time.time - lungeSince <= cap) { return; }
            d.EndLungeServerRpc();
            // The clock restarts, so if the state stays 3 another end is tried one cap later.
            lungeSince = Time.time;
            s = e.currentBehaviourStateIndex;
            if (s == 3) { return; }
        }
        lungeSince = -1f;
        ownLunge = false;
        d.inLunge = true;
        d.lungeCooldown = 1f;
        if (chase)
        {
            d.suspicionLevel = Enraged;
            if (s != 2) { e.SwitchToBehaviourState(2); }
        }
        else if (s == 2)
        {
            Calm(d);
        }
        // Resends the state that was kept when another game's change was refused.
        if (resendAt >= 0f && Time.time >= resendAt)
        {
            resendAt = -1f;
            e.SwitchToBehaviourClientRpc(e.currentBehaviourStateIndex);
        }
    }

    internal override void OnGiveBack(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        // A dog that is eating is handed back as it is.
        if (d.inKillAnimation) { return; }
        if (e.currentBehaviourStateIndex == 3) { d.EndLungeServerRpc(); }
        d.inLunge = false;
        d.lungeCooldown = 0.25f;
    }

    internal override bool ReadyToRemove(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        // Removal waits while it eats or carries a body.
        bool busy = d.inKillAnimation || d.carryingBody != null;
        if (busy) { return false; }
        return true;
    }

    internal override void BeforeRemove(EnemyAI e)
    {
        MouthDogAI d = (MouthDogAI)e;
        if (d.inKillAnimation || d.carryingBody != null) { d.StopKillAnimationServerRpc(); }
    }

    /// <summary>
    /// Static because the Harmony prefixes are static; all dogs share one resend time.
    /// </summary>
    private static float resendAt = -1f;
    /// <summary>
    /// Each is logged only once per run.
    /// </summary>
    private static bool saidBody, saidRefused;
}
