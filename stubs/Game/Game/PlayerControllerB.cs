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
namespace GameNetcodeStuff
{
public partial class PlayerControllerB : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddBloodToBody() { }
    public float cameraUp;
    [MethodImpl(MethodImplOptions.NoInlining)] public void ChangeAudioListenerToObject(GameObject addToObject) { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void DamagePlayerFromOtherClientServerRpc(int damageAmount, Vector3 hitDirection, int playerWhoHit) { }
    public DeadBodyInfo deadBody;
    public bool disableMoveInput;
    [MethodImpl(MethodImplOptions.NoInlining)] public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default(Vector3), bool matchRotationOfParent = true) { }
    public int enemiesOnPerson;
    public Camera gameplayCamera;
    public int health;
    public EnemyAI inAnimationWithEnemy;
    public bool inShockingMinigame;
    public bool inSpecialInteractAnimation;
    public bool inTerminalMenu;
    public bool inVehicleAnimation;
    public bool isClimbingLadder;
    public bool isCrouching;
    public bool isInHangarShipRoom;
    public bool isInsideFactory;
    public bool isPlayerControlled;
    public bool isPlayerDead;
    public bool isTypingChat;
    public Vector2 moveInputVector;
    public Light nightVision;
    public float oldCameraUp;
    public PlayerActions playerActions;
    public ulong playerClientId;
    public StartOfRound playersManager;
    public string playerUsername;
    public float previousYRot;
    public QuickMenuManager quickMenuManager;
    public EnemyAI redirectToEnemy;
    public GameObject scratchesOnFace;
    public PlayerControllerB spectatedPlayerScript;
    public CharacterController thisController;
    public Transform thisPlayerBody;
    public SkinnedMeshRenderer thisPlayerModel;
    public SkinnedMeshRenderer thisPlayerModelArms;
    [MethodImpl(MethodImplOptions.NoInlining)] public void UpdatePlayerRotationServerRpc(short newRot, short newYRot) { }
}

}
