/*
 * Drives the burrowing animal. The primary key toggles a rumble that holds the game's chase state.
 * The secondary key starts the game's own emerge, refused near the ship or where the emerge does
 * not begin. While the animal is out, Tick waits for it to land or for a timeout, sets the static
 * rest latch, and sends it back under once its landing animation has played through or a fixed
 * wait ends. A Harmony prefix on StartEmergeAnimation reads the same latch, so the game's own
 * emerge is also held off for that animal until the rest is over. Failures show as status text for
 * three seconds.
 */
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded;

/// <summary>
/// The Earth Leviathan. It burrows, rumbles and bursts out through the game's own emerge, then is
/// sent back underground once it has landed and its animation is over.
/// </summary>
internal sealed class EarthLeviathanDriver : Driver
{
    /// <summary>
    /// Seconds after landing: it never goes under before MinTail, and always goes by MaxTail even
    /// if the animation was not read as over.
    /// </summary>
    private const float MinTail = 2f;
    private const float MaxTail = 4f;
    /// <summary>
    /// Seconds from landing before the same animal may burst out again.
    /// </summary>
    private const float RestTime = 12.5f;
    // How long a burst out may go on without the hit-the-ground animation event before this reads the animal as landed anyway.
    private const float LandTimeout = 15f;

    /// <summary>
    /// Shown by Status in place of everything else until failUntil passes.
    /// </summary>
    private string lastFail;
    private float failUntil;
    private bool rumbling;
    private bool saidRumble;
    /// <summary>
    /// Layer-0 state hash caught while bursting but not yet out; PlayedThrough needs it non-zero
    /// and different from the current state.
    /// </summary>
    private int burstState;

    /// <summary>
    /// outAt is when the animal was first seen out, hitAt when it landed; -1 means not yet.
    /// </summary>
    private float outAt = -1f;
    private float hitAt = -1f;

    /// <summary>One animal at a time. The static latch on it is shared.</summary>
    private static SandWormAI resting;
    /// <summary>
    /// Landing at t=100 gives 112.5; until then Rest is positive and both emerge paths are blocked.
    /// </summary>
    private static float restUntil;

    internal override System.Type Target { get { return typeof(SandWormAI); } }
    internal override float Walk { get { return 5f; } }
    internal override float Run { get { return 9f; } }
    internal override float Radius { get { return 1.5f; } }
    internal override float Height { get { return 3f; } }
    internal override float CamHeight { get { return 6f; } }
    internal override float CamDistance { get { return 14f; } }
    internal override bool CanJump { get { return false; } }

