// Stand-in for BepInEx 5's plug-in base and metadata: a plug-in gets a log source named after it and
// a config file <guid>.cfg in Paths.ConfigPath, as the loader gives them.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
public partial class BaseUnityPlugin : MonoBehaviour
{
    public ConfigFile Config { get; set; }
    public ManualLogSource Logger { get; set; }
    public PluginInfo Info { get; set; }

    protected BaseUnityPlugin()
    {
        var meta = GetType().GetCustomAttribute<BepInPlugin>();
        if (meta == null) throw new InvalidOperationException(GetType() + " has no [BepInPlugin]");
        Logger = new ManualLogSource(meta.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false);
        Bootstrap.Chainloader.PluginInfos.TryGetValue(meta.GUID, out var info);
        Info = info;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public partial class BepInPlugin : System.Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = new Version(Version);
    }
    public string GUID { get; set; }
    public string Name { get; set; }
    public Version Version { get; set; }
}

public partial class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
    public override string ToString() { return Metadata.Name + " " + Metadata.Version; }
}

// The loader's folders; the host may point ConfigPath elsewhere before loading a plug-in.
public static class Paths
{
    public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
}

}
