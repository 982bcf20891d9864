// Stand-in for the game's lobby hosting on GameNetworkManager: StartHost keeps the host's chosen
// lobby name and kind, opens a Steam lobby and hands it to LobbyCreated, the game's callback for a
// lobby Steam has made, which writes the name and the kind into the lobby. The lobbies made so far are
// kept, as Steam knows them for the lobby list.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Steamworks.Data;
using UnityEngine;

public partial class GameNetworkManager : MonoBehaviour
{
    public string lobbyName;
    public bool isLobbyPublic;
    public Lobby currentLobby;
    public static readonly List<Lobby> lobbiesMade = new List<Lobby>();

    public void StartHost(string name, bool isPublic)
    {
        lobbyName = name;
        isLobbyPublic = isPublic;
        var lobby = new Lobby((ulong)lobbiesMade.Count + 1);
        lobbiesMade.Add(lobby);
        LobbyCreated(lobby);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LobbyCreated(Lobby lobby)
    {
        lobby.SetData("name", lobbyName);
        if (isLobbyPublic) lobby.SetPublic(); else lobby.SetPrivate();
        currentLobby = lobby;
    }
}
