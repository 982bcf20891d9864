// Stand-in for the game's ClaySurgeonAI, the Barber. The Barbers keep one beat: the first living one is the
// master (isMaster, allClaySurgeons), the others ListenToMasterSurgeon. Every 2 s the master's beat makes it
// and its listeners jump (isJumping) for 0.6 s; they move only while jumping, at jumpSpeed. A master that dies
// or is removed leaves its followers to find a new one.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ClaySurgeonAI : EnemyAI
{
    public List<ClaySurgeonAI> allClaySurgeons;
    public bool isJumping;
    public bool isMaster;
    public float jumpSpeed;
    public bool listeningToMasterSurgeon;
    public ClaySurgeonAI master;
    public float timeSinceSnip;
    private float beatTimer;
    private float jumpTimer;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(1);
        jumpSpeed = 6f;
        timeSinceSnip = 10f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (isEnemyDead) return;
        float dt = Time.deltaTime;
        timeSinceSnip += dt;
        if (master == null || master.isEnemyDead) FindMaster();
        if (isJumping && (jumpTimer -= dt) <= 0f) isJumping = false;
        if (isMaster && (beatTimer += dt) >= 2f)
        {
            beatTimer = 0f;
            foreach (ClaySurgeonAI s in allClaySurgeons)
                if (s != null && !s.isEnemyDead && (s == this || s.listeningToMasterSurgeon)) s.Jump();
        }
        if (agent != null) agent.speed = isJumping ? jumpSpeed : 0f;
    }

    private void Jump()
    {
        isJumping = true;
        jumpTimer = 0.6f;
    }

    private void FindMaster()
    {
        master = null;
        listeningToMasterSurgeon = false;
        foreach (ClaySurgeonAI s in FindObjectsOfType<ClaySurgeonAI>())
            if (s != this && s.isMaster && !s.isEnemyDead) master = s;
        if (master != null) return;
        isMaster = true;
        master = this;
        allClaySurgeons = new List<ClaySurgeonAI> { this };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ListenToMasterSurgeon()
    {
        if (master == null || master == this) return;
        if (!master.allClaySurgeons.Contains(this)) master.allClaySurgeons.Add(this);
        listeningToMasterSurgeon = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        if (!listeningToMasterSurgeon) ListenToMasterSurgeon();
        EnemyStandIn.Chase(this, 30f);
    }
}
