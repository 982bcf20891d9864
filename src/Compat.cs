/*
 * Removes enemies this mod spawns from the other mod's static spawn lists, if that mod is loaded.
 * The first LeaveOut call runs Find. Find looks for the assembly by name, then the type and its
 * list fields, and keeps every field whose type is an IList. The lookup is never repeated. Each
 * later LeaveOut reads every kept list again and removes the enemy from it. Missing parts and
 * run-time failures are logged, not thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace ControlCompanyReloaded
{
    /// <summary>
    /// Starlancer AI Fix keeps its own lists of spawned enemies and counts them toward the moon's
    /// power. Enemies this mod spawns are taken out of those lists, so that the count does not
    /// drop when one of ours is removed.
    /// </summary>
    internal static class Compat
    {
        internal const string Part = "Other mods";
        const string StarlancerAssembly = "StarlancerAI";
        const string StarlancerType = "StarlancerAIFix.Patches.AIFix";
        static readonly string[] StarlancerLists =
        {
            "insideSpawnedEnemies", "outsideSpawnedEnemies", "daytimeSpawnedEnemies", "weedSpawnedEnemies"
        };
        /// <summary>
        /// These are fields, not lists: the value is read on each use, so a list the other mod
        /// replaces later is still the one edited.
        /// </summary>
        static readonly List<FieldInfo> lists = new List<FieldInfo>();
        /// <summary>
        /// looked makes Find run once, even when nothing was found.
        /// </summary>
        static bool looked, saidLeftOut;
        static void Find()
        {
            looked = true;
            Assembly starlancer = null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // An assembly whose name cannot be read is skipped.
                    if (a.GetName().Name == StarlancerAssembly) { starlancer = a; break; }
                }
                catch (Exception) { }
            }
            // Without the assembly, lists stays empty and LeaveOut does nothing.
            if (starlancer == null) return;
            try
            {
                var type = starlancer.GetType(StarlancerType);
                // missing collects every absent part, so one log line names them all.
                string missing = type == null ? " " + StarlancerType : string.Empty;
                if (type != null)
                {
                    foreach (var name in StarlancerLists)
                    {
                        var field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        // A field that exists but is not an IList is reported as missing too.
                        if (field != null && typeof(IList).IsAssignableFrom(field.FieldType)) lists.Add(field);
                        else missing += " " + name;
                    }
                }
                if (missing.Length == 0) Check.Info(Part, "Starlancer AI Fix found: enemies this mod spawns are left out of its power count");
                else Check.Problem(Part, "Starlancer AI Fix found, but it lacks" + missing + ": the moon's power count may drop when an enemy of ours is removed");
            }
            catch (Exception ex) { Check.Problem(Part, "looking into Starlancer AI Fix: " + ex.Message); }
        }
        internal static void LeaveOut(EnemyAI e)
        {
            if (e == null) return;
            // The lookup happens on the first call, not at start.
            if (!looked) Find();
            if (lists.Count == 0) return;
            bool left = false;
            foreach (var field in lists)
            {
                try
                {
                    var list = field.GetValue(null) as IList;
                    // The loop removes every copy, so an enemy listed twice is fully taken out.
                    while (list != null && list.Contains(e)) { list.Remove(e); left = true; }
                }
                catch (Exception ex) { Check.Problem(Part, "Starlancer AI Fix's " + field.Name + ": " + ex.Message); }
            }
            // Reported once per run, for the first enemy actually removed.
            if (left && !saidLeftOut)
            {
                saidLeftOut = true;
                Check.Ok(Part, "left " + e.GetType().Name + " out of Starlancer AI Fix's power count");
            }
        }
    }
}
