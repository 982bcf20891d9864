/*
 * Writes the mod's log lines. Each distinct success or problem gets through once per run, while
 * plain information lines always pass.
 */
using System.Collections.Generic;
namespace ControlCompanyReloaded
{
    /// <summary>
    /// Every surface the mod puts its hands on is found out by name and signature, and this is
    /// where what the game gave back is written down, so that a failed feature is a line in the
    /// log to file and not a report to take apart. A success or a problem that comes up three
    /// hundred times is one line, not three hundred.
    /// </summary>
    internal static class Check
    {
        /// <summary>
        /// Keys are prefixed with ok or problem, so the same text counts separately for each. The
        /// set only grows during the run.
        /// </summary>
        static readonly HashSet<string> said = new HashSet<string>();
        static readonly object gate = new object();
        internal static void Ok(string part, string detail)
        {
            // Only the Add is under the lock; the logging happens outside it.
            lock (gate) { if (!said.Add("ok|" + part + "|" + detail)) return; }
            Plugin.Log.LogInfo("[OK] " + part + ": " + detail);
        }
        internal static void Problem(string part, string detail)
        {
            // Only the first 160 characters form the key, so two long problems that differ after
            // that are logged once.
            string key = detail.Length > 160 ? detail.Substring(0, 160) : detail;
            lock (gate) { if (!said.Add("problem|" + part + "|" + key)) return; }
            Plugin.Log.LogError("[PROBLEM] " + part + ": " + detail);
        }
        internal static void Info(string part, string detail)
        {
            Plugin.Log.LogInfo(part + ": " + detail);
        }
    }
}
