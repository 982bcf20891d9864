// Stand-in for the game's SandWormAI (the Earth Leviathan): state 0 roaming underground, 1 chasing (rumbling: its
// creatureSFX plays a looping rumble clip given by SetUpPrefab). StartEmergeAnimation needs open sky outside (no
// room otherwise): inEmergingState at once, emerged 1.5 s later (players it touches then are eaten, through
// OnCollideWithPlayer), hitGroundInAnimation 2 s after that; SetInGround puts it back under. Its own AI chases the
// nearest outside player, bursts out under them and goes back under 3 s after landing.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class SandWormAI : EnemyAI
{
    public float chaseTimer;
    public bool emerged;
    public Coroutine emergingFromGroundCoroutine;
    public bool hitGroundInAnimation;
    public bool inEmergingState;
    float emergeAt;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetInGround()
    {
        emerged = inEmergingState = hitGroundInAnimation = false;
        inSpecialAnimation = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StartEmergeAnimation()
    {
        if (inEmergingState || emerged || transform.position.y < -80f) return;
        if (Physics.Raycast(transform.position + Vector3.up, Vector3.up, 30f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) return;
        inEmergingState = true;
        inSpecialAnimation = true;
        emergeAt = Time.time;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void OnCollideWithPlayer(Collider other)
    {
        if (!emerged || hitGroundInAnimation) return;
        var p = MeetsStandardPlayerCollisionConditions(other, false, true);
        if (p != null) p.KillPlayer(Vector3.up * 10f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        if (creatureSFX == null) creatureSFX = EnemyStandIn.Speaker(this, null, true);
        creatureSFX.clip = EnemyStandIn.Clip("rumble", 4f);
        creatureSFX.loop = true;
        creatureSFX.playOnAwake = false;
    }

    public override void Update()
    {
        base.Update();
        bool rumble = currentBehaviourStateIndex == 1 && !inEmergingState && !emerged;
        if (creatureSFX != null && rumble != creatureSFX.isPlaying) { if (rumble) creatureSFX.Play(); else creatureSFX.Stop(); }
        if (!inEmergingState && !emerged) return;
        float t = Time.time - emergeAt;
        if (!emerged && t >= 1.5f)
        {
            emerged = true;
            foreach (var c in Physics.OverlapSphere(transform.position, 5f, 1 << 3, QueryTriggerInteraction.Collide)) OnCollideWithPlayer(c);
        }
        if (emerged && !hitGroundInAnimation && t >= 3.5f) hitGroundInAnimation = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inEmergingState || emerged)
        {
            if (hitGroundInAnimation && Time.time - emergeAt > 6.5f) SetInGround();
            return;
        }
        var p = EnemyStandIn.Nearest(transform.position, 40f);
        if (p == null || p.transform.position.y < -80f)
        {
            targetPlayer = null;
            chaseTimer = 0f;
            if (currentBehaviourStateIndex != 0) SwitchToBehaviourState(0);
            return;
        }
        targetPlayer = p;
        if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
        chaseTimer += 0.2f;
        EnemyStandIn.Go(this, p.transform.position);
        if (chaseTimer > 3f && Vector3.Distance(p.transform.position, transform.position) < 6f) { chaseTimer = 0f; StartEmergeAnimation(); }
    }
}
