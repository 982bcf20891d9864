/*
 * Every Harmony patch of the mod goes through here, tagged with the name of the part that made it,
 * so a part that fails to start loses exactly its own patches again (Undo) and the load line can
 * count what is in place. Targets are looked up the way AccessTools does, inherited methods
 * included; a target that isn't there throws PatchTargetMissing, which callers may count and skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace ControlCompanyReloaded
{
    internal static class Hooks
    {
        private sealed class Made
        {
            internal string Part;
            internal MethodBase Original;
            internal MethodInfo Handler;
        }

        private static readonly List<Made> made = new List<Made>();

        /// The patches in place, one per original and handler pair.
        internal static int Count => made.Select(m => (m.Original, m.Handler)).Distinct().Count();

        /// A private static handler of one of the mod's classes, by its name.
        internal static HarmonyMethod Method(Type type, string name)
        {
            MethodInfo m = AccessTools.Method(type, name);
            if (m == null) throw new MissingMethodException(type.FullName, name);
            return new HarmonyMethod(m);
        }

        internal static void Patch(string part, Type type, string method, Type[] args,
            HarmonyMethod prefix = null, HarmonyMethod postfix = null)
        {
            // args null: by name alone; Type.EmptyTypes: the overload without parameters.
            MethodInfo original = AccessTools.Method(type, method, args);
            if (original == null)
                throw new PatchTargetMissing(type.FullName + "." + method
                    + (args == null ? string.Empty : "(" + string.Join(", ", args.Select(a => a.Name)) + ")"));
            Patch(part, original, prefix, postfix);
        }

        internal static void Patch(string part, MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix)
        {
            // Inherited lookups can bring two parts to the same original and handler: the pair is
            // patched once and recorded for each part, so Undo keeps it while another part uses it.
            if (prefix != null && Add(part, original, prefix.method)) Plugin.Harmony.Patch(original, prefix: prefix);
            if (postfix != null && Add(part, original, postfix.method)) Plugin.Harmony.Patch(original, postfix: postfix);
        }

        // True when the pair isn't patched yet by any part.
        private static bool Add(string part, MethodBase original, MethodInfo handler)
        {
            bool first = !Has(original, handler);
            if (!made.Any(m => m.Part == part && m.Original == original && m.Handler == handler))
                made.Add(new Made { Part = part, Original = original, Handler = handler });
            return first;
        }

        internal static bool Has(MethodBase original, MethodInfo patch)
            => made.Any(m => m.Original == original && m.Handler == patch);

        /// Takes out every patch made under this part and says how many.
        internal static int Undo(string part)
        {
            var mine = made.Where(m => m.Part == part).ToList();
            foreach (var m in mine)
            {
                made.Remove(m);
                if (!Has(m.Original, m.Handler)) Plugin.Harmony.Unpatch(m.Original, m.Handler);
            }
            return mine.Count;
        }

        /// Nothing is queued: every patch is made at once, so there is nothing to do each frame.
        internal static void Flush() { }
    }

    /// Thrown by Hooks.Patch when the game has no such method.
    internal sealed class PatchTargetMissing : Exception
    {
        internal PatchTargetMissing(string target) : base("no method " + target) { }
    }
}
