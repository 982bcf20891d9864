// Stand-in for the game's generated PlayerActions wrapper: its Movement map reads the actions of
// IngamePlayerSettings' PlayerInput (the game's own player actions).
using UnityEngine.InputSystem;

public partial class PlayerActions
{
    public InputActionAsset asset;

    public PlayerActions(InputActionAsset actions) { asset = actions; }

    public MovementActions Movement => new MovementActions(this);

    public struct MovementActions
    {
        private readonly PlayerActions wrapper;
        public MovementActions(PlayerActions wrapper) { this.wrapper = wrapper; }
        public InputAction Look => wrapper.asset.FindAction("Look");
        public InputAction Move => wrapper.asset.FindAction("Move");
    }
}
