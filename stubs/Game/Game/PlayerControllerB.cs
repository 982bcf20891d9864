// Stand-in for the game's PlayerControllerB, one player: its body (CharacterController), camera, voice and
// health. The local player's Update reads the game's Move/Sprint actions into moveInputVector (zero while
// disableMoveInput, typing, in the terminal or the quick menu), calls PlayerLookInput and
// SetFaceUnderwaterFilters, then walks by moveInputVector with gravity. The action callbacks call the input
// handlers (Jump_performed etc.). Damage, death (with a DeadBodyInfo), line of sight, the audio listener,
// held items and the rotation RPC work on this object's own state.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff
{
public partial class PlayerControllerB : NetworkBehaviour
{
    public float cameraUp;
    public float oldCameraUp;
    public float previousYRot;
    public short sentCameraUp, sentYRot;
    public DeadBodyInfo deadBody;
    public bool disableMoveInput;
    public bool disableLookInput;
    public int enemiesOnPerson;
    public Camera gameplayCamera;
    public AudioSource currentVoiceChatAudioSource;
    public int health = 100;
    public EnemyAI inAnimationWithEnemy;
    public bool inShockingMinigame;
    public bool inSpecialInteractAnimation;
    public bool inTerminalMenu;
    public bool inVehicleAnimation;
    public bool isClimbingLadder;
    public bool isCrouching;
    public bool isSprinting;
    public bool isJumping;
    public bool activatingItem;
    public float lastLookInput;
    public bool isInHangarShipRoom;
    public bool isInsideFactory;
    public bool isPlayerControlled;
    public bool isPlayerDead;
    public bool isTypingChat;
    public Vector2 moveInputVector;
    public float movementSpeed = 4.6f;
    public float fallValue;
    public Light nightVision;
    public PlayerActions playerActions;
    public ulong playerClientId;
    public StartOfRound playersManager;
    public string playerUsername;
    public QuickMenuManager quickMenuManager;
    public EnemyAI redirectToEnemy;
    public GameObject scratchesOnFace;
    public PlayerControllerB spectatedPlayerScript;
    public CharacterController thisController;
    public Transform thisPlayerBody;
    public SkinnedMeshRenderer thisPlayerModel;
    public SkinnedMeshRenderer thisPlayerModelArms;
    public GrabbableObject currentlyHeldObjectServer;
    private InputActionAsset subscribed;

    private bool Local => GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController == this;
    private bool CanAct => Local && isPlayerControlled && !isPlayerDead && !inTerminalMenu && !isTypingChat
        && (quickMenuManager == null || !quickMenuManager.isMenuOpen);
    private InputAction Action(string name) => playerActions != null ? playerActions.asset.FindAction(name) : null;

    private void Start()
    {
        IngamePlayerSettings s = IngamePlayerSettings.Instance;
        if (s == null || s.playerInput == null || s.playerInput.actions == null) return;
        subscribed = s.playerInput.actions;
        if (playerActions == null) playerActions = new PlayerActions(subscribed);
        Hook(true);
    }

    private void OnDestroy() { if (subscribed != null) Hook(false); }

    private void Hook(bool on)
    {
        InputActionAsset a = subscribed;
        void Do(string name, System.Action<InputAction.CallbackContext> performed, System.Action<InputAction.CallbackContext> canceled = null)
        {
            InputAction act = a.FindAction(name);
            if (act == null) return;
            if (on) { act.performed += performed; if (canceled != null) act.canceled += canceled; }
            else { act.performed -= performed; if (canceled != null) act.canceled -= canceled; }
        }
        Do("Jump", Jump_performed);
        Do("Crouch", Crouch_performed);
        Do("Interact", Interact_performed);
        Do("Look", Look_performed);
        Do("ActivateItem", ActivateItem_performed, ActivateItem_canceled);
        Do("Discard", Discard_performed);
    }

    private void Update()
    {
        if (!isPlayerControlled || isPlayerDead) return;
        isInsideFactory = transform.position.y < -80f;
        StartOfRound r = StartOfRound.Instance;
        isInHangarShipRoom = r != null && r.shipInnerRoomBounds != null && r.shipInnerRoomBounds.bounds.Contains(transform.position);
        if (!Local) return;
        bool input = CanAct && !disableMoveInput && !inSpecialInteractAnimation;
        InputAction move = Action("Move"), sprint = Action("Sprint");
        moveInputVector = input && move != null ? move.ReadValue<Vector2>() : Vector2.zero;
        isSprinting = input && sprint != null && sprint.IsPressed();
        if (!disableLookInput) PlayerLookInput();
        SetFaceUnderwaterFilters();
        if (thisController == null || !thisController.enabled) return;
        if (thisController.isGrounded && fallValue < 0f) { fallValue = -7f; isJumping = false; }
        else fallValue = Mathf.Max(fallValue - 38f * Time.deltaTime, -80f);
        float speed = movementSpeed * (isSprinting ? 2.25f : 1f) * (isCrouching ? 0.5f : 1f);
        Vector3 walk = (transform.right * moveInputVector.x + transform.forward * moveInputVector.y) * speed;
        thisController.Move((walk + Vector3.up * fallValue) * Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        RoundManager rm = RoundManager.Instance;
        if (Local && rm != null && rm.indoorFog != null) rm.indoorFog.enabled = isInsideFactory;
        if (!Local || !isPlayerDead || spectatedPlayerScript == null || playersManager == null || playersManager.spectateCamera == null) return;
        Transform sp = spectatedPlayerScript.transform;
        playersManager.spectateCamera.transform.position = sp.position + Vector3.up * 3f - sp.forward * 4f;
        playersManager.spectateCamera.transform.LookAt(sp.position + Vector3.up * 1.5f);
    }

    // The mouse turns the body left and right and the camera up and down.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerLookInput()
    {
        InputAction look = Action("Look");
        if (look == null || !CanAct || inSpecialInteractAnimation) return;
        IngamePlayerSettings.Settings s = IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.settings : null;
        Vector2 d = look.ReadValue<Vector2>() * 0.008f * (s != null ? s.lookSensitivity : 10f);
        if (s != null && s.invertYAxis) d.y = -d.y;
        transform.Rotate(0f, d.x, 0f);
        cameraUp = Mathf.Clamp(cameraUp - d.y, -80f, 60f);
        if (gameplayCamera != null) gameplayCamera.transform.localEulerAngles = new Vector3(cameraUp, 0f, 0f);
    }

    /// <summary>
    /// In this stub the method does nothing, so Update's call to it each frame has no effect here.
    /// In the game it switches the underwater screen and sound effects on or off depending on
    /// whether the player's head is under water.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFaceUnderwaterFilters() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Jump_performed(InputAction.CallbackContext context)
    {
        if (!CanAct || disableMoveInput || isJumping || thisController == null || !thisController.isGrounded) return;
        isJumping = true;
        fallValue = 13f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Crouch_performed(InputAction.CallbackContext context)
    {
        if (CanAct && !disableMoveInput) isCrouching = !isCrouching;
    }

    // Uses the entrance or the door within reach in front of the camera.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Interact_performed(InputAction.CallbackContext context)
    {
        if (!CanAct || inSpecialInteractAnimation) return;
        foreach (EntranceTeleport e in FindObjectsOfType<EntranceTeleport>())
            if (e.entrancePoint != null && Vector3.Distance(e.entrancePoint.position, transform.position) < 2.5f)
            {
                e.TeleportPlayer();
                return;
            }
        foreach (DoorLock d in FindObjectsOfType<DoorLock>())
            if (Vector3.Distance(d.transform.position, transform.position) < 2.5f)
            {
                d.OpenOrCloseDoor(this);
                return;
            }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Look_performed(InputAction.CallbackContext context) { if (CanAct) lastLookInput = Time.time; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ActivateItem_performed(InputAction.CallbackContext context) { if (CanAct && currentlyHeldObjectServer != null) activatingItem = true; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ActivateItem_canceled(InputAction.CallbackContext context) { activatingItem = false; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Discard_performed(InputAction.CallbackContext context) { if (CanAct) DiscardHeldObject(); }

    // The handlers for the game's other actions, which these stand-in players have nothing for.
    [MethodImpl(MethodImplOptions.NoInlining)] private void InspectItem_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void ItemSecondaryUse_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void ItemTertiaryUse_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void QEItemInteract_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void ScrollMouse_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void UseUtilitySlot_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void OpenMenu_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void Emote1_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void Emote2_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void SetFreeCamera_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void SpeedCheat_performed(InputAction.CallbackContext context) { }
    [MethodImpl(MethodImplOptions.NoInlining)] private void ClickHoldInteraction(InputAction.CallbackContext context) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60, float proximityAwareness = -1f, int layerMask = -1)
    {
        if (gameplayCamera == null) return false;
        Vector3 eye = gameplayCamera.transform.position, to = pos - eye;
        if (to.magnitude > range) return false;
        if (to.magnitude >= proximityAwareness && Vector3.Angle(gameplayCamera.transform.forward, to) > width) return false;
        int mask = layerMask != -1 ? layerMask : StartOfRound.Instance.collidersAndRoomMaskAndDefault;
        return !Physics.Linecast(eye, pos, mask, QueryTriggerInteraction.Ignore);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeAudioListenerToObject(GameObject addToObject)
    {
        AudioListener l = StartOfRound.Instance != null ? StartOfRound.Instance.audioListener : null;
        if (l == null || addToObject == null) return;
        l.transform.SetParent(addToObject.transform, false);
        l.transform.localPosition = Vector3.zero;
        l.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// In this stub hasDamageSFX and callRPC are ignored and only health changes. The game's
    /// DamagePlayer uses them to play the hurt sound and to send the damage to the other clients.
    /// </summary>
    public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true)
    {
        if (isPlayerDead || !isPlayerControlled) return;
        health = Mathf.Max(0, health - damageNumber);
        if (health <= 0) KillPlayer(Vector3.zero);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamagePlayerFromOtherClientServerRpc(int damageAmount, Vector3 hitDirection, int playerWhoHit)
    {
        DamagePlayer(damageAmount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddBloodToBody()
    {
        if (scratchesOnFace != null) scratchesOnFace.SetActive(true);
    }

    // Dies: the body is left where the player stood and the local player spectates a living one.
    public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true)
    {
        if (isPlayerDead) return;
        DiscardHeldObject();
        isPlayerDead = true;
        isPlayerControlled = false;
        health = 0;
        if (thisController != null) thisController.enabled = false;
        if (inAnimationWithEnemy != null) inAnimationWithEnemy = null;
        if (spawnBody) deadBody = DeadBodyInfo.Make(this, bodyVelocity);
        if (playersManager != null) playersManager.livingPlayers = Mathf.Max(0, playersManager.livingPlayers - 1);
        if (!Local || playersManager == null) return;
        foreach (PlayerControllerB p in playersManager.allPlayerScripts)
            if (p != null && p.isPlayerControlled && !p.isPlayerDead) { spectatedPlayerScript = p; break; }
        ChangeAudioListenerToObject(playersManager.spectateCamera.gameObject);
        playersManager.SwitchCamera(playersManager.spectateCamera);
    }

    // Drops what the player holds at its feet.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default(Vector3), bool matchRotationOfParent = true)
    {
        foreach (GrabbableObject g in FindObjectsOfType<GrabbableObject>())
        {
            if (g.playerHeldBy != this || !g.isHeld) continue;
            if (g is CaveDwellerPhysicsProp baby) { baby.Drop(); continue; }
            g.isHeld = false;
            g.heldByPlayerOnServer = false;
            g.playerHeldBy = null;
            g.transform.SetParent(parentObjectTo != null ? parentObjectTo.transform : null, true);
            g.transform.position = placeObject ? placePosition : transform.position + transform.forward * 0.5f;
        }
        currentlyHeldObjectServer = null;
        activatingItem = false;
    }

    // The host sends the others this player's look angle and facing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlayerRotationServerRpc(short newRot, short newYRot)
    {
        sentCameraUp = newRot;
        sentYRot = newYRot;
    }
}
}
