// Stand-in for the game's CompanyMood, the Company creature's temper of the day: which creature shows
// (manifestation), its attack animations, whether it must be woken and whether it wants silence.
using UnityEngine;

public partial class CompanyMood : ScriptableObject
{
    public bool desiresSilence;
    public int[] enableMonsterAnimationIndex;
    public CompanyMonster manifestation;
    public bool mustBeWokenUp;
}
