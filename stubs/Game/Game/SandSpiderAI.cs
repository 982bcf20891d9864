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
public partial class SandSpiderAI : EnemyAI
{
    public Transform abdomen;
    public Vector3 averageVelocity;
    public DeadBodyInfo currentlyHeldBody;
    [MethodImpl(MethodImplOptions.NoInlining)] public void GrabBody(DeadBodyInfo body) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void GrabBodyServerRpc(int playerId) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void HangBodyFromCeiling() { }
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
    [MethodImpl(MethodImplOptions.NoInlining)] public void SpawnWebTrapServerRpc(Vector3 startPosition, Vector3 endPosition) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SpiderHangBodyServerRpc() { }
    public bool spooledPlayerBody;
    public bool spoolingPlayerBody;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SyncMeshContainerPositionClientRpc(Vector3 syncMeshPosition, Vector3 syncMeshRotation) { }
    public List<SandSpiderWebTrap> webTraps;
}
