// Stand-in for the game's lobby hosting on GameNetworkManager: StartHost keeps the host's chosen
// lobby name and kind, opens a Steam lobby and hands it to LobbyCreated, the game's callback for a
// lobby Steam has made, which writes the name and the kind into the lobby.
using System.Runtime.CompilerServices;
using Steamworks.Data;
using UnityEngine;

public partial class GameNetworkManager : MonoBehaviour
{
    public string lobbyName;
    public bool isLobbyPublic;
    public Lobby currentLobby;
    private static ulong lobbiesMade;

    public void StartHost(string name, bool isPublic)
    {
        lobbyName = name;
        isLobbyPublic = isPublic;
        LobbyCreated(new Lobby(++lobbiesMade));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LobbyCreated(Lobby lobby)
    {
        lobby.SetData("name", lobbyName);
        if (isLobbyPublic) lobby.SetPublic(); else lobby.SetPrivate();
        currentLobby = lobby;
    }
}
