// Stand-in for the game's EnemyAICollisionDetect, the trigger collider of an enemy: each frame a player's
// collider touching it is handed to the enemy's OnCollideWithPlayer (another player's also to OnOtherPlayerTouch).
using GameNetcodeStuff;
using UnityEngine;

public partial class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
    public float radius = 1f;

    private void Update()
    {
        if (mainScript == null || mainScript.isEnemyDead) return;
        foreach (Collider c in Physics.OverlapSphere(transform.position + Vector3.up, radius, 1 << 3, QueryTriggerInteraction.Collide))
        {
            mainScript.OnCollideWithPlayer(c);
            // Another player's touch, as that player's own game reports it (see EnemyAI.Touchable).
            PlayerControllerB p = c.GetComponent<PlayerControllerB>();
            if (p != null && p != GameNetworkManager.Instance.localPlayerController) mainScript.OnOtherPlayerTouch(p);
        }
    }
}
