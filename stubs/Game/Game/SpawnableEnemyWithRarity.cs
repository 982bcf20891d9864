// Stand-in for the game's SpawnableEnemyWithRarity, an entry of a moon's enemy list.
public partial class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
}
