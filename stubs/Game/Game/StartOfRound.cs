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
public partial class StartOfRound : NetworkBehaviour
{
    public Camera activeCamera;
    public PlayerControllerB[] allPlayerScripts;
    public AudioListener audioListener;
    public int collidersAndRoomMask;
    public int collidersAndRoomMaskAndDefault;
    public int connectedPlayersAmount;
    public bool hangarDoorsClosed;
    public static StartOfRound Instance;
    public SelectableLevel[] levels;
    public int livingPlayers;
    public ManualCameraRenderer mapScreen;
    public bool newGameIsLoading;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetOcclusionCullerToPosition(Vector3 setPosition) { }
    public Collider shipInnerRoomBounds;
    public Camera spectateCamera;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SwitchCamera(Camera newCamera) { }
    public int walkableSurfacesMask;
}
