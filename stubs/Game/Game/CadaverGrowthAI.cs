// Stand-in for the game's CadaverGrowthAI: the growth has no body of its own, so the plug-in neither spawns nor
// takes it; the class only needs to exist on the moon's lists.
public partial class CadaverGrowthAI : EnemyAI
{
}
