// Stand-in for BepInEx 5's ManualLogSource: each line goes to the console at once as the loader's
// console writes it, `[Info   : <source>] text` (level padded to 7), and the same text is appended to
// the static list Lines, which the host and the tests read.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BepInEx.Logging
{
public partial class ManualLogSource
{
    public static readonly List<string> Lines = new List<string>();

    public ManualLogSource(string sourceName) { SourceName = sourceName; }
    public string SourceName { get; }

    [MethodImpl(MethodImplOptions.NoInlining)] public void LogError(object data) { Log("Error", data); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void LogInfo(object data) { Log("Info", data); }
    public void LogWarning(object data) { Log("Warning", data); }

    private void Log(string level, object data)
    {
        string line = "[" + level.PadRight(7) + ": " + SourceName + "] " + data;
        lock (Lines) Lines.Add(line);
        Console.WriteLine(line);
    }
}

}
