// Stand-in for BepInEx 5's Chainloader: PluginInfos of the loaded plug-ins, and (stand-in only) Load,
// which does what the loader does for one plug-in type: records its metadata, then makes a GameObject
// kept across scene loads that holds the plug-in component, so its Awake runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
public static partial class Chainloader
{
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

    public static BaseUnityPlugin Load(Type pluginType)
    {
        var meta = pluginType.GetCustomAttribute<BepInPlugin>();
        if (meta == null) throw new ArgumentException(pluginType + " has no [BepInPlugin]");
        var info = new PluginInfo { Metadata = meta };
        PluginInfos[meta.GUID] = info;
        var holder = new GameObject(meta.Name);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        info.Instance = (BaseUnityPlugin)holder.AddComponent(pluginType);
        return info.Instance;
    }
}

}
