using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Example;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    // The host's lobbies go through the game's own hosting; the list's slots are made here, one per
    // lobby shown. Both settings are on by default and turned off through a config file.
    [Fact]
    public void MarksPublicLobbiesAndHighlightsMarkedOnes()
    {
        Host.Start();
        string marked = Hosted("Tuesday crew", true);
        Assert.NotEqual("Tuesday crew", marked);
        Assert.Equal("Tuesday crew", Visible(marked));
        Assert.Equal("Tuesday crew", Hosted("Tuesday crew", false));

        Assert.Equal("<color=#FF4B3E>" + marked + "</color>", Shown(marked));
        Assert.Equal("Tuesday crew", Shown("Tuesday crew"));

        // Each setting alone: marking off leaves the name and still highlights; highlighting off still marks.
        Off("Mark my public lobbies");
        Assert.Equal("Tuesday crew", Hosted("Tuesday crew", true));
        Assert.Equal("<color=#FF4B3E>" + marked + "</color>", Shown(marked));
        Off("Highlight marked lobbies");
        Assert.Equal(marked, Hosted("Tuesday crew", true));
        Assert.Equal(marked, Shown(marked));
        Host.Start();
    }

    static void Off(string setting)
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("ccr-lobby-").FullName, "lobby.cfg");
        File.WriteAllText(file, "[Lobby]\n" + setting + " = false\n");
        Host.BindSettings(new ConfigFile(file, false));
    }

    static string Hosted(string name, bool isPublic)
    {
        GameNetworkManager.Instance.StartHost(name, isPublic);
        return GameNetworkManager.Instance.currentLobby.GetData("name");
    }

    static string Shown(string name)
    {
        var slot = new GameObject("lobby slot").AddComponent<LobbySlot>();
        slot.LobbyName = slot.gameObject.AddComponent<Text>();
        var lobby = new Lobby(1);
        lobby.SetData("name", name);
        slot.SetLobby(lobby);
        return slot.LobbyName.text;
    }

    // What a reader sees: invisible format characters take no room.
    static string Visible(string s)
    {
        return new string(s.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.Format).ToArray());
    }
}
