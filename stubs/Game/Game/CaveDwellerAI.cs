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
public partial class CaveDwellerAI : EnemyAI
{
    public bool babyCrying;
    public BabyState babyState;
    public float changeOwnershipInterval;
    public bool chasingAfterLeap;
    public float checkIfTrappedInterval;
    public bool clickingMandibles;
    public float cooldownTime;
    [MethodImpl(MethodImplOptions.NoInlining)] public void DoFakeCryLocalClient(int clipIndex) { }
    public AudioClip[] fakeCrySFX;
    [MethodImpl(MethodImplOptions.NoInlining)] public void FinishKillAnimation(bool killedPlayer) { }
    public bool holdingBaby;
    public bool inKillAnimation;
    public bool inTransformingAnimation;
    public bool isFakingBabyVoice;
    public bool leaping;
    public float leapSpeed;
    public float leapTime;
    public float leapTimer;
    [MethodImpl(MethodImplOptions.NoInlining)] public void MakeFakeCryServerRpc(int clipIndex) { }
    public CaveDwellerPhysicsProp propScript;
    public float rockBabyTimer;
    public bool rolledOver;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ScareBabyServerRpc() { }
    public bool screaming;
    public float screamTime;
    public float screamTimer;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBabyCryingServerRpc(bool setCrying) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBabyRolledOverServerRpc(bool rolledOver, bool scared) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBabySittingServerRpc(bool setSitting) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetClickingMandiblesServerRpc() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetCryingLocalClient(bool setCrying) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetFakingBabyVoiceServerRpc(bool isFaking) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetRolledOverLocalClient(bool setRolledOver, bool scared) { }
    public bool sittingDown;
    public bool startedLeapingThisFrame;
    [MethodImpl(MethodImplOptions.NoInlining)] public void TransformIntoAdult() { }
}
