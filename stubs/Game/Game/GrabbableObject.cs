// Stand-in for the game's GrabbableObject, an item (scrap, a body): who holds it.
using Unity.Netcode;
using GameNetcodeStuff;
public partial class GrabbableObject : NetworkBehaviour
{
    public bool deactivated;
    public bool grabbableToEnemies;
    public bool heldByPlayerOnServer;
    public bool isHeld;
    public bool isHeldByEnemy;
    public bool isPocketed;
    public PlayerControllerB playerHeldBy;
}
