// Stand-in for the game's EnemyBehaviourState, one behaviour state of an enemy (its name).
public partial class EnemyBehaviourState
{
    public string name;
}
