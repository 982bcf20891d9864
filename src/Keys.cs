/*
 * Every key of the mod, made once by Make on the first frame from the key settings, which hold
 * Input System control paths. The keys read the keyboard and mouse directly, not the game's player
 * actions, which the body lock holds back while away; a key follows its setting when the config
 * file is edited. The game's own actions (Move, Jump, Sprint...) are read through Game and its
 * helpers, so a player's rebinding counts.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace ControlCompanyReloaded
{
    /// One key: its control this frame, and the name the panel shows for it.
    internal sealed class Key
    {
        private readonly ConfigEntry<string> setting;
        private string path;
        private InputAction action;

        internal Key(ConfigEntry<string> setting) { this.setting = setting; Bind(setting.Value); }

        internal Key(string path) { Bind(path); }

        private void Bind(string to)
        {
            if (action != null) action.Disable();
            path = to;
            action = new InputAction(binding: to);
            action.Enable();
        }

        // A value edited in the config file counts from the next read on.
        private InputAction Action
        {
            get
            {
                if (setting != null && setting.Value != path) Bind(setting.Value);
                return action;
            }
        }

        /// Went down this frame; the same answer all frame.
        internal bool Pressed => Action.WasPressedThisFrame();
        internal bool Released => Action.WasReleasedThisFrame();
        internal bool Held => Action.IsPressed();
        internal string Label => Action.GetBindingDisplayString();
    }

    internal static class Keys
    {
        internal static Key Ghost, Back, SetFree, TakeOver, NextPlayer, PrevTarget, NextTarget, Primary, Secondary,
            Ai, Light, FreeLook, Panel, Cheat, Teleport, HearBody, WalkBody, TalkAsEnemy;
        /// The arrow keys that walk and turn the body; they have no setting.
        internal static Key BodyForward, BodyBack, BodyLeft, BodyRight;
        /// The number row, 1 to 9 then 0.
        internal static List<Key> Digits;

        private static string slotsFrom;
        private static readonly List<Key> slots = new List<Key>();
        private static readonly List<string> slotNames = new List<string>(), missing = new List<string>();
        private static int beforeDigits;

        private static readonly Dictionary<string, InputAction> game = new Dictionary<string, InputAction>();
        private static InputActionAsset gameFrom;

        internal static void Make()
        {
            Ghost = new Key(Settings.GhostKey);
            Back = new Key(Settings.BackKey);
            SetFree = new Key(Settings.SetFreeKey);
            TakeOver = new Key(Settings.TakeOverKey);
            NextPlayer = new Key(Settings.NextPlayerKey);
            PrevTarget = new Key(Settings.PrevTargetKey);
            NextTarget = new Key(Settings.NextTargetKey);
            Primary = new Key(Settings.PrimaryKey);
            Secondary = new Key(Settings.SecondaryKey);
            Ai = new Key(Settings.AiKey);
            Light = new Key(Settings.LightKey);
            FreeLook = new Key(Settings.FreeLookKey);
            Panel = new Key(Settings.PanelKey);
            Cheat = new Key(Settings.CheatKey);
            Teleport = new Key(Settings.TeleportKey);
            HearBody = new Key(Settings.HearBodyKey);
            WalkBody = new Key(Settings.BodyWalkKey);
            TalkAsEnemy = new Key(Settings.TalkAsEnemyKey);
            BodyForward = new Key("<Keyboard>/upArrow");
            BodyBack = new Key("<Keyboard>/downArrow");
            BodyLeft = new Key("<Keyboard>/leftArrow");
            BodyRight = new Key("<Keyboard>/rightArrow");
            Digits = new List<Key>();
            foreach (char d in "1234567890") Digits.Add(new Key("<Keyboard>/" + d));
            MakeSlots();
        }

        /// The list keys of "Enemy list keys" that this keyboard has, in their order.
        internal static List<Key> Slots { get { MakeSlots(); return slots; } }

        /// How many list keys come before the first digit: while the list is no longer, the
        /// digits pick entries directly.
        internal static int SlotsBeforeDigits { get { MakeSlots(); return beforeDigits; } }

        private static void MakeSlots()
        {
            string from = Settings.EnemyKeys.Value ?? string.Empty;
            if (from == slotsFrom) return;
            slotsFrom = from;
            slots.Clear();
            slotNames.Clear();
            missing.Clear();
            beforeDigits = -1;
            foreach (string part in from.Split(','))
            {
                // The names carry no device part, so the keyboard's is added.
                string name = part.Trim();
                if (name.Length == 0) continue;
                if (InputSystem.FindControl("<Keyboard>/" + name) == null) { missing.Add(name); continue; }
                if (beforeDigits < 0 && name.Length == 1 && char.IsDigit(name[0])) beforeDigits = slots.Count;
                slots.Add(new Key("<Keyboard>/" + name));
                slotNames.Add(slots[slots.Count - 1].Label);
            }
            if (beforeDigits < 0) beforeDigits = slots.Count;
        }

        internal static string SlotsFound()
        {
            MakeSlots();
            return slots.Count + " (" + string.Join(", ", slotNames) + ")"
                + (missing.Count > 0 ? "; not on this keyboard: " + string.Join(", ", missing) : string.Empty);
        }

        /// The game's own player action of that name, or null.
        internal static InputAction Game(string action)
        {
            var settings = IngamePlayerSettings.Instance;
            InputActionAsset actions = settings != null && settings.playerInput != null ? settings.playerInput.actions : null;
            if (actions == null) return null;
            if (actions != gameFrom) { game.Clear(); gameFrom = actions; }
            if (!game.TryGetValue(action, out InputAction found))
                game[action] = found = actions.FindAction(action, false);
            return found;
        }

        internal static bool GamePressed(string action) { var a = Game(action); return a != null && a.WasPressedThisFrame(); }

        internal static bool GameHeld(string action) { var a = Game(action); return a != null && a.IsPressed(); }

        internal static string GameLabel(string action) { var a = Game(action); return a != null ? a.GetBindingDisplayString() : action; }
    }
}
