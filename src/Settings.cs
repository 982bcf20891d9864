/*
 * Holds every config value of the mod as static BepInEx entries, all created in one pass by Bind
 * from the config file it is given. Bind must run before any other code reads a .Value, because
 * each field stays null until then. The other classes read the entries directly, so a value edited
 * in the config file takes effect on the next read. The key entries hold Input System control
 * paths as text, and EnemyKeys holds a comma separated list of key names.
 */
using BepInEx.Configuration;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// Every configurable setting of the mod, in one place.
    /// In this file so everything else reads plainly: Settings.GhostSpeed.Value.
    /// </summary>
    internal static class Settings
    {
        // general
        internal static ConfigEntry<bool> Enabled, KeysOffInTerminal;
        /// <summary>
        /// Voice reads this each frame while away; it handles three modes: PushToTalk, Open and
        /// Muted.
        /// </summary>
        internal static ConfigEntry<MicMode> MicWhileAway;
        /// <summary>
        /// The range bound below keeps the scale between 0.5 and 2, so a hand-edited 5 in the file
        /// is brought back to 2.
        /// </summary>
        internal static ConfigEntry<float> PanelScale;
        /// <summary>
        /// GhostSpeed is in metres per second, from 2 to 40. LookSpeed multiplies the game's own
        /// sensitivity, from 0.2 to 4, so 1 leaves it unchanged.
        /// </summary>
        internal static ConfigEntry<float> GhostSpeed, LookSpeed;

        // lobbies
        internal static ConfigEntry<bool> MarkLobbies, HighlightLobbies;

        // keys
        internal static ConfigEntry<string> GhostKey, BackKey, EnemyKeys, TakeOverKey, NextPlayerKey,
            PrevTargetKey, NextTargetKey, PrimaryKey, SecondaryKey, AiKey, LightKey, FreeLookKey,
            PanelKey, CheatKey, TeleportKey, SetFreeKey, HearBodyKey, BodyWalkKey, TalkAsEnemyKey;

        /// <summary>Binds the values, with the names, defaults and explanations shown in the config file.</summary>
        internal static void Bind(ConfigFile config)
        {
            // BepInEx looks values up in the file by their section and key names. Renaming one
            // starts a fresh entry with its default and leaves the player's old value unused.
            Enabled                = config.Bind("General", "Enabled", true, "Turns the whole mod on or off (takes effect after a restart).");
            // With the default, PushToTalk, the body is silent while away unless the game's voice
            // key is held, as Voice.Away works it out.
            MicWhileAway           = config.Bind("General", "Mic while away", MicMode.PushToTalk,
                "While you're a ghost or an enemy your voice still comes from your body. PushToTalk: you're only heard while you hold the game's voice key. Open: no change. Muted: never heard.");
            KeysOffInTerminal      = config.Bind("General", "Keys off in the terminal", true, "The mod ignores its keys while you're using the ship's terminal.");
            // Entries built with a ConfigDescription carry an AcceptableValueRange, which BepInEx
            // uses to clamp the stored value into that range.
            PanelScale             = config.Bind("General", "Panel size", 1f, new ConfigDescription("Size of the on-screen panel.", new AcceptableValueRange<float>(0.5f, 2f)));
            GhostSpeed             = config.Bind("General", "Ghost walk speed", 7f, new ConfigDescription("How fast the ghost walks, in metres per second. Sprinting and flying build on it.", new AcceptableValueRange<float>(2f, 40f)));
            LookSpeed              = config.Bind("General", "Look speed", 1f, new ConfigDescription("Mouse look speed as a ghost or an enemy, on top of the game's own sensitivity setting.", new AcceptableValueRange<float>(0.2f, 4f)));
            MarkLobbies            = config.Bind("Lobby", "Mark my public lobbies", true,
                "Public lobbies you host get an invisible marker, so players with Control Company Reloaded or the original ControlCompanyFilter see that the host can control enemies. The name looks the same to everyone else.");
            HighlightLobbies       = config.Bind("Lobby", "Highlight marked lobbies", true,
                "In the lobby list, lobbies whose host can control enemies (this mod or the original ControlCompany) are shown in red.");

            // Defaults are Input System control paths. f1 is shared with AiKey and the first
            // EnemyKeys entry, and the left and right mouse buttons are each shared by two
            // entries; the descriptions say each key only counts in its own mode.
            GhostKey               = config.Bind("Keys", "Ghost mode", "<Keyboard>/f1",
                "In your body, alive or dead: leave it as a ghost. (As a ghost the same key picks enemy 1 of the list, and as an enemy it hands it to its AI: each key only counts in its own mode.)");
            BackKey                = config.Bind("Keys", "Back", "<Keyboard>/escape",
                "Ghost: back to your body. Enemy: leave it and become a ghost again (an enemy you spawned is removed, one that was already there stays).");
            SetFreeKey             = config.Bind("Keys", "Set free or remove", "<Keyboard>/x",
                "As an enemy you spawned: leave it and let it stay in the round with its own AI, like one the moon spawned (taking it over again and leaving won't remove it). With cheats on, as any other enemy: remove it.");
            // Unlike the other keys, these names carry no device part. The list holds 22 names:
            // the 12 function keys, then the ten digits in keyboard order.
            EnemyKeys              = config.Bind("Keys", "Enemy list keys", "f1,f2,f3,f4,f5,f6,f7,f8,f9,f10,f11,f12,1,2,3,4,5,6,7,8,9,0",
                "As a ghost, these keys pick the enemies of the list in order (comma separated). Keys are only used when the moon has that many enemies; with more enemies than keys, the mouse wheel turns the page.");
            TakeOverKey            = config.Bind("Keys", "Take over", "<Mouse>/leftButton", "As a ghost: take control of the enemy you're looking at.");
            NextPlayerKey          = config.Bind("Keys", "Go to next player", "<Mouse>/rightButton", "As a ghost: fly to the next living player.");
            PrevTargetKey          = config.Bind("Keys", "Previous spawn player", "<Keyboard>/o", "In your body: the player before this one becomes the player the ghost starts at.");
            NextTargetKey          = config.Bind("Keys", "Next spawn player", "<Keyboard>/p", "In your body: the next player becomes the player the ghost starts at.");
            PrimaryKey             = config.Bind("Keys", "Enemy primary", "<Mouse>/leftButton", "As an enemy: its main attack or ability.");
            SecondaryKey           = config.Bind("Keys", "Enemy secondary", "<Mouse>/rightButton", "As an enemy: its second ability.");
            AiKey                  = config.Bind("Keys", "Hand to its AI", "<Keyboard>/f1", "As an enemy: let its own AI take over (press again to take it back).");
            LightKey               = config.Bind("Keys", "Night vision", "<Keyboard>/n", "As a ghost or an enemy: light on or off.");
            FreeLookKey            = config.Bind("Keys", "Free look", "<Keyboard>/leftAlt", "As an enemy, hold: look around without turning the enemy.");
            PanelKey               = config.Bind("Keys", "Show or hide panel", "<Keyboard>/u", "Shows or hides the mod's panel.");
            CheatKey               = config.Bind("Keys", "Cheats", "<Keyboard>/home",
                "Cheats on or off: every moon's enemies for the side you are on (inside or outside) in the list, removing any enemy you control, and teleporting the ghost through the main entrance.");
            // Its description ties it to CheatKey: it only works as a ghost with cheats on.
            TeleportKey            = config.Bind("Keys", "Teleport inside", "<Keyboard>/end", "With cheats on, as a ghost: jump to the other side of the main entrance.");
            HearBodyKey            = config.Bind("Keys", "Hear your body", "<Keyboard>/l",
                "As a ghost or an enemy, while your body is alive: also hear the players near your body, on top of the ones near you (on or off).");
            BodyWalkKey            = config.Bind("Keys", "Walk your body", "<Keyboard>/k",
                "As a ghost or an enemy, while your body is alive: the arrow keys walk your body (up and down) and turn it (left and right) (on or off).");
            // While the voice comes from the enemy, Voice keeps the body's mic shut.
            TalkAsEnemyKey         = config.Bind("Keys", "Talk as the enemy", "<Keyboard>/y",
                "Only with Mirage installed. As an enemy, hold: your voice comes from the enemy instead of your body, about a second late (Mirage plays it).");
        }
    }
}
