// Stand-in for the game's CadaverGrowthAI: the growth has no body of its own, so the plug-in neither spawns nor
// takes it; it is on Rend's lists, and Rend's round holds one (MoonLoader). It grows where it is: it never walks.
public partial class CadaverGrowthAI : EnemyAI
{
    public override void DoAIInterval() { }
}
