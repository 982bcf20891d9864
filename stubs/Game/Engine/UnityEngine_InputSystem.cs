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
namespace UnityEngine.InputSystem
{
public partial class InputAction
{
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsPressed() { return default; }
    [MethodImpl(MethodImplOptions.NoInlining)] public TValue ReadValue<TValue>() where TValue : struct { return default; }
}

public partial class InputControl
{
}

public partial class InputControl<TValue> : InputControl
{
    [MethodImpl(MethodImplOptions.NoInlining)] public TValue ReadValue() { return default; }
}

public partial class InputDevice : InputControl
{
}

public partial class Mouse : Pointer
{
    public static Mouse current { get; }
    public DeltaControl scroll { get; set; }
}

public partial class Pointer : InputDevice
{
}

}
