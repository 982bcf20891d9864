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
public partial class FlowerSnakeEnemy : EnemyAI
{
    public float clingingPlayerFlapInterval;
    public PlayerControllerB clingingToPlayer;
    public int clingPosition;
    public bool fallingFromLeap;
    public float flapIntervalTimeOffset;
    public bool leaping;
    [MethodImpl(MethodImplOptions.NoInlining)] public void MakeChuckleClientRpc() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetFlappingClientRpc(bool isMainSnake) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetFlappingLocalClient(bool isMainSnake, bool setFlapping) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartLeapClientRpc(Vector3 leapDirection) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StartLeapOnLocalClient(Vector3 leapDirection) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopClingingClientRpc(int playerId) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopClingingOnLocalClient(bool isMainSnake) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopLeapOnLocalClient(bool landOnGround, Vector3 overrideLandPosition = default(Vector3)) { }
}
