// Stand-in for the game's QuickMenuManager, the in-game (Esc) menu: open or shut.
using UnityEngine;

public partial class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
}
