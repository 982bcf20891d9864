// dotnet run --project example -- [--moon NAME] [--config FILE] [--voice-mod] [--ai-fix] [--mic FILE.wav]
// then type lines (see Host.Type); `quit` or the end of the input stops.
using System;
using System.Collections.Generic;
using Example;

var options = new List<string>(args);
string Option(string name)
{
    int i = options.IndexOf(name);
    return i >= 0 && i + 1 < options.Count ? options[i + 1] : null;
}

Host.Start(Option("--moon") ?? "Experimentation", Option("--config"), options.Contains("--voice-mod"), options.Contains("--ai-fix"));
if (Option("--mic") != null) Host.Mic(Option("--mic"));
string line;
while ((line = Console.ReadLine()) != null && Host.Type(line)) { }
