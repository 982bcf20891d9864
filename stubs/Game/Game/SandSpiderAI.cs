// Stand-in for the game's SandSpiderAI, the Bunker Spider. Its body (meshContainer, with the abdomen) trails
// the capsule: in states 0-2 Update moves it towards meshContainerTarget. 0 patrols and lays up to 3 webs,
// 1 carries a body, 2 chases (TriggerChaseWithPlayer). Other state numbers (the driver's 3) run no state
// code in Update. SpawnWebTrapServerRpc lays a web (webTraps grows); GrabBody spools a dead body for 1.5 s
// (spoolingPlayerBody), then carries it; HangBodyFromCeiling hangs it 3 m up and lets go of it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class SandSpiderAI : EnemyAI
{
    public Transform abdomen;
    public Vector3 averageVelocity;
    public DeadBodyInfo currentlyHeldBody;
    public bool lookingForWallPosition;
    public Transform meshContainer;
    public Vector3 meshContainerPosition;
    public Vector3 meshContainerServerPosition;
    public Vector3 meshContainerServerRotation;
    public Vector3 meshContainerTarget;
    public Quaternion meshContainerTargetRotation;
    public bool navigateMeshTowardsPosition;
    public bool onWall;
    public bool overrideSpiderLookRotation;
    public bool spooledPlayerBody;
    public bool spoolingPlayerBody;
    public List<SandSpiderWebTrap> webTraps;
    private float spoolTimer;

    public override void SetUpPrefab()
    {
        enemyBehaviourStates = EnemyStandIn.States(3);
        meshContainer = new GameObject("MeshContainer").transform;
        meshContainer.parent = transform;
        meshContainer.localPosition = Vector3.zero;
        abdomen = new GameObject("Abdomen").transform;
        abdomen.parent = meshContainer;
        abdomen.localPosition = new Vector3(0f, 0.6f, -0.5f);
        navigateMeshTowardsPosition = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        base.Update();
        if (webTraps == null) webTraps = new List<SandSpiderWebTrap>();
        if (isEnemyDead || meshContainer == null) return;
        float dt = Time.deltaTime;
        if (spoolingPlayerBody && (spoolTimer -= dt) <= 0f)
        {
            spoolingPlayerBody = false;
            spooledPlayerBody = true;
        }
        if (currentlyHeldBody != null) currentlyHeldBody.transform.position = abdomen.position;
        if (currentBehaviourStateIndex > 2) return;
        if (navigateMeshTowardsPosition) meshContainerTarget = transform.position;
        Vector3 from = meshContainerPosition;
        meshContainerPosition = Vector3.Distance(from, meshContainerTarget) > 15f ? meshContainerTarget
            : Vector3.MoveTowards(from, meshContainerTarget, 8f * dt);
        averageVelocity = dt > 0f ? (meshContainerPosition - from) / dt : Vector3.zero;
        meshContainer.position = meshContainerPosition;
        if (!overrideSpiderLookRotation) meshContainerTargetRotation = transform.rotation;
        meshContainer.rotation = meshContainerTargetRotation;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void DoAIInterval()
    {
        base.DoAIInterval();
        if (isEnemyDead) return;
        PlayerControllerB p = EnemyStandIn.Nearest(this, 12f);
        switch (currentBehaviourStateIndex)
        {
            case 0:
                if (p != null) TriggerChaseWithPlayer(p);
                else if (webTraps != null && webTraps.Count < 3 && abdomen != null)
                    SpawnWebTrapServerRpc(abdomen.position + transform.right * 2f, abdomen.position - transform.right * 2f);
                break;
            case 1:
                if (!spoolingPlayerBody) { HangBodyFromCeiling(); SpiderHangBodyServerRpc(); }
                break;
            case 2:
                if (EnemyStandIn.Chase(this, 20f) == null) SwitchToBehaviourState(0);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerChaseWithPlayer(PlayerControllerB playerScript)
    {
        targetPlayer = playerScript;
        SwitchToBehaviourState(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnWebTrapServerRpc(Vector3 startPosition, Vector3 endPosition)
    {
        // In this stub the web is made right here on the calling instance as a plain new
        // GameObject, with no network message, whereas in the game a method with the ServerRpc
        // suffix is a Netcode RPC, which a client's call sends to the server to run there.
        if (webTraps == null) webTraps = new List<SandSpiderWebTrap>();
        var web = new GameObject("SpiderWeb" + webTraps.Count).AddComponent<SandSpiderWebTrap>();
        web.transform.position = startPosition;
        web.mainScript = this;
        web.startPosition = startPosition;
        web.endPosition = endPosition;
        webTraps.Add(web);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrabBody(DeadBodyInfo body)
    {
        if (body == null || currentlyHeldBody != null) return;
        currentlyHeldBody = body;
        spoolingPlayerBody = true;
        spoolTimer = 1.5f;
        SwitchToBehaviourState(1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrabBodyServerRpc(int playerId)
    {
        PlayerControllerB[] all = StartOfRound.Instance.allPlayerScripts;
        if (currentlyHeldBody == null && playerId >= 0 && playerId < all.Length) GrabBody(all[playerId].deadBody);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HangBodyFromCeiling()
    {
        if (currentlyHeldBody == null) return;
        currentlyHeldBody.transform.position = transform.position + Vector3.up * 3f;
        currentlyHeldBody = null;
        spoolingPlayerBody = false;
        if (currentBehaviourStateIndex == 1) SwitchToBehaviourState(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpiderHangBodyServerRpc()
    {
        // As with the other RPC-named methods here, this only runs locally in the stub, without
        // the Netcode send a ServerRpc does in the game.
        HangBodyFromCeiling();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncMeshContainerPositionClientRpc(Vector3 syncMeshPosition, Vector3 syncMeshRotation)
    {
        // The stub only stores the synced position and rotation, and nothing in this stub reads
        // them back.
        meshContainerServerPosition = syncMeshPosition;
        meshContainerServerRotation = syncMeshRotation;
    }
}