    internal override void Patch()
    {
        // Rested is a Harmony prefix; a false result skips the game's emerge.
        Hooks.Patch(Part, typeof(SandWormAI), "StartEmergeAnimation", System.Type.EmptyTypes,
            Hooks.Method(typeof(EarthLeviathanDriver), "Rested"));

        Hooks.Patch(Part, typeof(EnemyAI), "PlayerIsTargetable",
            new System.Type[] { typeof(PlayerControllerB), typeof(bool), typeof(bool), typeof(bool) },
            Hooks.Method(typeof(EarthLeviathanDriver), "TargetNotAsked"));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool Rested(SandWormAI __instance)
    {
        // Any other animal passes, and so does the latched one once the time reaches restUntil; at
        // t=110 with a latch of 112.5 the emerge is skipped.
        return __instance != resting || Time.time >= restUntil;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TargetNotAsked(EnemyAI __instance, ref bool __result)
    {
        // Only a driven SandWormAI gets a forced true, with the original check skipped, so every
        // player counts as targetable whatever the flags.
        if (!(__instance is SandWormAI) || !Possession.Driving(__instance)) { return true; }
        __result = true;
        return false;
    }

    /// <summary>
    /// Covers both the emerge in progress and having come out; steering and the burst key are off
    /// for either.
    /// </summary>
    private static bool Out(SandWormAI w) { return w.inEmergingState || w.emerged; }

    /// <summary>
    /// Zero for any animal but the latched one; negative once its rest has run out.
    /// </summary>
    private static float Rest(SandWormAI w) { return w == resting ? restUntil - Time.time : 0f; }

    internal override bool CanMove(EnemyAI e) { return !Out((SandWormAI)e) && base.CanMove(e); }

    internal override string PrimaryLabel(EnemyAI e) { return rumbling ? "Stop rumbling" : "Rumble"; }

    internal override void PrimaryDown(EnemyAI e)
    {
        rumbling = !rumbling;
    }

    internal override string SecondaryLabel(EnemyAI e)
    {
        return CanMove(e) && Rest((SandWormAI)e) <= 0f ? "Burst out" : null;
    }

    internal override string Status(EnemyAI e)
    {
        if (Time.time < failUntil) { return lastFail; }
        SandWormAI w = (SandWormAI)e;
        if (w.emerged) { return "Out"; }
        if (w.inEmergingState) { return "Bursting out"; }
        float rest = Rest(w);
        if (rest > 0f) { return "Burst out in " + Mathf.CeilToInt(rest) + " s"; }
        return rumbling ? "Rumbling" : "Underground";
    }

    internal override void OnTake(EnemyAI e)
    {
        base.OnTake(e);
        // Taken while already in chase state 1, it keeps rumbling, so Tick does not calm it on the
        // first pass.
        rumbling = e.currentBehaviourStateIndex == 1;
        outAt = hitAt = -1f;
        failUntil = 0f;
    }

    internal override void OnGiveBack(EnemyAI e)
    {
        rumbling = false;
        // An animal that is out is left to land; otherwise its target is cleared and it drops to
        // state 0.
        if (!Out((SandWormAI)e)) { Calm((SandWormAI)e); }
    }

    internal override void SecondaryDown(EnemyAI e)
    {
        SandWormAI w = (SandWormAI)e;
        if (!CanMove(e) || Rest(w) > 0f) { return; }
        // Without ship bounds the point is at infinity, so the distance check always passes.
        Vector3 ship = StartOfRound.Instance.shipInnerRoomBounds != null
            ? StartOfRound.Instance.shipInnerRoomBounds.ClosestPoint(e.transform.position)
            : Vector3.positiveInfinity;
        if (Vector3.Distance(ship, e.transform.position) < 9f) { Fail("Too close to the ship"); return; }
        w.StartEmergeAnimation();
        // The game's emerge can decline; still not emerging after the call is read as no room.
        if (!w.inEmergingState) { Fail("No room here"); return; }
        Chase(w);
        Check.Ok(Part, "burst out (the game's own emerge)");
    }

    private void Fail(string why)
    {
        lastFail = why;
        failUntil = Time.time + 3f;
    }

    internal override void Tick(EnemyAI e, bool moving, bool sprinting)
    {
        SandWormAI w = (SandWormAI)e;
        bool isOut = Out(w);
        // Outside rumble or emerge, any state but 0 is pulled back to it on every pass.
        if (rumbling || isOut) { Chase(w); }
        else if (e.currentBehaviourStateIndex != 0) { Calm(w); }
        if (rumbling && !isOut && !saidRumble && e.creatureSFX != null && e.creatureSFX.isPlaying)
        {
            saidRumble = true;
            Check.Ok(Part, "rumbling: the chase state holds and its sound plays");
        }
        // Once underground, outAt is cleared so the next emerge starts its own landing timer.
        if (!isOut) { outAt = -1f; return; }
        if (outAt < 0f) { outAt = Time.time; hitAt = -1f; burstState = 0; }

        if (hitAt < 0f)
        {
            // Caught once, before emerged, while the animator is readable.
            if (burstState == 0 && !w.emerged) { burstState = StateOf(w.creatureAnimator); }
            bool timedOut = Time.time - outAt > LandTimeout;
            // With outAt = 50 it waits for the landing event until 65; after that, being emerged
            // is enough.
            if (!w.emerged || (!w.hitGroundInAnimation && !timedOut)) { return; }
            hitAt = Time.time;
            // The latch counts from landing and replaces whatever animal held it before.
            resting = w;
            restUntil = hitAt + RestTime;
            if (timedOut) { Check.Info(Part, "no landing " + LandTimeout + " s after bursting out (the animation event didn't come): taken as landed"); }
        }
        float since = Time.time - hitAt;
        // With hitAt = 100 it stays out until 102, goes between 102 and 104 only if PlayedThrough,
        // and goes at 104 regardless.
        if (since < MinTail) { return; }
        bool over = PlayedThrough(w.creatureAnimator);
        if (!over && since < MaxTail) { return; }
        GoUnder(w);
        if (!rumbling) { Calm(w); }
        Check.Info(Part, "back underground " + since.ToString("0.0") + " s after landing (" + (over ? "its animation was over" : "fixed wait") + ")");
    }

    private static void GoUnder(SandWormAI w)
    {
        // The emerge coroutine is stopped first so it cannot run on after SetInGround.
        if (w.emergingFromGroundCoroutine != null) { w.StopCoroutine(w.emergingFromGroundCoroutine); }
        w.emergingFromGroundCoroutine = null;
        w.SetInGround();
    }

    private static int StateOf(Animator a)
    {
        // Zero when the animator is missing, disabled, without layers or mid-transition; callers
        // treat 0 as unreadable.
        return a != null && a.isActiveAndEnabled && a.layerCount > 0 && !a.IsInTransition(0) ? a.GetCurrentAnimatorStateInfo(0).fullPathHash : 0;
    }

    private bool PlayedThrough(Animator a)
    {
        int state = StateOf(a);
        // Over once the state has moved off the captured one and run a full length (normalizedTime
        // 1); with no captured state it is never over and MaxTail decides.
        return burstState != 0 && state != 0 && state != burstState && a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
    }

    internal override bool ReadyToRemove(EnemyAI e)
    {
        SandWormAI w = (SandWormAI)e;
        // Removal waits while the animal is out until it has landed.
        return !Out(w) || (w.emerged && w.hitGroundInAnimation);
    }

    private static void Chase(SandWormAI w)
    {
        // Nearest player at any range, else the local player; the target can still stay null.
        if (w.targetPlayer == null) { w.targetPlayer = Driver.NearestPlayer(w.transform.position, float.MaxValue) ?? Game.Local; }
        w.chaseTimer = 0f;
        // The switch to chase is made only when there is a target.
        if (w.currentBehaviourStateIndex != 1 && w.targetPlayer != null) { w.SwitchToBehaviourState(1); }
    }

    private static void Calm(SandWormAI w)
    {
        w.targetPlayer = null;
        if (w.currentBehaviourStateIndex != 0) { w.SwitchToBehaviourState(0); }
    }
}
