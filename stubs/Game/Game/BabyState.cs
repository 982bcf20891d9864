// Stand-in for the game's BabyState: how the Maneater baby is lying (CaveDwellerAI.babyState).
public enum BabyState
{
    NORMAL,
    RolledOver,
    Scared,
}
