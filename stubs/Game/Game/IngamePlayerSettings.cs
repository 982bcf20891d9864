// Stand-in for the game's IngamePlayerSettings: the player's settings (look sensitivity, invert Y, mic on),
// the Dissonance comms object and the PlayerInput whose actions are the game's player actions:
// Move (WASD), Look (mouse delta), Jump (space), Sprint (left shift), Crouch (left ctrl), Interact (e),
// VoiceButton (t), ActivateItem (left button), Discard (g). MakeActions builds them.
using Dissonance;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class IngamePlayerSettings : MonoBehaviour
{
    public DissonanceComms comms;
    public static IngamePlayerSettings Instance;
    public Settings settings = new Settings();
    public PlayerInput playerInput;

    public class Settings
    {
        public bool invertYAxis;
        public float lookSensitivity = 10f;
        public bool micEnabled = true;
    }

    private void Awake() { Instance = this; }

    public static InputActionAsset MakeActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap m = asset.AddActionMap("Movement");
        m.AddAction("Move", InputActionType.Value).AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        m.AddAction("Look", InputActionType.Value, "<Mouse>/delta");
        m.AddAction("Jump", InputActionType.Button, "<Keyboard>/space");
        m.AddAction("Sprint", InputActionType.Button, "<Keyboard>/leftShift");
        m.AddAction("Crouch", InputActionType.Button, "<Keyboard>/leftCtrl");
        m.AddAction("Interact", InputActionType.Button, "<Keyboard>/e");
        m.AddAction("VoiceButton", InputActionType.Button, "<Keyboard>/t");
        m.AddAction("ActivateItem", InputActionType.Button, "<Mouse>/leftButton");
        m.AddAction("Discard", InputActionType.Button, "<Keyboard>/g");
        return asset;
    }
}
