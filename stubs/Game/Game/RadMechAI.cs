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
public partial class RadMechAI : EnemyAI
{
    public bool aimingGun;
    public float attemptGrabTimer;
    public bool attemptingGrab;
    public Transform centerPosition;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeBroadcastClipClientRpc(int clipIndex) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeFlightLandingPosition(Vector3 newLandingPosition) { }
    public bool disableWalking;
    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterFlight(Vector3 flyTo) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void EnterFlightClientRpc(Vector3 flyTo) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void FinishAttemptGrab() { }
    public bool finishingFlight;
    public Transform flyingModeEye;
    public Transform focusedThreatTransform;
    public bool hasLOS;
    public bool inFlyingMode;
    public bool inSky;
    public bool inTorchPlayerAnimation;
    public AudioSource LocalLRADAudio2;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetAimingGun(bool aiming) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetChargingForward(bool charging) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetHasLineOfSightClientRpc(bool hasLineOfSight) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetTargetToThreatClientRpc(NetworkObjectReference netObject, Vector3 lastSeenPos) { }
    public float shootCooldown;
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartGrabAttempt() { }
    public float stepMovementSpeed;
    public bool takingStep;
    public Threat targetedThreat;
    public Transform torsoContainer;
    public bool waitingToAttemptGrab;
}
