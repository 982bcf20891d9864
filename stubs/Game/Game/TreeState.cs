// Stand-in for the game's TreeState: what a PumaAI in a tree is doing (PumaAI.treeState).
public enum TreeState
{
    Clinging,
    Climbing,
    Leaping,
    Dropping,
}
