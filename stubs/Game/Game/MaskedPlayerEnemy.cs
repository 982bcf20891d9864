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
public partial class MaskedPlayerEnemy : EnemyAI
{
    public bool crouching;
    public bool inKillAnimation;
    [MethodImpl(MethodImplOptions.NoInlining)] public void KillPlayerAnimationServerRpc(int playerObjectId) { }
    public float lookAtPositionTimer;
    public Vector3 mainEntrancePosition;
    public bool running;
    public AISearchRoutine searchForPlayers;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetCrouchingServerRpc(bool setOut) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetHandsOutServerRpc(bool setOut) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetRunningServerRpc(bool setRunning) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopLookingAtTransformServerRpc() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void TeleportMaskedEnemyAndSync(Vector3 pos, bool setOutside) { }
}
