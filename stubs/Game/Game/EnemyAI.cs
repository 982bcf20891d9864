// Stand-in for the game's EnemyAI, the base of every enemy: Update runs DoAIInterval every AIIntervalTime
// seconds on the owner and counts the stun timer down; behaviour states, ownership, kills, the side of
// the facility wall, player targeting and touch work on this object's own state. The base AI walks
// to its destination or after its target player, and one with no AI of its own roams between the AI nodes.
// SetUpPrefab is the hook MoonLoader calls on each enemy type's prefab, after the common parts are on it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public partial class EnemyAI : NetworkBehaviour
{
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public AudioSource creatureSFX;
    public int currentBehaviourStateIndex;
    public int previousBehaviourStateIndex;
    public EnemyBehaviourState currentBehaviourState;
    public int currentOwnershipOnThisClient;
    public AISearchRoutine currentSearch;
    public bool daytimeEnemyLeaving;
    public Vector3 destination;
    public EnemyBehaviourState[] enemyBehaviourStates;
    public float enemySwimTimer;
    public EnemyType enemyType;
    public Transform eye;
    public float AIIntervalTime = 0.2f;
    public float updateDestinationInterval;
    public GameObject[] allAINodes;
    public bool inSpecialAnimation;
    public PlayerControllerB inSpecialAnimationWithPlayer;
    public bool isEnemyDead;
    public bool isInsidePlayerShip;
    public bool isOutside;
    public bool moveTowardsDestination;
    public bool movingTowardsTargetPlayer;
    public float openDoorSpeedMultiplier = 1f;
    public Vector3 prevDestination;
    public Vector3 serverPosition;
    public bool removedPowerLevel;
    public float stunNormalizedTimer;
    public PlayerControllerB targetPlayer;
    public float updatePositionThreshold = 1f;
    public bool useSecondaryAudiosOnAnimatedObjects;
    public bool ventAnimationFinished = true;
    private float roamTimer;

    public virtual void SetUpPrefab() { }

    public virtual void Start()
    {
        if (agent == null) agent = GetComponentInChildren<NavMeshAgent>();
        SetEnemyOutside(transform.position.y > -80f);
        if (enemyBehaviourStates != null && enemyBehaviourStates.Length > 0) currentBehaviourState = enemyBehaviourStates[0];
        serverPosition = transform.position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Update()
    {
        if (isEnemyDead) return;
        if (stunNormalizedTimer > 0f) stunNormalizedTimer = Mathf.Max(0f, stunNormalizedTimer - Time.deltaTime);
        if (enemyType != null && enemyType.isDaytimeEnemy && !daytimeEnemyLeaving) CheckTimeOfDayToLeave();
        if (IsSpawned && !IsOwner) return;
        updateDestinationInterval -= Time.deltaTime;
        if (updateDestinationInterval > 0f) return;
        updateDestinationInterval = AIIntervalTime;
        DoAIInterval();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DoAIInterval()
    {
        if (isEnemyDead || inSpecialAnimation || stunNormalizedTimer > 0f) return;
        if (movingTowardsTargetPlayer && targetPlayer != null) destination = targetPlayer.transform.position;
        if (moveTowardsDestination || movingTowardsTargetPlayer)
        {
            if (agent != null && agent.enabled && agent.isOnNavMesh) agent.SetDestination(destination);
        }
        else if (GetType().GetMethod(nameof(DoAIInterval)).DeclaringType == typeof(EnemyAI)) Roam();
        SyncPositionToClients();
    }

    // Every few seconds, off to an AI node within 20 m on its own side.
    private void Roam()
    {
        roamTimer -= AIIntervalTime;
        if (roamTimer > 0f || allAINodes == null || allAINodes.Length == 0 || agent == null || !agent.isOnNavMesh) return;
        roamTimer = 4f;
        var near = new List<GameObject>();
        foreach (GameObject n in allAINodes)
            if (n != null && Vector3.Distance(n.transform.position, transform.position) < 20f) near.Add(n);
        if (near.Count > 0) agent.SetDestination(near[Random.Range(0, near.Count)].transform.position);
    }

    /// <summary>
    /// In this stub the position is only recorded in serverPosition once it has moved past
    /// updatePositionThreshold. Nothing is sent to other clients, unlike the game, whose clients
    /// receive the enemy's position from here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SyncPositionToClients()
    {
        if (Vector3.Distance(serverPosition, transform.position) > updatePositionThreshold) serverPosition = transform.position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SwitchToBehaviourState(int stateIndex)
    {
        SwitchToBehaviourStateOnLocalClient(stateIndex);
        SwitchToBehaviourServerRpc(stateIndex);
    }

    public void SwitchToBehaviourStateOnLocalClient(int stateIndex)
    {
        if (currentBehaviourStateIndex != stateIndex) previousBehaviourStateIndex = currentBehaviourStateIndex;
        currentBehaviourStateIndex = stateIndex;
        if (enemyBehaviourStates != null && stateIndex >= 0 && stateIndex < enemyBehaviourStates.Length)
            currentBehaviourState = enemyBehaviourStates[stateIndex];
    }

    /// <summary>
    /// In this stub the ServerRpc calls the ClientRpc directly, so a state switch applies at once
    /// on this object only. With Netcode the first would run on the server and the second on every
    /// client.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SwitchToBehaviourServerRpc(int stateIndex)
    {
        SwitchToBehaviourClientRpc(stateIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SwitchToBehaviourClientRpc(int stateIndex)
    {
        if (stateIndex != currentBehaviourStateIndex) SwitchToBehaviourStateOnLocalClient(stateIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void ChangeOwnershipOfEnemy(ulong newOwnerClientId)
    {
        ChangeEnemyOwnerServerRpc(newOwnerClientId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void ChangeEnemyOwnerServerRpc(ulong clientId)
    {
        NetworkObject no = NetworkObject;
        if (no != null && no.OwnerClientId != clientId) no.ChangeOwnership(clientId);
        ChangeEnemyOwnerClientRpc((int)clientId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void ChangeEnemyOwnerClientRpc(int clientId)
    {
        NetworkManager m = NetworkManager.Singleton;
        currentOwnershipOnThisClient = clientId;
        if (m != null && (ulong)clientId != m.LocalClientId) moveTowardsDestination = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SetEnemyOutside(bool outside = false)
    {
        isOutside = outside;
        RoundManager r = RoundManager.Instance;
        if (r != null) allAINodes = outside ? r.outsideAINodes : r.insideAINodes;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool overrideShipCheck = false)
    {
        if (playerScript == null || !playerScript.isPlayerControlled || playerScript.isPlayerDead || playerScript.inAnimationWithEnemy != null) return false;
        if (cannotBeInShip && playerScript.isInHangarShipRoom) return false;
        return overrideInsideFactoryCheck || playerScript.isInsideFactory == !isOutside;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        PlayerControllerB p = other != null ? other.gameObject.GetComponent<PlayerControllerB>() : null;
        return p != null && p == GameNetworkManager.Instance.localPlayerController ? Touchable(p, inKillAnimation, overrideIsInsideFactoryCheck) : null;
    }

    // The checks above on the touching player's own game. Each game counts only its own player's touch, and the
    // stand-in runs Alice's and Bob's games in this one process: their touches are checked here and reach the
    // enemy through OnOtherPlayerTouch, past the host's plug-in patches (it drives nothing in their games).
    public PlayerControllerB Touchable(PlayerControllerB p, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        if (isEnemyDead || p == null || (!inKillAnimation && inSpecialAnimation) || stunNormalizedTimer > 0f) return null;
        return PlayerIsTargetable(p, false, overrideIsInsideFactoryCheck) ? p : null;
    }

    // A touch by a player other than the local one, as that player's game reports it (classes that catch by touch).
    public virtual void OnOtherPlayerTouch(PlayerControllerB p) { }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void OnCollideWithPlayer(Collider other) { }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0) { }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void StopSearch(AISearchRoutine search, bool clear = true)
    {
        if (search == null) return;
        search.inProgress = false;
        if (clear && currentSearch == search) currentSearch = null;
    }

    /// <summary>
    /// In this stub the kill happens at once on whichever client calls it, with no ownership check
    /// and nothing sent to the owner, unlike the game, whose owner runs the kill.
    /// </summary>
    public void KillEnemyOnOwnerClient(bool overrideDestroy = false)
    {
        KillEnemy(overrideDestroy);
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        if (isEnemyDead) return;
        isEnemyDead = true;
        inSpecialAnimation = false;
        targetPlayer = null;
        if (agent != null) agent.enabled = false;
        if (creatureAnimator != null) creatureAnimator.SetBool("Dead", true);
        if (destroy && RoundManager.Instance != null && NetworkObject != null) RoundManager.Instance.DespawnEnemyOnServer(NetworkObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void CheckTimeOfDayToLeave()
    {
        TimeOfDay t = TimeOfDay.Instance;
        if (t != null && enemyType != null && t.normalizedTimeOfDay > enemyType.normalizedTimeInDayToLeave) DaytimeEnemyLeave();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void DaytimeEnemyLeave()
    {
        daytimeEnemyLeaving = true;
    }

    public virtual void OnDestroy()
    {
        if (RoundManager.Instance != null && RoundManager.Instance.SpawnedEnemies != null) RoundManager.Instance.SpawnedEnemies.Remove(this);
    }
}
