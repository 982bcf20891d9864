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
namespace UnityEngine.AI
{
public partial class NavMeshAgent : Behaviour
{
    public float acceleration { get; set; }
    public bool isOnNavMesh { get; set; }
    public bool isStopped { get; set; }
    public Vector3 nextPosition { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void ResetPath() { }
    public float speed { get; set; }
    public float stoppingDistance { get; set; }
    public bool updatePosition { get; set; }
    public bool updateRotation { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool Warp(Vector3 newPosition) { return default; }
}

public partial struct NavMeshHit
{
    public NavMeshHit() { }
}

}
