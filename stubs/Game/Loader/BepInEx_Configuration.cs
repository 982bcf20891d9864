using System;
using System.Collections;
using System.Collections.Generic;
using Dissonance;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Unity.Netcode;
using GameNetcodeStuff;
using NAudio.Wave;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Dissonance.Audio.Capture;
namespace BepInEx.Configuration
{
public partial class AcceptableValueBase
{
}

public partial class AcceptableValueRange<T> : AcceptableValueBase
{
    public AcceptableValueRange(T minValue, T maxValue) { }
}

public partial class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) { }
}

public partial class ConfigEntry<T> : ConfigEntryBase
{
    public T Value { get; set; }
}

public partial class ConfigEntryBase
{
}

public partial class ConfigFile
{
    [MethodImpl(MethodImplOptions.NoInlining)] public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) { return default; }
}

}
