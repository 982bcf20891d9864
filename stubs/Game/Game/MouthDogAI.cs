// Stand-in for the game's MouthDogAI (the Eyeless Dog): state 0 roaming, 1 suspicious, 2 chasing, 3 lunging.
// Noises raise suspicionLevel (1 suspicious, 9 and up chase); entering a chase it howls for 1 s (other dogs within
// 40 m join through ReactToOtherDogHowl) before hasEnteredChaseModeFully. EnterLunge switches to 3 at lunge speed,
// EndLungeServerRpc back to chase. A touch while chasing or lunging kills the player in a 2 s kill animation and it
// then carries the body for 3 s. Its own AI calms down as AITimer runs out and lunges at players within 6 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class MouthDogAI : EnemyAI
{
    public float AITimer;
    public DeadBodyInfo carryingBody;
    public bool hasEnteredChaseModeFully;
    public bool inKillAnimation;
    public bool inLunge;
    public float lungeCooldown;
    public int suspicionLevel;
    int lastState;
    float howlEnds, killEnds, carryEnds, lungeStarted;

    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterLunge()
    {
        inLunge = true;
        lungeStarted = Time.time;
        if (agent != null) agent.speed = 13f;
        SwitchToBehaviourState(3);
    }

    /// <summary>
    /// This has no ServerRpc attribute, so it runs at once on whichever side calls it; in Netcode a
    /// client's call would instead be sent to the server and run there.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void EndLungeServerRpc()
    {
        inLunge = false;
        lungeCooldown = 0.5f;
        if (agent != null) agent.speed = 8f;
        if (currentBehaviourStateIndex == 3) SwitchToBehaviourState(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopKillAnimationServerRpc()
    {
        if (inKillAnimation) EnemyStandIn.Hold(this, inSpecialAnimationWithPlayer, false);
        inKillAnimation = false;
        inSpecialAnimation = false;
        carryingBody = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        if (inKillAnimation || currentBehaviourStateIndex == 3) return;
        suspicionLevel += noiseLoudness > 0.6f ? 3 : 1;
        AITimer = 3f;
        if (suspicionLevel >= 9) { if (currentBehaviourStateIndex != 2) SwitchToBehaviourState(2); }
        else if (currentBehaviourStateIndex == 0) SwitchToBehaviourState(1);
        EnemyStandIn.Go(this, noisePosition);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void ReactToOtherDogHowl(Vector3 howlPosition)
    {
        if (inKillAnimation || currentBehaviourStateIndex >= 2) return;
        suspicionLevel = 9;
        SwitchToBehaviourState(2);
        EnemyStandIn.Go(this, howlPosition);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void OnCollideWithPlayer(Collider other)
    {
        if (!Busy) Catch(MeetsStandardPlayerCollisionConditions(other, inKillAnimation, false));
    }

    public override void OnOtherPlayerTouch(PlayerControllerB p) { if (!Busy) Catch(Touchable(p)); }

    bool Busy => inKillAnimation || carryingBody != null || currentBehaviourStateIndex < 2;

    void Catch(PlayerControllerB p)
    {
        if (p == null) return;
        if (currentBehaviourStateIndex == 3) EndLungeServerRpc();
        inKillAnimation = true;
        EnemyStandIn.Hold(this, p, true);
        killEnds = Time.time + 2f;
    }

    public override void Update()
    {
        base.Update();
        int s = currentBehaviourStateIndex;
        if (s != lastState)
        {
            if (s == 2 && lastState < 2) { hasEnteredChaseModeFully = false; howlEnds = Time.time + 1f; Howl(); }
            lastState = s;
        }
        if (s < 2) hasEnteredChaseModeFully = false;
        else if (Time.time >= howlEnds) hasEnteredChaseModeFully = true;
        AITimer -= Time.deltaTime;
        lungeCooldown = Mathf.Max(0f, lungeCooldown - Time.deltaTime);
        if (inKillAnimation && Time.time >= killEnds)
        {
            var p = inSpecialAnimationWithPlayer;
            StopKillAnimationServerRpc();
            if (p != null && !p.isPlayerDead) p.KillPlayer(Vector3.zero);
            carryingBody = p != null ? p.deadBody : null;
            carryEnds = Time.time + 3f;
        }
        if (carryingBody != null)
        {
            carryingBody.transform.position = transform.position + transform.forward + Vector3.up;
            if (Time.time >= carryEnds) carryingBody = null;
        }
    }

    void Howl()
    {
        if (creatureSFX != null) creatureSFX.Play();
        if (RoundManager.Instance == null || RoundManager.Instance.SpawnedEnemies == null) return;
        foreach (var e in RoundManager.Instance.SpawnedEnemies)
            if (e is MouthDogAI dog && dog != this && !dog.isEnemyDead && Vector3.Distance(dog.transform.position, transform.position) < 40f)
                dog.ReactToOtherDogHowl(transform.position);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inKillAnimation) return;
        int s = currentBehaviourStateIndex;
        if (s == 3) { if (Time.time - lungeStarted > 1f) EndLungeServerRpc(); return; }
        if (s == 1 && AITimer <= 0f)
        {
            AITimer = 2f;
            if (--suspicionLevel <= 0) { suspicionLevel = 0; SwitchToBehaviourState(0); }
        }
        if (s != 2) return;
        var p = EnemyStandIn.Nearest(transform.position, 30f);
        if (p == null) { suspicionLevel = 2; AITimer = 2f; SwitchToBehaviourState(1); return; }
        EnemyStandIn.Go(this, p.transform.position);
        if (hasEnteredChaseModeFully && lungeCooldown <= 0f && Vector3.Distance(p.transform.position, transform.position) < 6f) EnterLunge();
    }
}
