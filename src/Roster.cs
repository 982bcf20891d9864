/*
 * Builds the menu list of enemies, plus the Company desk, for the current moon and side. The list
 * is rebuilt only when the moon, cheats, side, today's weeds or the desk's presence have changed
 * since the last build. Entries come from the level's lists for that side, the round's weed
 * enemies outside, and, with cheats, every other moon. A shared seen set keeps each type once, so
 * the first source decides its Where. AddBrought then appends the types entries bring along, and
 * Clear forces a rebuild on the next Refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ControlCompanyReloaded {
    internal static class Roster {
        /// <summary>
        /// In order: desk, this moon, weeds, other moons, then brought types.
        /// </summary>
        internal static readonly List<Entry> Entries = new List<Entry>();
        /// <summary>
        /// The inputs of the last build, compared on each Refresh.
        /// </summary>
        private static SelectableLevel builtFor;
        private static bool builtWithCheats;
        private static bool builtOutside;
        private static bool builtWeeds;
        private static bool builtDesk;
        private static bool built;
        /// <summary>
        /// Logs the weed list once. Clear never resets it.
        /// </summary>
        private static bool saidWeedList;
        // The Company building's desk, as a menu entry of its own.
        internal const string DeskName = "The Company";

        internal static void Refresh(bool cheats, bool outside) {
            RoundManager r = RoundManager.Instance;
            SelectableLevel level = r != null ? r.currentLevel : null;
            bool weeds = outside && Game.HasWeeds;
            bool desk = CompanyDesk.Find() != null;
            // Returns early when nothing that shapes the list has changed.
            if (built && level == builtFor && cheats == builtWithCheats && outside == builtOutside
                    && weeds == builtWeeds && desk == builtDesk)
                return;
            built = true;
            builtFor = level;
            builtWithCheats = cheats;
            builtOutside = outside;
            builtWeeds = weeds;
            builtDesk = desk;
            Entries.Clear();
            var seen = new HashSet<EnemyType>();
            if (desk)
                Entries.Add(new Entry { Desk = true, Name = DeskName, Where = "desk" });
            if (level != null)
                AddSide(level, outside, seen, false);
            if (outside && r != null) {
                // The weeds grown here today, or any day on cheats.
                if (weeds || cheats) {
                    // With cheats, weed enemies are listed even on a day with no weeds grown.
                    Add(r.WeedEnemies, "weeds", seen, false);
                    if (!saidWeedList) {
                        saidWeedList = true;
                        Check.Info("Enemy list", "the game's weed enemies: " + Names(r.WeedEnemies));
                    }
                }
            }
            if (cheats && StartOfRound.Instance != null && StartOfRound.Instance.levels != null) {
                foreach (SelectableLevel other in StartOfRound.Instance.levels) {
                    // Types found only on other moons are marked OtherMoon.
                    if (other != null && other != level)
                        AddSide(other, outside, seen, true);
                }
            }
            AddBrought(seen);
            Check.Info("Enemy list", Entries.Count + " enemies for " + (level != null ? level.PlanetName : "?")
                + ", " + (outside ? "outside" : "inside")
                + (weeds ? ", weeds today" : string.Empty)
                + (desk ? ", the Company's desk" : string.Empty)
                + (cheats ? ", cheats on: every moon's" : string.Empty));
        }

        /// <summary>
        /// Resetting built makes the next Refresh rebuild, even if the same inputs come back.
        /// </summary>
        internal static void Clear() {
            Entries.Clear();
            builtFor = null;
            built = false;
            Game.ForgetRound();
            CompanyDesk.Forget();
        }

        /// <summary>Why an entry cannot be brought now, or null.</summary>
        internal static string WhyNotNow(Entry e) {
            // The desk has no enemy type, so it never has a reason against it.
            return e.Desk ? null : Drivers.WhyNotSpawnNow(e.Type);
        }

        internal static string NameOf(EnemyType type) {
            if (type == null)
                return "?";
            // The scan node's name is the one the player already knows; the type's own name otherwise.
            if (type.enemyPrefab != null) {
                // True includes inactive children of the prefab.
                ScanNodeProperties scan = type.enemyPrefab.GetComponentInChildren<ScanNodeProperties>(true);
                if (scan != null && !string.IsNullOrEmpty(scan.headerText))
                    return scan.headerText;
            }
            return string.IsNullOrEmpty(type.enemyName) ? "?" : type.enemyName;
        }

        internal static string NameOf(EnemyAI enemy) {
            if (enemy == null)
                return "?";
            // The scan node on the enemy itself first, then its type's name.
            ScanNodeProperties scan = enemy.GetComponentInChildren<ScanNodeProperties>(true);
            if (scan != null && !string.IsNullOrEmpty(scan.headerText))
                return scan.headerText;
            return NameOf(enemy.enemyType);
        }

        /// <summary>
        /// Adds the types the listed ones bring with them: a butler's bees.
        /// </summary>
        private static void AddBrought(HashSet<EnemyType> seen) {
            // Loops only over the entries present at the start, so types added here are not
            // scanned in turn. The source entry's Where and OtherMoon carry over.
            for (int count = Entries.Count, i = 0; i < count; i++) {
                Entry e = Entries[i];
                if (e.Type == null || e.Type.enemyPrefab == null)
                    continue;
                ButlerEnemyAI butler = e.Type.enemyPrefab.GetComponentInChildren<ButlerEnemyAI>(true);
                if (butler != null)
                    AddOne(butler.butlerBeesEnemyType, e.Where, seen, e.OtherMoon);
            }
        }

        /// <summary>
        /// Gives "none" for a missing or empty list.
        /// </summary>
        private static string Names(List<SpawnableEnemyWithRarity> list) {
            if (list == null || list.Count == 0)
                return "none";
            var names = new List<string>();
            foreach (SpawnableEnemyWithRarity s in list) {
                if (s != null && s.enemyType != null)
                    names.Add(NameOf(s.enemyType));
            }
            return string.Join(", ", names.ToArray());
        }

        private static void AddSide(SelectableLevel level, bool outside, HashSet<EnemyType> seen, bool other) {
            if (outside) {
                // The outside side takes both outside and daytime lists. The inside side takes
                // only Enemies.
                Add(level.OutsideEnemies, "outside", seen, other);
                Add(level.DaytimeEnemies, "daytime", seen, other);
            } else {
                Add(level.Enemies, "inside", seen, other);
            }
        }

        private static void Add(List<SpawnableEnemyWithRarity> list, string where, HashSet<EnemyType> seen, bool other) {
            if (list == null)
                return;
            foreach (SpawnableEnemyWithRarity s in list) {
                if (s != null)
                    AddOne(s.enemyType, where, seen, other);
            }
        }

        private static void AddOne(EnemyType t, string where, HashSet<EnemyType> seen, bool other) {
            // seen.Add is false for a repeat, so the first list wins. A type is marked seen even
            // if it is rejected below, so it is never tested twice.
            if (t == null || t.enemyPrefab == null || !seen.Add(t))
                return;
            // Types that may never be brought are left out.
            if (Drivers.WhyNotSpawn(t) != null)
                return;
            Entries.Add(new Entry { Type = t, Name = NameOf(t), Where = where, OtherMoon = other });
        }
    }

    /// <summary>
    /// One menu item: an enemy type or the desk, with Where naming the list it came from.
    /// </summary>
    internal sealed class Entry {
        internal EnemyType Type;
        internal string Name;
        internal string Where;
        internal bool OtherMoon;
        // The Company's desk, with no enemy type behind it.
        internal bool Desk;
    }
}
