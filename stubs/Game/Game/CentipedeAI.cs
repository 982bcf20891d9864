// Stand-in for the game's CentipedeAI (the Snare Flea): state 0 on the floor, 1 going to / hanging on the ceiling,
// 2 ready (and the state it falls from the ceiling in), 3 clinging to a player's head. RaycastToCeiling finds a Room
// ceiling (layer mask 256) within 20 m and switches to 1; Update then climbs it there in 1.5 s (clingingToCeiling),
// and drops it to the floor below when it leaves state 1 while on the ceiling. The local player walking under it
// triggers the fall (TriggerCentipedeFallServerRpc); a touch while ready or falling clings to that player, who dies after
// 10 s unless it lets go (StopClingingServerRpc: a 0.5 s drop-off, then back on the floor in state 0).
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class CentipedeAI : EnemyAI
{
    public Coroutine ceilingAnimationCoroutine;
    public float chaseTimer;
    public bool clingingToCeiling;
    public PlayerControllerB clingingToPlayer;
    public bool inDroppingOffPlayerAnim;
    public bool startedCeilingAnimationCoroutine;
    public Transform targetNode;
    public bool triggeredFall;
    public Vector3 ceilingPoint;
    bool hasCeiling;
    float moveT, clingEnds, dropEnds, wakeAt = -1f;
    Vector3 moveFrom, moveTo;

    [MethodImpl(MethodImplOptions.NoInlining)] public void RaycastToCeiling()
    {
        RaycastHit hit;
        hasCeiling = Physics.Raycast(transform.position, Vector3.up, out hit, 20f, 256, QueryTriggerInteraction.Ignore);
        if (!hasCeiling) return;
        ceilingPoint = hit.point;
        SwitchToBehaviourState(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void StopClingingServerRpc(bool playerDead)
    {
        if (clingingToPlayer == null) return;
        inDroppingOffPlayerAnim = true;
        dropEnds = Time.time + (playerDead ? 0f : 0.5f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void TriggerCentipedeFallServerRpc(ulong clientId)
    {
        if (triggeredFall || !clingingToCeiling) return;
        triggeredFall = true;
        SwitchToBehaviourState(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void OnCollideWithPlayer(Collider other)
    {
        if (!Busy) ClingTo(MeetsStandardPlayerCollisionConditions(other, false, false));
    }

    public override void OnOtherPlayerTouch(PlayerControllerB p) { if (!Busy) ClingTo(Touchable(p)); }

    bool Busy => clingingToPlayer != null || currentBehaviourStateIndex != 2 || isEnemyDead;

    void ClingTo(PlayerControllerB p)
    {
        if (p == null) return;
        clingingToPlayer = p;
        p.enemiesOnPerson++;
        clingingToCeiling = false;
        startedCeilingAnimationCoroutine = false;
        inSpecialAnimation = false;
        clingEnds = Time.time + 10f;
        SwitchToBehaviourState(3);
    }

    public override void Update()
    {
        base.Update();
        if (clingingToPlayer != null) { Cling(); return; }
        int s = currentBehaviourStateIndex;
        if (s == 1 && !clingingToCeiling)
        {
            if (!startedCeilingAnimationCoroutine)
            {
                if (!hasCeiling) { RaycastToCeiling(); if (!hasCeiling) { SwitchToBehaviourState(0); return; } }
                Begin(ceilingPoint - Vector3.up * 0.3f);
            }
            if (Step(1.5f)) clingingToCeiling = true;
        }
        else if (s != 1 && clingingToCeiling)
        {
            if (!startedCeilingAnimationCoroutine)
            {
                RaycastHit hit;
                Vector3 floor = transform.position + Vector3.down * 20f;
                if (Physics.Raycast(transform.position, Vector3.down, out hit, 40f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) floor = hit.point;
                Begin(floor);
            }
            if (Step(Mathf.Max(0.3f, (moveFrom.y - moveTo.y) / 12f))) { clingingToCeiling = false; hasCeiling = false; triggeredFall = false; }
        }
        else if (s == 1 && !triggeredFall)
        {
            // The local player walking under it asks it to fall (each player's own game asks for its player).
            var p = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (p == null || !p.isPlayerControlled || p.isPlayerDead) return;
            Vector3 d = p.transform.position - transform.position;
            if (d.y < 0f && d.y > -20f && new Vector2(d.x, d.z).magnitude < 1.5f) TriggerCentipedeFallServerRpc(p.playerClientId);
        }
    }

    void Begin(Vector3 to)
    {
        startedCeilingAnimationCoroutine = true;
        inSpecialAnimation = true;
        if (agent != null) agent.ResetPath();
        moveFrom = transform.position;
        moveTo = to;
        moveT = 0f;
    }

    bool Step(float seconds)
    {
        moveT = Mathf.Min(1f, moveT + Time.deltaTime / seconds);
        transform.position = Vector3.Lerp(moveFrom, moveTo, moveT);
        if (moveT < 1f) return false;
        startedCeilingAnimationCoroutine = false;
        inSpecialAnimation = false;
        return true;
    }

    void Cling()
    {
        var p = clingingToPlayer;
        transform.position = p.transform.position + Vector3.up * 1.8f;
        if (!inDroppingOffPlayerAnim && (Time.time >= clingEnds || p.isPlayerDead))
        {
            if (!p.isPlayerDead) p.KillPlayer(Vector3.zero);
            StopClingingServerRpc(true);
        }
        if (!inDroppingOffPlayerAnim || Time.time < dropEnds) return;
        p.enemiesOnPerson = Mathf.Max(0, p.enemiesOnPerson - 1);
        transform.position = p.transform.position + p.transform.forward * 0.8f;
        clingingToPlayer = null;
        inDroppingOffPlayerAnim = false;
        SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (clingingToPlayer != null || clingingToCeiling || startedCeilingAnimationCoroutine || !EnemyStandIn.Awake(ref wakeAt)) return;
        var p = EnemyStandIn.Nearest(transform.position, 12f);
        if (currentBehaviourStateIndex == 2)
        {
            chaseTimer += 0.2f;
            if (p != null && chaseTimer < 10f) EnemyStandIn.Go(this, p.transform.position);
            else { chaseTimer = 0f; SwitchToBehaviourState(0); }
        }
        else if (currentBehaviourStateIndex == 0)
        {
            // Out of sight of players it goes up to wait on the ceiling.
            if (p == null) RaycastToCeiling();
            else { chaseTimer = 0f; SwitchToBehaviourState(2); }
        }
    }
}
