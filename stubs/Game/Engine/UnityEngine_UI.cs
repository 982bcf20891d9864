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
namespace UnityEngine.UI
{
public partial class BaseMeshEffect : UIBehaviour
{
}

public partial class CanvasScaler : UIBehaviour
{
    public float matchWidthOrHeight { get; set; }
    public Vector2 referenceResolution { get; set; }
    public ScaleMode uiScaleMode { get; set; }
    public enum ScaleMode
    {
        ScaleWithScreenSize,
    }
}

public partial class Graphic : UIBehaviour
{
    public virtual Color color { get; set; }
    public virtual bool raycastTarget { get; set; }
    public RectTransform rectTransform { get; set; }
}

public partial class MaskableGraphic : Graphic
{
}

public partial class Outline : Shadow
{
}

public partial class Shadow : BaseMeshEffect
{
    public Color effectColor { get; set; }
    public Vector2 effectDistance { get; set; }
}

public partial class Text : MaskableGraphic
{
    public TextAnchor alignment { get; set; }
    public Font font { get; set; }
    public int fontSize { get; set; }
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public virtual float preferredHeight { get; set; }
    public bool supportRichText { get; set; }
    public virtual string text { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }
}

}
