// Stand-in for the game's FlowermanAI (the Bracken): state 0 sneaking, 1 seen, 2 angry. Anger lasts angerMeter
// seconds (counted down in Update); a touch in state 1 or 2 starts a kill animation that kills the player after
// 1.5 s and leaves it carrying the body until DropPlayerBody. Its own AI stalks the nearest player.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class FlowermanAI : EnemyAI
{
    public float angerMeter;
    public bool carryingPlayerBody;
    public DeadBodyInfo bodyBeingCarried;
    public float evadeStealthTimer;
    public bool inKillAnimation;
    public bool isInAngerMode;
    float killEnds;

    [MethodImpl(MethodImplOptions.NoInlining)] public void DropPlayerBody()
    {
        if (!carryingPlayerBody) return;
        carryingPlayerBody = false;
        if (bodyBeingCarried != null) bodyBeingCarried.transform.position = transform.position;
        bodyBeingCarried = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void DropPlayerBodyServerRpc() { DropPlayerBody(); }

    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterAngerModeServerRpc(float angerTime)
    {
        angerMeter = angerTime;
        isInAngerMode = true;
        evadeStealthTimer = 0f;
        if (currentBehaviourStateIndex != 2) SwitchToBehaviourState(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void OnCollideWithPlayer(Collider other)
    {
        if (!Busy) Catch(MeetsStandardPlayerCollisionConditions(other, inKillAnimation, false));
    }

    public override void OnOtherPlayerTouch(PlayerControllerB p) { if (!Busy) Catch(Touchable(p)); }

    bool Busy => inKillAnimation || carryingPlayerBody || isEnemyDead || currentBehaviourStateIndex == 0;

    void Catch(PlayerControllerB p)
    {
        if (p == null) return;
        inKillAnimation = true;
        EnemyStandIn.Hold(this, p, true);
        killEnds = Time.time + 1.5f;
    }

    public override void Update()
    {
        base.Update();
        if (inKillAnimation && Time.time >= killEnds)
        {
            var p = inSpecialAnimationWithPlayer;
            inKillAnimation = false;
            EnemyStandIn.Hold(this, p, false);
            if (p != null && !p.isPlayerDead) p.KillPlayer(Vector3.zero);
            bodyBeingCarried = p != null ? p.deadBody : null;
            carryingPlayerBody = bodyBeingCarried != null;
            SwitchToBehaviourState(1);
        }
        if (carryingPlayerBody && bodyBeingCarried != null) bodyBeingCarried.transform.position = transform.position + Vector3.up;
        if (isInAngerMode && !inKillAnimation)
        {
            angerMeter -= Time.deltaTime;
            if (angerMeter <= 0f)
            {
                angerMeter = 0f;
                isInAngerMode = false;
                if (currentBehaviourStateIndex == 2) SwitchToBehaviourState(0);
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        var p = EnemyStandIn.Nearest(transform.position, 40f);
        targetPlayer = p;
        if (p == null) return;
        // Carrying a body it drags it away from the player; otherwise it creeps up on them.
        Vector3 to = carryingPlayerBody ? transform.position * 2f - p.transform.position : p.transform.position;
        EnemyStandIn.Go(this, to);
    }
}
