// Stand-in for the game's StingrayAI, the Cloak Stingray. State 0 swims: it heads for a hiding spot near
// the nearest player and cloaks there (state 1) after 5 s in the state; it flees from players for 10 s
// after hitting one or being stunned (timeSinceHitting, runAwayTimer). Cloaked, it ambushes a player within
// 4 m, or gives up after 30 s; leaving the cloak starts a lunge (exitCloakLunge 14, fading over 0.5 s),
// and a lunge that touches a player stings them for 30 damage.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class StingrayAI : EnemyAI
{
    public bool choseTemporaryHidingSpot;
    public float exitCloakLunge;
    public StingrayHidingSpot hidingSpot;
    public float runAwayTimer;
    public float timeSinceHitting;
    public float timeSpentInState;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(2);
        runAwayTimer = timeSinceHitting = 30f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void SwitchToBehaviourState(int stateIndex)
    {
        bool ambush = currentBehaviourStateIndex == 1 && stateIndex == 0;
        base.SwitchToBehaviourState(stateIndex);
        timeSpentInState = 0f;
        EnemyStandIn.Anim(this, "Cloaked", stateIndex == 1);
        if (ambush) exitCloakLunge = 14f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        timeSinceHitting += dt;
        runAwayTimer += dt;
        timeSpentInState += dt;
        if (stunNormalizedTimer > 0f) runAwayTimer = 0f;
        if (exitCloakLunge <= 0f) return;
        exitCloakLunge = Mathf.Max(0f, exitCloakLunge - 28f * dt);
        PlayerControllerB p = EnemyStandIn.Nearest(this, 1.2f, true);
        if (p == null || timeSinceHitting < 1f) return;
        p.DamagePlayerFromOtherClientServerRpc(30, transform.forward, -1);
        timeSinceHitting = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        PlayerControllerB p = EnemyStandIn.Nearest(this, 20f);
        if (currentBehaviourStateIndex == 1)
        {
            if (p != null && Vector3.Distance(p.transform.position, transform.position) < 4f)
            {
                transform.rotation = Quaternion.LookRotation(EnemyStandIn.Flat(p.transform.position - transform.position) + transform.forward * 0.01f);
                SwitchToBehaviourState(0);
            }
            else if (timeSpentInState > 30f) SwitchToBehaviourState(0);
            return;
        }
        if (p != null && (timeSinceHitting < 10f || runAwayTimer < 10f))
        {
            EnemyStandIn.GoTo(this, transform.position + (transform.position - p.transform.position).normalized * 10f);
            return;
        }
        if (!hidingSpot.gotHidingSpot && p != null)
        {
            hidingSpot.position = p.transform.position + EnemyStandIn.Flat(p.transform.forward) * 6f;
            hidingSpot.gotHidingSpot = true;
            choseTemporaryHidingSpot = true;
        }
        if (hidingSpot.gotHidingSpot) EnemyStandIn.GoTo(this, hidingSpot.position);
        if (timeSpentInState > 5f && exitCloakLunge <= 0f)
        {
            hidingSpot.gotHidingSpot = false;
            SwitchToBehaviourState(1);
        }
    }
}
