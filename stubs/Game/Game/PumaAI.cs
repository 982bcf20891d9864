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
public partial class PumaAI : EnemyAI
{
    public static List<GameObject> AllTreeNodes;
    public AudioSource attackSFX;
    public AudioSource attackSFXFaraway;
    [MethodImpl(MethodImplOptions.NoInlining)] public void CalculateAnimationDirection(float maxValue) { }
    public Vector3 clingIdlePosition;
    public bool clingingToTree;
    public GameObject EndTargetTree;
    public static List<GameObject> excludeTrees;
    public List<GameObject> excludeTreesTemporarily;
    public int excludeTreesTemporarilyTime;
    public bool hidingQuickly;
    public bool leapAnimationB;
    public int leapAttempts;
    public Vector3 leapFromPosition;
    public List<PlayerControllerB> nearPlayers;
    public float pingAttentionTimer;
    public Vector3 previousPosition;
    [MethodImpl(MethodImplOptions.NoInlining)] public void PumaDamagePlayerRpc(int playerId) { }
    public AudioClip pumaRunSFX;
    [MethodImpl(MethodImplOptions.NoInlining)] public void RemoveCurrentStalkNode() { }
    public float scaredMeter;
    public bool scratching;
    public bool sentTreeClimbRPC;
    public bool stalkingCharge;
    public bool stalkingFrozen;
    public bool stalkingFrozenAnim;
    public bool startedScreamingInAttack;
    [MethodImpl(MethodImplOptions.NoInlining)] public bool StartLeapToTree(bool fromServer) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartLeapToTreeRpc(Vector3 leapFromPosition, Vector3 clingIdlePosition, Quaternion treeClingRotation, bool leapAnimationB) { }
    public bool startled;
    public float startledTimer;
    [MethodImpl(MethodImplOptions.NoInlining)] public bool StartTreeClimbOnLocalClient() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartTreeClimbRpc(Vector3 treeBottomPosition, Vector3 treeTopPosition, Quaternion treeClingRotation) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool StartTreeDropOnLocalClient(bool fromServer) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartTreeDropRpc(Vector3 clingIdlePosition, Vector3 leapFromPosition, Quaternion treeClingRotation, bool fromServer) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SyncHidingQuicklyRpc(bool hiding) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SyncStalkingFrozenRpc(bool frozen) { }
    public GameObject TargetTree;
    public float timeAtLastDrop;
    public float timeSpentAttacking;
    public Vector3 treeBottomPosition;
    public Quaternion treeClingRotation;
    public TreeState treeState;
    public Vector3 treeTopPosition;
    [MethodImpl(MethodImplOptions.NoInlining)] public override void Update() { }
}
