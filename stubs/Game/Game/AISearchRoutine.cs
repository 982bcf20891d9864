// Stand-in for the game's AISearchRoutine, an enemy's search of the level: whether it is running.
public partial class AISearchRoutine
{
    public bool inProgress;
}
