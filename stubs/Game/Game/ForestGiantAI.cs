// Stand-in for the game's ForestGiantAI (the Forest Keeper): state 0 roaming, 1 chasing, 2 burning. LookForPlayers
// (every 0.25 s in Update) starts a chase on a player in clear sight within 25 m of its eyes (centerPosition, 4.5 m
// up, made by SetUpPrefab). GrabPlayerServerRpc lifts the player to its mouth and eats them: the player is held
// for 3 s, then killed (inEatingPlayerAnimation). Its own AI roams, chases and grabs players within 4 m.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class ForestGiantAI : EnemyAI
{
    public Transform centerPosition;
    public bool inEatingPlayerAnimation;
    public AISearchRoutine roamPlanet;
    public AISearchRoutine searchForPlayers;
    public float stopAndLookTimer;
    float eatEnds, nextLook, wakeAt = -1f;

    /// <summary>
    /// A plain local call in this stub, carrying no Netcode ServerRpc attribute, so the grab
    /// happens at once on whichever machine calls it, unlike the game's RPC, which is sent to the
    /// server to run.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public void GrabPlayerServerRpc(int playerId)
    {
        var p = EnemyStandIn.Player(playerId);
        if (p == null || p.isPlayerDead || inEatingPlayerAnimation || p.inAnimationWithEnemy != null) return;
        inEatingPlayerAnimation = true;
        EnemyStandIn.Hold(this, p, true);
        eatEnds = Time.time + 3f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public void LookForPlayers()
    {
        if (currentBehaviourStateIndex != 0 || inEatingPlayerAnimation) return;
        Vector3 eye = centerPosition != null ? centerPosition.position : transform.position + Vector3.up * 4f;
        var p = EnemyStandIn.Nearest(transform.position, 25f);
        if (p == null || Physics.Linecast(eye, p.transform.position + Vector3.up * 1.5f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) return;
        stopAndLookTimer = 1f;
        targetPlayer = p;
        SwitchToBehaviourState(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void SetUpPrefab()
    {
        base.SetUpPrefab();
        centerPosition = EnemyStandIn.Child(this, "centerPosition", Vector3.up * 4.5f);
    }

    public override void Update()
    {
        base.Update();
        stopAndLookTimer = Mathf.Max(0f, stopAndLookTimer - Time.deltaTime);
        if (Time.time >= nextLook) { nextLook = Time.time + 0.25f; LookForPlayers(); }
        var p = inSpecialAnimationWithPlayer;
        if (!inEatingPlayerAnimation || p == null) return;
        p.transform.position = transform.position + transform.forward + Vector3.up * 4f;
        if (Time.time < eatEnds) return;
        inEatingPlayerAnimation = false;
        EnemyStandIn.Hold(this, p, false);
        if (!p.isPlayerDead) p.KillPlayer(Vector3.zero);
        targetPlayer = null;
        if (currentBehaviourStateIndex == 1) SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (inEatingPlayerAnimation || stopAndLookTimer > 0f || !EnemyStandIn.Awake(ref wakeAt)) return;
        if (currentBehaviourStateIndex == 0)
        {
            if (roamPlanet == null) roamPlanet = new AISearchRoutine();
            roamPlanet.inProgress = true;
            EnemyStandIn.Go(this, transform.position + transform.forward * 10f);
            return;
        }
        var p = targetPlayer;
        if (currentBehaviourStateIndex != 1) return;
        if (p == null || p.isPlayerDead || Vector3.Distance(p.transform.position, transform.position) > 35f) { targetPlayer = null; SwitchToBehaviourState(0); return; }
        EnemyStandIn.Go(this, p.transform.position);
        if (Vector3.Distance(p.transform.position, transform.position) < 4f) GrabPlayerServerRpc((int)p.playerClientId);
    }
}
