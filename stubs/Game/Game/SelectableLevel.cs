// Stand-in for the game's SelectableLevel, a moon: its name and its inside, outside and daytime enemy lists.
using System.Collections.Generic;
using UnityEngine;
public partial class SelectableLevel : ScriptableObject
{
    public List<SpawnableEnemyWithRarity> DaytimeEnemies;
    public List<SpawnableEnemyWithRarity> Enemies;
    public List<SpawnableEnemyWithRarity> OutsideEnemies;
    public string PlanetName;
}
