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
public partial class NutcrackerEnemyAI : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void AimGunServerRpc(Vector3 targetPos) { }
    public bool aimingGun;
    public ShotgunItem gun;
    public int lastPlayerSeenMoving;
    public bool lostPlayerInChase;
    public bool reloadingGun;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetLostPlayerInChaseServerRpc(bool lostPlayer) { }
    public float speedWhileAiming;
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopInspection() { }
    public float timeSinceFiringGun;
    public float timeSinceInspecting;
    public float timeSinceSeeingTarget;
}
