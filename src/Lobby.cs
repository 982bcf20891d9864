/*
 * Marks the public lobbies the player hosts and highlights marked lobbies in the lobby list. Start
 * puts a postfix on the game's lobby creation, which appends one invisible marker to a public
 * lobby's name, and a postfix on the list's slot, which colours a marked name in the mod's red.
 * Both read their setting each time they run, so an edited value counts at the next lobby.
 */
using System.Runtime.CompilerServices;
using SteamLobby = Steamworks.Data.Lobby;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// Lobbies whose host can control enemies: the player's own public lobbies carry a marker in
    /// their name, and marked names show up red in the lobby list.
    /// </summary>
    internal static class Lobby
    {
        internal const string Part = "Lobby marking";

        /// <summary>
        /// U+200B ZERO WIDTH SPACE: drawn with no width, so the marked name looks the same to
        /// everyone. Other mods' markers can't be known here, so this is the only one recognised.
        /// </summary>
        internal const string Marker = "\u200B";

        internal static void Start()
        {
            Hooks.Patch(Part, typeof(GameNetworkManager), "LobbyCreated", new[] { typeof(SteamLobby) },
                postfix: Hooks.Method(typeof(Lobby), nameof(MarkName)));
            Hooks.Patch(Part, typeof(LobbySlot), "SetLobby", new[] { typeof(SteamLobby) },
                postfix: Hooks.Method(typeof(Lobby), nameof(Highlight)));
        }

        /// <summary>
        /// Runs after the game has written its name into the lobby Steam made. A private lobby is
        /// never listed, so only a public one is marked, and only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MarkName(GameNetworkManager __instance, SteamLobby lobby)
        {
            if (!__instance.isLobbyPublic || !Settings.MarkLobbies.Value) return;
            string name = lobby.GetData("name");
            if (name.Contains(Marker)) return;
            lobby.SetData("name", name + Marker);
            Check.Ok(Part, "marked the public lobby's name");
        }

        /// <summary>
        /// Runs after the slot has shown its lobby's name. A slot without the marker keeps the
        /// game's text; a marked one is wrapped in rich text in Panel's red.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Highlight(LobbySlot __instance, SteamLobby lobby)
        {
            if (!Settings.HighlightLobbies.Value || __instance.LobbyName == null) return;
            if (!lobby.GetData("name").Contains(Marker)) return;
            __instance.LobbyName.text = "<color=" + Panel.Red + ">" + __instance.LobbyName.text + "</color>";
            Check.Ok(Part, "highlighted a marked lobby in the list");
        }
    }
}
