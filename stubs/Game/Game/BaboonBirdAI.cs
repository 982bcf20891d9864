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
public partial class BaboonBirdAI : EnemyAI
{
    public int aggressiveMode;
    public bool doingKillAnimation;
    [MethodImpl(MethodImplOptions.NoInlining)] public void DropHeldItemAndSync(bool dropOnGround) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void EnemyGetUpServerRpc() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void GrabItemAndSync(NetworkObject item) { }
    public GrabbableObject heldScrap;
    [MethodImpl(MethodImplOptions.NoInlining)] public void LeaveScoutingGroupServerRpc() { }
    public float miscAnimationTimer;
    public AISearchRoutine scoutingSearchRoutine;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetAggressiveMode(int mode) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StabPlayerDeathAnimServerRpc(int playerObject) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartMiscAnimation(int anim) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopFocusingThreat() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopKillAnimation() { }
}
