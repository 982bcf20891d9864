// Stand-in for the game's CaveDwellerAI, the Maneater. State 0 is the baby: it cries, sits, rolls over when
// scared and is carried as its CaveDwellerPhysicsProp (a held crying baby is rocked calm after 1.5 s).
// TransformIntoAdult grows it up in a 2 s animation. Adult states: 1 roams, 2 hunts the nearest player,
// 3 attacks: a scream of screamTime, a leap of leapTime (leapTimer counts down), a cooldown of cooldownTime
// (leapTimer goes on below zero, still leaping), then chasingAfterLeap, after which its AI roams again. A
// player within 1.5 m during the leap is caught: a 1.5 s kill animation, then FinishKillAnimation kills them.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class CaveDwellerAI : EnemyAI
{
    public bool babyCrying;
    public BabyState babyState;
    public float changeOwnershipInterval;
    public bool chasingAfterLeap;
    public float checkIfTrappedInterval;
    public bool clickingMandibles;
    public float cooldownTime;
    public AudioClip[] fakeCrySFX;
    public bool holdingBaby;
    public bool inKillAnimation;
    public bool inTransformingAnimation;
    public bool isFakingBabyVoice;
    public bool leaping;
    public float leapSpeed;
    public float leapTime;
    public float leapTimer;
    public CaveDwellerPhysicsProp propScript;
    public float rockBabyTimer;
    public bool rolledOver;
    public bool screaming;
    public float screamTime;
    public float screamTimer;
    public bool sittingDown;
    public bool startedLeapingThisFrame;
    private float animTimer;
    private int sitCount;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(4);
        screamTime = 1.5f;
        leapTime = 1f;
        leapSpeed = 16f;
        cooldownTime = 2f;
        // The two fake cry clips are built here as 2 s mono clips (88200 samples at 44100 Hz) with
        // no sample data ever set, so DoFakeCryLocalClient plays silence in this stub, unlike the
        // game, whose fake cries are recorded sounds.
        fakeCrySFX = new[] { AudioClip.Create("BabyCry1", 88200, 1, 44100, false), AudioClip.Create("BabyCry2", 88200, 1, 44100, false) };
        propScript = gameObject.AddComponent<CaveDwellerPhysicsProp>();
        propScript.caveDwellerScript = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (isEnemyDead) return;
        float dt = Time.deltaTime;
        if ((inTransformingAnimation || inKillAnimation) && (animTimer -= dt) <= 0f)
        {
            if (inKillAnimation) FinishKillAnimation(true);
            inTransformingAnimation = false;
            inSpecialAnimation = false;
        }
        if (currentBehaviourStateIndex == 0 && holdingBaby && babyCrying)
        {
            rockBabyTimer += dt;
            if (rockBabyTimer > 1.5f)
            {
                SetCryingLocalClient(false);
                SetBabyCryingServerRpc(false);
            }
        }
        else rockBabyTimer = 0f;
        if (holdingBaby && propScript.playerHeldBy != null)
            transform.position = propScript.playerHeldBy.transform.position + Vector3.up * 1.2f;
        if (currentBehaviourStateIndex == 3) AttackFrame(dt);
    }

    private void AttackFrame(float dt)
    {
        if (inKillAnimation || stunNormalizedTimer > 0f) return;
        startedLeapingThisFrame = false;
        if (leaping)
        {
            PlayerControllerB caught = leapTimer > 0f ? EnemyStandIn.Nearest(this, 1.5f, true) : null;
            if (caught != null)
            {
                inKillAnimation = inSpecialAnimation = true;
                inSpecialAnimationWithPlayer = caught;
                animTimer = 1.5f;
                return;
            }
            leapTimer -= dt;
            if (leapTimer > -cooldownTime) return;
            leaping = false;
            chasingAfterLeap = true;
            EnemyStandIn.Anim(this, "Leaping", false);
        }
        else if (screaming)
        {
            if ((screamTimer -= dt) > 0f) return;
            screaming = false;
            leaping = true;
            startedLeapingThisFrame = true;
            leapTimer = leapTime;
            EnemyStandIn.Anim(this, "Screaming", false);
            EnemyStandIn.Anim(this, "Leaping", true);
        }
        else if (!chasingAfterLeap && targetPlayer != null && screamTimer > 0f)
        {
            screaming = true;
            if (creatureSFX != null) creatureSFX.Play();
            EnemyStandIn.Anim(this, "Screaming", true);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead || inTransformingAnimation || inKillAnimation) return;
        switch (currentBehaviourStateIndex)
        {
            case 0:
                targetPlayer = EnemyStandIn.Nearest(this, 10f);
                ScareBaby();
                if (holdingBaby) return;
                LookAtTargetPlayer();
                SitCycle();
                break;
            case 1:
                if (EnemyStandIn.Chase(this, 15f) != null) SwitchToBehaviourState(2);
                break;
            case 2:
                PlayerControllerB p = EnemyStandIn.Chase(this, 20f);
                if (p == null) SwitchToBehaviourState(1);
                else if (Vector3.Distance(p.transform.position, transform.position) < 7f)
                {
                    screamTimer = screamTime;
                    leapTimer = 0f;
                    chasingAfterLeap = false;
                    SwitchToBehaviourState(3);
                }
                break;
            case 3:
                if (chasingAfterLeap) SwitchToBehaviourState(1);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LookAtTargetPlayer()
    {
        if (targetPlayer == null) return;
        Vector3 to = EnemyStandIn.Flat(targetPlayer.transform.position - transform.position);
        if (to.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(to);
    }

    // Sits down or stands up every few AI intervals, never while crying.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SitCycle()
    {
        if (++sitCount % 10 == 0 && !babyCrying && !rolledOver) SetBabySittingServerRpc(!sittingDown);
    }

    // A held baby that another player comes near is scared out of its holder's hands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScareBaby()
    {
        if (propScript == null || !propScript.isHeld) return;
        foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
            if (p != null && p != propScript.playerHeldBy && p.isPlayerControlled && !p.isPlayerDead
                && Vector3.Distance(p.transform.position, transform.position) < 1.5f)
            {
                ScareBabyServerRpc();
                return;
            }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScareBabyServerRpc()
    {
        if (propScript != null) propScript.Drop();
        SetRolledOverLocalClient(true, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCryingLocalClient(bool setCrying)
    {
        babyCrying = setCrying;
        rockBabyTimer = 0f;
        EnemyStandIn.Anim(this, "Crying", setCrying);
        if (creatureSFX != null)
        {
            if (setCrying) creatureSFX.Play();
            else creatureSFX.Stop();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBabyCryingServerRpc(bool setCrying)
    {
        if (babyCrying != setCrying) SetCryingLocalClient(setCrying);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBabySittingServerRpc(bool setSitting)
    {
        sittingDown = setSitting;
        EnemyStandIn.Anim(this, "Sitting", setSitting);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRolledOverLocalClient(bool setRolledOver, bool scared)
    {
        rolledOver = setRolledOver;
        babyState = setRolledOver ? (scared ? BabyState.Scared : BabyState.RolledOver) : BabyState.NORMAL;
        if (setRolledOver) sittingDown = false;
        EnemyStandIn.Anim(this, "RolledOver", setRolledOver);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBabyRolledOverServerRpc(bool rolledOver, bool scared)
    {
        if (this.rolledOver != rolledOver) SetRolledOverLocalClient(rolledOver, scared);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClickingMandiblesServerRpc()
    {
        clickingMandibles = true;
        EnemyStandIn.Anim(this, "Clicking", true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFakingBabyVoiceServerRpc(bool isFaking)
    {
        isFakingBabyVoice = isFaking;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoFakeCryLocalClient(int clipIndex)
    {
        if (creatureSFX != null && fakeCrySFX != null && clipIndex >= 0 && clipIndex < fakeCrySFX.Length)
            creatureSFX.PlayOneShot(fakeCrySFX[clipIndex]);
    }

    // The owner has already played the cry; the other games play it now.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MakeFakeCryServerRpc(int clipIndex)
    {
        if (!IsOwner) DoFakeCryLocalClient(clipIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishKillAnimation(bool killedPlayer)
    {
        PlayerControllerB p = inSpecialAnimationWithPlayer;
        if (killedPlayer && p != null && !p.isPlayerDead) p.KillPlayer(Vector3.zero);
        inKillAnimation = false;
        inSpecialAnimation = false;
        inSpecialAnimationWithPlayer = null;
        if (currentBehaviourStateIndex != 3) return;
        leaping = false;
        chasingAfterLeap = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TransformIntoAdult()
    {
        if (currentBehaviourStateIndex != 0 || isEnemyDead) return;
        if (propScript != null) propScript.Drop();
        babyCrying = false;
        sittingDown = false;
        SetRolledOverLocalClient(false, false);
        inTransformingAnimation = true;
        inSpecialAnimation = true;
        animTimer = 2f;
        SwitchToBehaviourState(1);
    }
}
