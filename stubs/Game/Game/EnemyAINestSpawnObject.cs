// Stand-in for the game's EnemyAINestSpawnObject, a nest on the moon that an enemy type spawns from.
using UnityEngine;
public partial class EnemyAINestSpawnObject : MonoBehaviour
{
    public EnemyType enemyType;
}
