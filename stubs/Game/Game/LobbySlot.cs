// Stand-in for one slot of the game's lobby list: SetLobby, called by the list for each lobby it
// shows, keeps the lobby and writes its name into the slot's LobbyName text.
using System.Runtime.CompilerServices;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.UI;

public partial class LobbySlot : MonoBehaviour
{
    public Lobby thisLobby;
    public Text LobbyName;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLobby(Lobby lobby)
    {
        thisLobby = lobby;
        LobbyName.text = lobby.GetData("name");
    }
}
