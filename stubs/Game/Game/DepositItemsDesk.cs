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
public partial class DepositItemsDesk : NetworkBehaviour
{
    public bool attacking;
    [MethodImpl(MethodImplOptions.NoInlining)] public void AttackPlayersServerRpc() { }
    public CompanyMood currentMood;
    public bool doorOpen;
    public float grabObjectsTimer;
    public float grabObjectsWaitTime;
    public bool inGrabbingObjectsAnimation;
    public bool inSellingItemsAnimation;
    public List<GrabbableObject> itemsOnCounter;
    [MethodImpl(MethodImplOptions.NoInlining)] public void MakeWarningNoiseClientRpc() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void OpenShutDoorClientRpc(bool open) { }
    public float patienceLevel;
    public float timeSinceAttacking;
    public BoxCollider triggerCollider;
}
