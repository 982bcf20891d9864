// Stand-in for the game's StartOfRound: the round's players (allPlayerScripts), cameras, the ship and the
// layer masks. Update counts the living and connected players, places the other players' voices in space
// and keeps the occlusion culler with the camera; SwitchCamera makes a camera the active one.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public partial class StartOfRound : Unity.Netcode.NetworkBehaviour
{
    public Camera activeCamera;
    public PlayerControllerB[] allPlayerScripts;
    public AudioListener audioListener;
    public int collidersAndRoomMask;
    public int collidersAndRoomMaskAndDefault;
    public int connectedPlayersAmount;
    public bool hangarDoorsClosed;
    public bool shipHasLanded;
    public bool inShipPhase = true;
    public static StartOfRound Instance;
    public SelectableLevel[] levels;
    public SelectableLevel currentLevel;
    public int livingPlayers;
    public ManualCameraRenderer mapScreen;
    public bool newGameIsLoading;
    public Transform occlusionCuller;
    public Collider shipInnerRoomBounds;
    public Camera spectateCamera;
    public int walkableSurfacesMask;

    private void Awake() { Instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (allPlayerScripts == null) return;
        int living = 0, connected = 0;
        PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        foreach (PlayerControllerB p in allPlayerScripts)
        {
            if (p == null) continue;
            if (p.isPlayerControlled || p.isPlayerDead) connected++;
            if (p.isPlayerControlled && !p.isPlayerDead) living++;
            if (p != local && p.currentVoiceChatAudioSource != null)
                p.currentVoiceChatAudioSource.spatialBlend = p.isPlayerDead ? 0f : 1f;
        }
        livingPlayers = living;
        connectedPlayersAmount = connected - 1;
        UpdateOcclusionCuller();
    }

    // Inside the facility the culler sits at the camera; outside, below the map screen's camera.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateOcclusionCuller()
    {
        PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (local == null || activeCamera == null) return;
        if (local.isInsideFactory) SetOcclusionCullerToPosition(activeCamera.transform.position);
        else if (mapScreen != null && mapScreen.mapCamera != null)
            SetOcclusionCullerToPosition(mapScreen.mapCamera.transform.position + new Vector3(0f, -3.636f, 0f));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOcclusionCullerToPosition(Vector3 setPosition)
    {
        if (occlusionCuller != null) occlusionCuller.position = setPosition;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchCamera(Camera newCamera)
    {
        if (newCamera == null) return;
        if (activeCamera != null && activeCamera != newCamera) activeCamera.enabled = false;
        newCamera.enabled = true;
        activeCamera = newCamera;
    }
}
