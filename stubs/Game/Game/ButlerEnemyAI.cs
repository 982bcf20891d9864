// Stand-in for the game's ButlerEnemyAI (the Butler): state 0 sweeping, 1 following a player it has seen, 2 murder
// (knife out). In state 2 its own ambience2 becomes the shared murderMusicAudio and plays; out of it the music fades
// over 2.5 s and stops. A stab swings the knife (timeSinceStabbing = 0) and hurts the player only within 3 m.
// sweepFloorTimer counts down; at zero it forgets the players it saw (ForgetSeenPlayers) and sweeps again.
// SetUpPrefab gives it ambience2, a looping music clip at volume 0.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class ButlerEnemyAI : EnemyAI
{
    public AudioSource ambience2;
    public EnemyType butlerBeesEnemyType;
    public bool isSweeping;
    public static AudioSource murderMusicAudio;
    public float sweepFloorTimer = 10f;
    public PlayerControllerB lastSeenPlayer;
    public float timeSinceStabbing = 10f;
    public int stabs;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetSweepingAnimServerRpc(bool sweeping)
    {
        isSweeping = sweeping;
        if (creatureAnimator != null) creatureAnimator.SetBool("Sweeping", sweeping);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StabPlayerServerRpc(int playerId, bool setStabbingAnimation)
    {
        timeSinceStabbing = 0f;
        stabs++;
        var p = EnemyStandIn.Player(playerId);
        if (p == null || p.isPlayerDead) return;
        Vector3 to = p.transform.position - transform.position;
        if (to.magnitude < 3f) p.DamagePlayerFromOtherClientServerRpc(25, to.normalized, -1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void ForgetSeenPlayers()
    {
        lastSeenPlayer = null;
        targetPlayer = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        ambience2 = EnemyStandIn.Speaker(EnemyStandIn.Child(this, "ambience2", Vector3.up), EnemyStandIn.Clip("murder music", 20f), true);
        ambience2.volume = 0f;
    }

    public override void Update()
    {
        base.Update();
        timeSinceStabbing += Time.deltaTime;
        sweepFloorTimer -= Time.deltaTime;
        if (sweepFloorTimer <= 0f)
        {
            sweepFloorTimer = 10f;
            ForgetSeenPlayers();
            if (currentBehaviourStateIndex == 1) SwitchToBehaviourState(0);
        }
        if (ambience2 == null) return;
        if (currentBehaviourStateIndex == 2)
        {
            if (murderMusicAudio == null || !murderMusicAudio.isPlaying) murderMusicAudio = ambience2;
            if (murderMusicAudio != ambience2) return;
            ambience2.volume = Mathf.MoveTowards(ambience2.volume, 1f, Time.deltaTime);
            if (!ambience2.isPlaying) ambience2.Play();
        }
        else if (ambience2.isPlaying)
        {
            ambience2.volume = Mathf.MoveTowards(ambience2.volume, 0f, Time.deltaTime / 2.5f);
            if (ambience2.volume <= 0f) ambience2.Stop();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        var p = EnemyStandIn.Nearest(transform.position, 10f);
        if (p != null) { lastSeenPlayer = p; sweepFloorTimer = 10f; }
        if (currentBehaviourStateIndex == 2)
        {
            if (lastSeenPlayer == null || lastSeenPlayer.isPlayerDead) { SwitchToBehaviourState(0); return; }
            EnemyStandIn.Go(this, lastSeenPlayer.transform.position);
            if (timeSinceStabbing > 1f && Vector3.Distance(lastSeenPlayer.transform.position, transform.position) < 2f)
                StabPlayerServerRpc((int)lastSeenPlayer.playerClientId, true);
            return;
        }
        int s = lastSeenPlayer != null ? 1 : 0;
        if (s != currentBehaviourStateIndex) SwitchToBehaviourState(s);
        if (s == 1) EnemyStandIn.Go(this, lastSeenPlayer.transform.position + (transform.position - lastSeenPlayer.transform.position).normalized * 3f);
        SetSweepingAnimServerRpc(s == 0);
    }
}
