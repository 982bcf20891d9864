// Stand-in for Unity's UI (UnityEngine.UI, UIModule, TextRenderingModule): Canvas, CanvasScaler, Graphic, Text,
// Shadow/Outline and Font hold what is set on them; Text.preferredHeight is lines * fontSize * 1.15.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine
{
public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

public partial class Font : Object
{
    public Font() { }
    public Font(string name) { this.name = name; }
    public int fontSize { get; private set; }
    [MethodImpl(MethodImplOptions.NoInlining)] public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size };
    public static Font CreateDynamicFontFromOSFont(string fontname, int size) => CreateDynamicFontFromOSFont(new[] { fontname }, size);
}

[RequireComponent(typeof(RectTransform))]
public partial class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; }
    public int sortingOrder { get; set; }
}
}

namespace UnityEngine.EventSystems
{
public partial class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
public partial class CanvasScaler : UIBehaviour
{
    public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
    public ScaleMode uiScaleMode { get; set; }
    public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    public float matchWidthOrHeight { get; set; }
}

[RequireComponent(typeof(RectTransform))]
public partial class Graphic : UIBehaviour
{
    public virtual Color color { get; set; } = Color.white;
    public virtual bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform;
    public Canvas canvas => GetComponentInParent<Canvas>();
}

public partial class MaskableGraphic : Graphic { }

public partial class Text : MaskableGraphic
{
    private string value = "";
    public virtual string text { get => value; set => this.value = value ?? ""; }
    public Font font { get; set; }
    public int fontSize { get; set; } = 14;
    public float lineSpacing { get; set; } = 1f;
    public TextAnchor alignment { get; set; }
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }
    public bool supportRichText { get; set; } = true;
    private int Lines => value.Length == 0 ? 0 : value.Split('\n').Length;
    /// <summary>
    /// Only '\n' breaks are counted; wrapping, rich-text tags and the font are ignored, unlike
    /// Unity's real text layout. For "a\nb" at size 14 this gives 2 * 14 * 1.15 = 32.2.
    /// </summary>
    public virtual float preferredHeight => Lines * fontSize * 1.15f * lineSpacing;
}

public partial class BaseMeshEffect : UIBehaviour { }

public partial class Shadow : BaseMeshEffect
{
    public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
}

public partial class Outline : Shadow { }
}
