// Stand-in for the game's EnemyType: an enemy's name, prefab, power and spawning rules (MoonLoader makes them).
using UnityEngine;
public partial class EnemyType : ScriptableObject
{
    public AudioClip[] audioClips;
    public string enemyName;
    public GameObject enemyPrefab;
    public bool isDaytimeEnemy;
    public bool isOutsideEnemy;
    public GameObject nestSpawnPrefab;
    public float normalizedTimeInDayToLeave;
    public float PowerLevel;
    public bool requireNestObjectsToSpawn;
    public bool useMinEnemyThresholdForNest;
}
