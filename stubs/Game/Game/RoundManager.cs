using System;
using System.Collections;
using System.Collections.Generic;
using Dissonance;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Unity.Netcode;
using GameNetcodeStuff;
using NAudio.Wave;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Dissonance.Audio.Capture;
public partial class RoundManager : NetworkBehaviour
{
    public bool cannotSpawnMoreInsideEnemies;
    public float currentDaytimeEnemyPower;
    public float currentEnemyPower;
    public SelectableLevel currentLevel;
    public float currentOutsideEnemyPower;
    [MethodImpl(MethodImplOptions.NoInlining)] public void DespawnEnemyOnServer(NetworkObject enemyNetworkObject) { }
    public List<EnemyAINestSpawnObject> enemyNestSpawnObjects;
    [MethodImpl(MethodImplOptions.NoInlining)] public static Vector3 FindMainEntrancePosition(bool getTeleportPosition = false, bool getOutsideEntrance = false) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void FlickerLights(bool flickerFlashlights = false, bool disableFlashlights = false) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public Vector3 GetNavMeshPosition(Vector3 pos, NavMeshHit navMeshHit = default(NavMeshHit), float sampleRadius = 5, int areaMask = -1) { return default; }
    public bool GotNavMeshPositionResult;
    public LocalVolumetricFog indoorFog;
    public GameObject[] insideAINodes;
    public static RoundManager Instance;
    public GameObject[] outsideAINodes;
    public List<EnemyAI> SpawnedEnemies;
    [MethodImpl(MethodImplOptions.NoInlining)] public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SyncNestSpawnObjectsOrderServerRpc(NetworkObjectReference[] nestObjects) { }
    public List<SpawnableEnemyWithRarity> WeedEnemies;
}
