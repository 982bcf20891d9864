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
namespace Unity.Netcode
{
public partial class NetworkBehaviour : MonoBehaviour
{
    public bool IsOwner { get; set; }
    public bool IsServer { get; set; }
    public bool IsSpawned { get; set; }
    public NetworkObject NetworkObject { get; set; }
}

public partial class NetworkManager : MonoBehaviour
{
    public bool IsConnectedClient { get; set; }
    public ulong LocalClientId { get; set; }
    public static NetworkManager Singleton { get; }
}

public partial class NetworkObject : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void Despawn(bool destroy = true) { }
    public bool IsSpawned { get; set; }
    public ulong OwnerClientId { get; set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Spawn(bool destroyWithScene = false) { }
}

public partial struct NetworkObjectReference
{
    public static implicit operator NetworkObjectReference(NetworkObject networkObject) => default;
    [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null) { networkObject = default; return default; }
}

}
