// Stand-in for the game's DoublewingAI (the Manticoil): state 0 on the ground, 1 flying. In flight its Body (a child
// made by SetUpPrefab, with bodyAnimator) rises to 2.5 m plus its random height share plus its measured speed times
// speedElevationMultiplier (lerpedElevation eases 0..1); on the ground it comes back down. A loud noise within 10 m
// alerts it (AlertBirdServerRpc: it takes off, and lands again 5 s later); leaving for the day it flies off and is
// despawned 6 s later. It is stunned (birdStunned) while stunNormalizedTimer runs.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class DoublewingAI : EnemyAI
{
    public bool alertingBird;
    public float averageVelocity;
    public int behaviourStateLastFrame;
    public bool birdStunned;
    public Transform Body;
    public Animator bodyAnimator;
    public float lerpedElevation;
    public float maxSpeed = 19f;
    public Vector3 previousPosition;
    public float randomHeightOffset;
    public float randomYRot;
    public float speedElevationMultiplier = 0.1f;
    public int velocityAverageCount;
    public int screeches;
    float alertedAt, leaveAt;

    [MethodImpl(MethodImplOptions.NoInlining)] public void BirdScreechClientRpc()
    {
        screeches++;
        if (creatureSFX != null) creatureSFX.Play();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void AlertBirdServerRpc()
    {
        alertingBird = true;
        alertedAt = Time.time;
        if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
    {
        if (noiseLoudness > 0.5f && !birdStunned && Vector3.Distance(noisePosition, transform.position) < 10f) AlertBirdServerRpc();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DaytimeEnemyLeave()
    {
        if (daytimeEnemyLeaving) return;
        daytimeEnemyLeaving = true;
        leaveAt = Time.time;
        if (bodyAnimator != null) bodyAnimator.SetBool("Leaving", true);
        if (currentBehaviourStateIndex != 1) SwitchToBehaviourState(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        Body = EnemyStandIn.Child(this, "Body", Vector3.zero);
        bodyAnimator = Body.gameObject.AddComponent<Animator>();
    }

    public override void Update()
    {
        base.Update();
        birdStunned = stunNormalizedTimer > 0f;
        if (bodyAnimator != null) bodyAnimator.SetBool("stunned", birdStunned);
        if (randomHeightOffset == 0f) randomHeightOffset = Random.Range(0.1f, 1f);
        bool up = currentBehaviourStateIndex == 1 && !birdStunned;
        lerpedElevation = Mathf.MoveTowards(lerpedElevation, up ? 1f : 0f, Time.deltaTime);
        if (Body != null && Time.deltaTime > 0f)
        {
            Vector3 moved = Body.position - previousPosition;
            moved.y = 0f;
            velocityAverageCount = Mathf.Min(velocityAverageCount + 1, 10);
            averageVelocity += (moved.magnitude / Time.deltaTime - averageVelocity) / velocityAverageCount;
            previousPosition = Body.position;
            float height = 2.5f + randomHeightOffset + Mathf.Min(averageVelocity, maxSpeed) * speedElevationMultiplier;
            Body.localPosition = Vector3.up * (height * lerpedElevation + (daytimeEnemyLeaving ? (Time.time - leaveAt) * 5f : 0f));
        }
        behaviourStateLastFrame = currentBehaviourStateIndex;
        if (daytimeEnemyLeaving && Time.time - leaveAt > 6f && IsSpawned) NetworkObject.Despawn();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (daytimeEnemyLeaving || birdStunned) return;
        if (alertingBird && Time.time - alertedAt > 5f) { alertingBird = false; SwitchToBehaviourState(0); }
        if (currentBehaviourStateIndex == 1)
        {
            randomYRot += Random.Range(-40f, 40f);
            EnemyStandIn.Go(this, transform.position + Quaternion.Euler(0f, randomYRot, 0f) * Vector3.forward * 10f);
        }
    }
}
