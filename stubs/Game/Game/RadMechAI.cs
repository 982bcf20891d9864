// Stand-in for the game's RadMechAI (the Old Bird): state 0 roaming, 1 firing, 2 flying. On the ground it walks in
// steps (takingStep 0.8 s of every 1.2 s, at stepMovementSpeed) unless walking is disabled. While aimingGun it fires
// a missile every 0.5 s at targetedThreat.lastSeenPosition and shootCooldown rises (it falls again when not aiming).
// StartGrabAttempt opens the claw for attemptGrabTimer 1.5 s (its own AI opens it with a player within 3 m); a player
// touching the claw is held and torched for 3 s, then dies. Flight (EnterFlight): it rises 40 m (inSky), flies to the landing position (which
// ChangeFlightLandingPosition moves), comes down (finishingFlight) and lands in state 0. SetUpPrefab makes its eyes
// (centerPosition, torsoContainer, flyingModeEye), its broadcast speaker LocalLRADAudio2 and, if missing, the type's
// 8 broadcast clips (2 s each). Spawned on its nest it uses the nest up. Its own AI attacks nobody in its first 3 s.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public partial class RadMechAI : EnemyAI
{
    public bool aimingGun;
    public float attemptGrabTimer = -1f;
    public bool attemptingGrab;
    public Transform centerPosition;
    public bool chargingForward;
    public bool disableWalking;
    public bool finishingFlight;
    public Transform flyingModeEye;
    public Vector3 flightLandingPosition;
    public Transform focusedThreatTransform;
    public bool hasLOS;
    public bool inFlyingMode;
    public bool inSky;
    public bool inTorchPlayerAnimation;
    public AudioSource LocalLRADAudio2;
    public int missilesFired;
    public Vector3 lastMissileTarget;
    public float shootCooldown;
    public float stepMovementSpeed;
    public bool takingStep;
    public Threat targetedThreat;
    public Transform torsoContainer;
    public bool waitingToAttemptGrab;
    float stepClock, nextMissile, torchEnds, skyHeight, wakeAt = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeBroadcastClipClientRpc(int clipIndex)
    {
        var clips = enemyType != null ? enemyType.audioClips : null;
        if (LocalLRADAudio2 == null || clips == null || clipIndex < 0 || clipIndex >= clips.Length) return;
        LocalLRADAudio2.clip = clips[clipIndex];
        if (!LocalLRADAudio2.isPlaying) LocalLRADAudio2.Play();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeFlightLandingPosition(Vector3 newLandingPosition) { flightLandingPosition = newLandingPosition; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterFlight(Vector3 flyTo)
    {
        flightLandingPosition = flyTo;
        if (inFlyingMode) return;
        inFlyingMode = true;
        inSky = finishingFlight = false;
        skyHeight = transform.position.y + 40f;
        if (agent != null) agent.ResetPath();
        SetAimingGun(false);
        attemptingGrab = takingStep = false;
    }

    /// <summary>
    /// Without Netcode's ClientRpc attribute this stub method only runs EnterFlight on the instance
    /// that calls it and sends nothing, whereas the game's method is a Netcode RPC that the server
    /// sends to clients.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterFlightClientRpc(Vector3 flyTo) { EnterFlight(flyTo); }

    [MethodImpl(MethodImplOptions.NoInlining)] public void FinishAttemptGrab()
    {
        attemptingGrab = false;
        attemptGrabTimer = 2f;
        disableWalking = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetAimingGun(bool aiming)
    {
        if (aiming && !aimingGun) nextMissile = Time.time + 0.5f;
        aimingGun = aiming;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetChargingForward(bool charging) { chargingForward = charging; }

    // Tells the other games; the owner keeps its own value.
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetHasLineOfSightClientRpc(bool hasLineOfSight) { if (!IsOwner) hasLOS = hasLineOfSight; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetTargetToThreatClientRpc(NetworkObjectReference netObject, Vector3 lastSeenPos)
    {
        if (targetedThreat == null) targetedThreat = new Threat();
        targetedThreat.lastSeenPosition = lastSeenPos;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StartGrabAttempt()
    {
        attemptingGrab = true;
        attemptGrabTimer = 1.5f;
        disableWalking = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void AttemptGrabIfClose()
    {
        if (!attemptingGrab && attemptGrabTimer < 0f && !inFlyingMode && !inTorchPlayerAnimation
            && EnemyStandIn.Reach(this, transform.position + transform.forward * 2.5f, 3f) != null) StartGrabAttempt();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void FinishedCurrentSearchRoutine()
    {
        // Done searching here: it flies on to another outside spot.
        var nodes = RoundManager.Instance != null ? RoundManager.Instance.outsideAINodes : null;
        if (inFlyingMode || nodes == null || nodes.Length == 0) return;
        SwitchToBehaviourState(2);
        EnterFlight(nodes[Random.Range(0, nodes.Length)].transform.position);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void LookForPlayersInFlight()
    {
        var p = EnemyStandIn.Nearest(flightLandingPosition, 30f);
        if (p != null && p.transform.position.y > -80f) ChangeFlightLandingPosition(p.transform.position);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        centerPosition = EnemyStandIn.Child(this, "centerPosition", Vector3.up * 5f);
        torsoContainer = EnemyStandIn.Child(this, "torsoContainer", Vector3.up * 7f);
        flyingModeEye = EnemyStandIn.Child(this, "flyingModeEye", Vector3.up * 9f);
        LocalLRADAudio2 = EnemyStandIn.Speaker(EnemyStandIn.Child(this, "LRADAudio2", Vector3.up * 8f), null, false);
        if (enemyType != null && (enemyType.audioClips == null || enemyType.audioClips.Length < 6))
        {
            enemyType.audioClips = new AudioClip[8];
            for (int i = 0; i < 8; i++) enemyType.audioClips[i] = EnemyStandIn.Clip("RadMech broadcast " + i, 2f);
        }
    }

    // Spawned on a nest, it uses it up.
    public override void Start()
    {
        base.Start();
        var nests = RoundManager.Instance != null ? RoundManager.Instance.enemyNestSpawnObjects : null;
        if (nests == null) return;
        foreach (var n in nests)
        {
            if (n == null || n.enemyType != enemyType || Vector3.Distance(n.transform.position, transform.position) > 10f) continue;
            nests.Remove(n);
            var no = n.GetComponent<NetworkObject>();
            if (no != null && no.IsSpawned) no.Despawn(); else Destroy(n.gameObject);
            return;
        }
    }

    public override void Update()
    {
        base.Update();
        if (inFlyingMode) { Fly(); return; }
        bool walks = !disableWalking && !aimingGun && !attemptingGrab && !inTorchPlayerAnimation && !inSpecialAnimation && currentBehaviourStateIndex != 2;
        stepClock = walks ? stepClock + Time.deltaTime : 0f;
        takingStep = walks && stepClock % 1.2f < 0.8f;
        stepMovementSpeed = takingStep ? 5f : 0f;
        if (aimingGun)
        {
            shootCooldown += Time.deltaTime;
            if (Time.time >= nextMissile)
            {
                nextMissile = Time.time + 0.5f;
                missilesFired++;
                lastMissileTarget = targetedThreat != null ? targetedThreat.lastSeenPosition : transform.position + transform.forward * 20f;
            }
        }
        else shootCooldown = Mathf.Max(0f, shootCooldown - Time.deltaTime);
        if (EnemyStandIn.Awake(ref wakeAt)) AttemptGrabIfClose();
        if (attemptingGrab)
        {
            var p = EnemyStandIn.Touching(this, transform.position + transform.forward * 2.5f, 2.5f);
            if (p != null)
            {
                attemptingGrab = false;
                inTorchPlayerAnimation = true;
                EnemyStandIn.Hold(this, p, true);
                torchEnds = Time.time + 3f;
            }
        }
        if (inTorchPlayerAnimation)
        {
            var p = inSpecialAnimationWithPlayer;
            if (p != null) p.transform.position = transform.position + transform.forward * 2.5f + Vector3.up * 4f;
            if (Time.time < torchEnds) return;
            inTorchPlayerAnimation = false;
            EnemyStandIn.Hold(this, p, false);
            if (p != null && !p.isPlayerDead) p.KillPlayer(Vector3.zero);
            FinishAttemptGrab();
        }
    }

    void Fly()
    {
        Vector3 at = transform.position;
        Vector3 to = flightLandingPosition;
        if (!inSky && !finishingFlight)
        {
            at.y = Mathf.MoveTowards(at.y, skyHeight, 15f * Time.deltaTime);
            if (at.y >= skyHeight) inSky = true;
        }
        else if (inSky)
        {
            LookForPlayersInFlight();
            Vector3 flat = new Vector3(to.x, at.y, to.z);
            at = Vector3.MoveTowards(at, flat, 25f * Time.deltaTime);
            if (at == flat) { inSky = false; finishingFlight = true; }
        }
        else
        {
            at = Vector3.MoveTowards(at, to, 15f * Time.deltaTime);
            if (at == to)
            {
                inFlyingMode = finishingFlight = false;
                if (agent != null) agent.Warp(to);
                SwitchToBehaviourState(0);
            }
        }
        transform.position = at;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inFlyingMode || inTorchPlayerAnimation || !EnemyStandIn.Awake(ref wakeAt)) return;
        if (attemptingGrab && (attemptGrabTimer -= 0.2f) < 0f) FinishAttemptGrab();
        else if (!attemptingGrab && attemptGrabTimer >= 0f) attemptGrabTimer -= 0.2f;
        var p = EnemyStandIn.Nearest(transform.position, 40f);
        if (p == null)
        {
            SetAimingGun(false);
            if (currentBehaviourStateIndex != 0) SwitchToBehaviourState(0);
            if (Random.Range(0, 100) < 2) FinishedCurrentSearchRoutine();
            return;
        }
        if (aimingGun ? shootCooldown < 4.75f : shootCooldown <= 1f)
        {
            if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
            SetTargetToThreatClientRpc(p.NetworkObject, p.transform.position);
            SetAimingGun(true);
        }
        else SetAimingGun(false);
        EnemyStandIn.Go(this, p.transform.position);
    }
}
