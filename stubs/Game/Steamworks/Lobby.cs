// Stand-in for Facepunch.Steamworks' lobby handle (Steamworks.Data.Lobby): a struct naming one
// Steam lobby, with the lobby's key/value data and its public or private kind. Copies of the same
// lobby share its data, as every copy of the real handle reaches the same lobby on Steam.
using System.Collections.Generic;

namespace Steamworks.Data
{
    public partial struct Lobby
    {
        private readonly Dictionary<string, string> data;

        public Lobby(ulong id)
        {
            Id = id;
            data = new Dictionary<string, string>();
        }

        public ulong Id { get; }

        // Steam answers an unset key with an empty string.
        public string GetData(string key)
        {
            return data != null && data.TryGetValue(key, out string value) ? value : string.Empty;
        }

        public bool SetData(string key, string value)
        {
            if (data == null) return false;
            data[key] = value;
            return true;
        }

        // Public lobbies are the ones other players find in the lobby list.
        public bool SetPublic() { return SetData("visibility", "public"); }
        public bool SetPrivate() { return SetData("visibility", "private"); }
    }
}
