// Stand-in for the game's RoundManager: the moon being played (currentLevel), its AI nodes, nests and
// enemies. SpawnEnemyGameObject instantiates the enemy type's prefab, spawns its NetworkObject and counts
// its power; DespawnEnemyOnServer despawns and destroys an enemy; GetNavMeshPosition finds the nearest
// walkable point; FlickerLights flickers the facility's lights (flickerCount counts them).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.HighDefinition;

public partial class RoundManager : NetworkBehaviour
{
    public bool cannotSpawnMoreInsideEnemies;
    public float currentDaytimeEnemyPower;
    public float currentEnemyPower;
    public float currentOutsideEnemyPower;
    public SelectableLevel currentLevel;
    public List<EnemyAINestSpawnObject> enemyNestSpawnObjects = new List<EnemyAINestSpawnObject>();
    public bool GotNavMeshPositionResult;
    public LocalVolumetricFog indoorFog;
    public GameObject[] insideAINodes = new GameObject[0];
    public GameObject[] outsideAINodes = new GameObject[0];
    public static RoundManager Instance;
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public List<SpawnableEnemyWithRarity> WeedEnemies = new List<SpawnableEnemyWithRarity>();
    public bool weedsToday;
    public int flickerCount;

    private void Awake() { Instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        if (enemyType == null) enemyType = currentLevel.Enemies[enemyNumber].enemyType;
        GameObject go = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.Euler(0f, yRot, 0f));
        NetworkObject no = go.GetComponentInChildren<NetworkObject>();
        no.Spawn(true);
        EnemyAI ai = go.GetComponent<EnemyAI>();
        SpawnedEnemies.Add(ai);
        if (enemyType.isDaytimeEnemy) currentDaytimeEnemyPower += enemyType.PowerLevel;
        else if (enemyType.isOutsideEnemy) currentOutsideEnemyPower += enemyType.PowerLevel;
        else currentEnemyPower += enemyType.PowerLevel;
        return no;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnEnemyOnServer(NetworkObject enemyNetworkObject)
    {
        if (enemyNetworkObject == null) return;
        EnemyAI ai = enemyNetworkObject.GetComponent<EnemyAI>();
        if (ai != null) SpawnedEnemies.Remove(ai);
        enemyNetworkObject.Despawn(true);
    }

    // The main entrance (entranceId 0) on the outside or the inside: where one stands at it, or the door itself.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsideEntrance = false)
    {
        foreach (EntranceTeleport e in FindObjectsOfType<EntranceTeleport>())
            if (e.entranceId == 0 && e.isEntranceToBuilding == getOutsideEntrance)
                return getTeleportPosition && e.entrancePoint != null ? e.entrancePoint.position : e.transform.position;
        return Vector3.zero;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FlickerLights(bool flickerFlashlights = false, bool disableFlashlights = false)
    {
        // This stub's FlickerLights ignores both flags and changes no light; it only counts its
        // calls in flickerCount, whereas the game's own method makes the facility lights flicker.
        flickerCount++;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default(NavMeshHit), float sampleRadius = 5, int areaMask = -1)
    {
        GotNavMeshPositionResult = NavMesh.SamplePosition(pos, out navMeshHit, sampleRadius, areaMask);
        return GotNavMeshPositionResult ? navMeshHit.position : pos;
    }

    // Puts the nests in the order the server sent.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncNestSpawnObjectsOrderServerRpc(NetworkObjectReference[] nestObjects)
    {
        var order = new List<EnemyAINestSpawnObject>();
        foreach (NetworkObjectReference r in nestObjects)
            if (r.TryGet(out NetworkObject no) && no.GetComponent<EnemyAINestSpawnObject>() is EnemyAINestSpawnObject n) order.Add(n);
        foreach (EnemyAINestSpawnObject n in enemyNestSpawnObjects)
            if (!order.Contains(n)) order.Add(n);
        enemyNestSpawnObjects = order;
    }
}
