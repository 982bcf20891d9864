// Stand-in for the game's BaboonBirdAI (the Baboon Hawk): state 0 scouting, 1 sitting at camp, 2 focusing on a
// threat. aggressiveMode 0 calm, 1 ready, 2 fighting. StartMiscAnimation plays a caw that holds it still for 1.2 s
// (miscAnimationTimer); StabPlayerDeathAnimServerRpc plays its strike for 1 s (doingKillAnimation). It picks up scrap
// (parented to it, isHeldByEnemy) and drops it at its feet. Its own AI scouts, pings the hawks near it about a
// player it sees within 12 m (PingBaboonInterest: they focus on it) and gets into a fight stance within 5 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class BaboonBirdAI : EnemyAI
{
    public int aggressiveMode;
    public bool doingKillAnimation;
    public GrabbableObject heldScrap;
    public bool inScoutingGroup = true;
    public float miscAnimationTimer;
    public AISearchRoutine scoutingSearchRoutine;
    public Vector3 focusedPosition;
    float killEnds;

    [MethodImpl(MethodImplOptions.NoInlining)] public void DropHeldItemAndSync(bool dropOnGround)
    {
        if (heldScrap == null) return;
        heldScrap.transform.SetParent(null, true);
        if (dropOnGround) heldScrap.transform.position = transform.position + transform.forward * 0.5f;
        heldScrap.isHeldByEnemy = false;
        heldScrap = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void EnemyGetUpServerRpc()
    {
        if (creatureAnimator != null) creatureAnimator.SetBool("sit", false);
        if (currentBehaviourStateIndex == 1) SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void GrabItemAndSync(NetworkObject item)
    {
        var g = item != null ? item.GetComponent<GrabbableObject>() : null;
        if (g == null || heldScrap != null || g.isHeld || g.isHeldByEnemy) return;
        heldScrap = g;
        g.isHeldByEnemy = true;
        g.transform.SetParent(transform, true);
        g.transform.localPosition = Vector3.up * 1f + Vector3.forward * 0.4f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void LeaveScoutingGroupServerRpc()
    {
        inScoutingGroup = false;
        if (scoutingSearchRoutine != null && scoutingSearchRoutine.inProgress) StopSearch(scoutingSearchRoutine, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void PingBaboonInterest(Vector3 interestPosition, int importance)
    {
        focusedPosition = interestPosition;
        if (importance > 0 && currentBehaviourStateIndex != 2) SwitchToBehaviourState(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetAggressiveMode(int mode)
    {
        aggressiveMode = mode;
        if (creatureAnimator != null) creatureAnimator.SetBool("aggressive", mode > 0);
    }

    /// <summary>
    /// The playerObject argument is ignored here, so no player is picked out or killed and the
    /// strike simply ends after 1 s; in the game this method kills the player with that index, and
    /// as a Netcode ServerRpc it is carried out on the server, not directly in the caller's game.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void StabPlayerDeathAnimServerRpc(int playerObject)
    {
        doingKillAnimation = true;
        killEnds = Time.time + 1f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StartMiscAnimation(int anim)
    {
        miscAnimationTimer = 1.2f;
        if (creatureSFX != null) creatureSFX.Play();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopFocusingThreat()
    {
        focusedPosition = Vector3.zero;
        if (currentBehaviourStateIndex == 2) SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopKillAnimation()
    {
        doingKillAnimation = false;
    }

    public override void Update()
    {
        base.Update();
        if (miscAnimationTimer > 0f) miscAnimationTimer -= Time.deltaTime;
        if (doingKillAnimation && Time.time >= killEnds) StopKillAnimation();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (doingKillAnimation) return;
        var p = EnemyStandIn.Nearest(transform.position, 12f);
        if (p == null)
        {
            if (currentBehaviourStateIndex == 2) StopFocusingThreat();
            if (aggressiveMode != 0) SetAggressiveMode(0);
            if (scoutingSearchRoutine == null) scoutingSearchRoutine = new AISearchRoutine();
            scoutingSearchRoutine.inProgress = inScoutingGroup;
            EnemyStandIn.Go(this, transform.position + transform.forward * 8f);
            return;
        }
        foreach (var e in RoundManager.Instance.SpawnedEnemies)
            if (e is BaboonBirdAI b && b != this && Vector3.Distance(b.transform.position, transform.position) < 20f)
                b.PingBaboonInterest(p.transform.position, 1);
        PingBaboonInterest(p.transform.position, 1);
        int mode = Vector3.Distance(p.transform.position, transform.position) < 5f ? 2 : 1;
        if (mode != aggressiveMode) SetAggressiveMode(mode);
    }
}
