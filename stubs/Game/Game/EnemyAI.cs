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
public partial class EnemyAI : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void Update() { }
    public NavMeshAgent agent;
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void ChangeEnemyOwnerClientRpc(int clientId) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void ChangeEnemyOwnerServerRpc(ulong clientId) { }
    public Animator creatureAnimator;
    public AudioSource creatureSFX;
    public int currentBehaviourStateIndex;
    public int currentOwnershipOnThisClient;
    public AISearchRoutine currentSearch;
    public bool daytimeEnemyLeaving;
    public Vector3 destination;
    public EnemyBehaviourState[] enemyBehaviourStates;
    public float enemySwimTimer;
    public EnemyType enemyType;
    public Transform eye;
    public bool inSpecialAnimation;
    public PlayerControllerB inSpecialAnimationWithPlayer;
    public bool isEnemyDead;
    public bool isInsidePlayerShip;
    public bool isOutside;
    public bool moveTowardsDestination;
    public bool movingTowardsTargetPlayer;
    public float openDoorSpeedMultiplier;
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false, bool overrideShipCheck = false) { return default; }
    public Vector3 prevDestination;
    public bool removedPowerLevel;
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SetEnemyOutside(bool outside = false) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void StopSearch(AISearchRoutine search, bool clear = true) { }
    public float stunNormalizedTimer;
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SwitchToBehaviourClientRpc(int stateIndex) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SwitchToBehaviourState(int stateIndex) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public virtual void SyncPositionToClients() { }
    public PlayerControllerB targetPlayer;
    public float updatePositionThreshold;
    public bool useSecondaryAudiosOnAnimatedObjects;
    public bool ventAnimationFinished;
}
