// Stand-in for the game's DeadBodyInfo, a dead player's ragdoll: Make leaves one where the player died,
// with eleven body parts (Rigidbodies on the PlayerRagdoll layer; 0 the neck, 6 the chest) and a
// grabbable body object.
using GameNetcodeStuff;
using UnityEngine;

public partial class DeadBodyInfo : MonoBehaviour
{
    public Rigidbody[] bodyParts;
    public bool deactivated;
    public GrabbableObject grabBodyObject;
    public bool isInShip;
    public PlayerControllerB playerScript;

    public static DeadBodyInfo Make(PlayerControllerB player, Vector3 velocity)
    {
        var go = new GameObject(player.playerUsername + " body");
        go.layer = 20;
        go.transform.position = player.transform.position;
        go.transform.rotation = player.transform.rotation;
        DeadBodyInfo body = go.AddComponent<DeadBodyInfo>();
        body.playerScript = player;
        body.isInShip = player.isInHangarShipRoom;
        body.bodyParts = new Rigidbody[11];
        for (int i = 0; i < 11; i++)
        {
            var part = new GameObject("part" + i);
            part.layer = 20;
            part.transform.SetParent(go.transform, false);
            part.transform.localPosition = new Vector3(0f, 0.2f, 1.8f - i * 0.15f);
            body.bodyParts[i] = part.AddComponent<Rigidbody>();
            body.bodyParts[i].velocity = velocity;
        }
        body.grabBodyObject = go.AddComponent<GrabbableObject>();
        body.grabBodyObject.grabbableToEnemies = true;
        return body;
    }
}
