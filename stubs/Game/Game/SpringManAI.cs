// Stand-in for the game's SpringManAI (the Coil-Head): state 0 roaming, 1 chasing. stoppingMovement is true in
// every frame that a living player has it in sight (PlayerControllerB.HasLineOfSightToPosition). A power-down sets
// setOnCooldown with onCooldownPhase = 10 s, counted down by its own AI (or by the driver while driven).
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class SpringManAI : EnemyAI
{
    public Coroutine offMeshLinkCoroutine;
    public float onCooldownPhase;
    public bool setOnCooldown;
    public bool stoppingMovement;
    float aiAt = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetCoilheadOnCooldownClientRpc(bool setTrue)
    {
        setOnCooldown = setTrue;
        onCooldownPhase = setTrue ? 10f : 0f;
        if (setTrue && creatureSFX != null) creatureSFX.Play();
    }

    /// <summary>
    /// Without Netcode's ServerRpc attribute this stub method just calls the ClientRpc on this
    /// instance, with no network message, unlike the game's Netcode RPC.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetCoilheadOnCooldownServerRpc(bool setTrue) { SetCoilheadOnCooldownClientRpc(setTrue); }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopOffMeshLinkMovement()
    {
        if (offMeshLinkCoroutine != null) StopCoroutine(offMeshLinkCoroutine);
        offMeshLinkCoroutine = null;
    }

    public override void Update()
    {
        base.Update();
        stoppingMovement = false;
        Vector3 head = transform.position + Vector3.up * 1.6f;
        foreach (var p in StartOfRound.Instance.allPlayerScripts)
            if (p != null && p.isPlayerControlled && !p.isPlayerDead && p.HasLineOfSightToPosition(head, 68f, 60, -1f, -1))
                stoppingMovement = true;
        if (agent != null) agent.speed = stoppingMovement || setOnCooldown ? 0f : 6f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        float step = aiAt < 0f ? 0f : Time.time - aiAt;
        aiAt = Time.time;
        if (setOnCooldown)
        {
            onCooldownPhase -= step;
            if (onCooldownPhase <= 0f) SetCoilheadOnCooldownClientRpc(false);
            return;
        }
        var t = EnemyStandIn.Nearest(transform.position, 30f);
        if (t == null) { if (currentBehaviourStateIndex != 0) SwitchToBehaviourState(0); return; }
        if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
        targetPlayer = t;
        if (!stoppingMovement) EnemyStandIn.Go(this, t.transform.position);
    }
}
