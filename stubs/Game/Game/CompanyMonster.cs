// Stand-in for the game's CompanyMonster, the creature a Company mood shows.
public enum CompanyMonster
{
    Hand,
    Tongue,
}
