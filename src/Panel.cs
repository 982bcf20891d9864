/*
 * Builds and updates an overlay of rich-text lines pinned to the top right of the screen. Show
 * makes the canvas on first use through Make, lays the lines out again only when they differ from
 * the last set, then applies visibility and the player's scale. Hide and Toggle only change what
 * is active. Line Text objects are pooled and reused by index, and spare ones are switched off
 * rather than destroyed. All state sits in static fields shared by every call, and a failed Make
 * clears it so the next Show tries again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ControlCompanyReloaded
{
    /// <summary>
    /// The bit on screen.
    ///
    /// One piece of canvas, made in code the first time it is shown: a transparent box of text
    /// pinned to the top right, with a soft dark edge round each letter so it reads on any
    /// backdrop. It lives on its own screen-space canvas that survives scene loads, so nothing
    /// inside the game needs editing.
    ///
    /// The font is a list to try: Unity's built-in fonts first, then an installed font as the
    /// fallback.
    /// </summary>
    internal static class Panel
    {
        /// <summary>
        /// Label passed to Check with every log message from here.
        /// </summary>
        internal const string Part = "Panel";

        // Hex colours for rich text.
        internal const string Red = "#FF4B3E";
        internal const string Grey = "#A0A0A0";
        internal const string Yellow = "#FFD24A";

        internal const int TitleSize = 28;
        internal const int TextSize = 24;
        internal const int SmallSize = 20;

        internal const float GroupGap = 18f;
        internal const float SmallGroupGap = 10f;

        private static GameObject root;
        private static RectTransform box;
        private static Font font;
        /// <summary>
        /// The player's toggle, kept apart from root's active state, so Hide followed by Show keeps
        /// it; Toggle before the panel exists only flips this, since Apply skips a null box.
        /// </summary>
        private static bool hidden;

        // one Text per line, kept in order; the lines shown are the last ones laid out
        private static readonly List<Text> pool = new List<Text>();
        /// <summary>
        /// The lines last laid out, compared by SameAsShown to skip layout when nothing changed.
        /// </summary>
        private static readonly List<PanelLine> shown = new List<PanelLine>();

        /// <summary>
        /// Makes the line-height log happen only once per run.
        /// </summary>
        private static bool saidLayout;

        // - - - showing it - - -

        internal static void Toggle() { hidden = !hidden; Apply(); }

        internal static void Show(List<PanelLine> lines)
        {
            if (!Make()) return;
            root.SetActive(true);
            // An empty list lays nothing out and switches off every pooled line; shown is then
            // empty, so Apply hides the box.
            if (!SameAsShown(lines)) Layout(lines);
            Apply();
            // A scale of 1.5 makes the box 1.5 times as wide and tall, with z left at 1.
            var scale = Settings.PanelScale.Value;
            box.localScale = new Vector3(scale, scale, 1f);
        }

        internal static void Hide()
        {
            if (root != null) root.SetActive(false);
        }

        private static void Apply()
        {
            // The box shows only when the panel is not toggled off and at least one line was laid
            // out.
            if (box != null) box.gameObject.SetActive(!hidden && shown.Count > 0);
        }

        private static bool SameAsShown(List<PanelLine> lines)
        {
            if (lines.Count != shown.Count) return false;
            // Lines are compared pairwise in order, so the same lines in a new order count as a
            // change.
            for (int i = 0; i < lines.Count; i++) if (!lines[i].Same(shown[i])) return false;
            return true;
        }

        private static void Layout(List<PanelLine> lines)
        {
            // The box is switched on while lines are measured; Apply sets its final state
            // afterwards.
            box.gameObject.SetActive(true);
            shown.Clear();
            float y = 0f;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                shown.Add(line);

                // The pool grows when more lines are needed than ever before, and never shrinks.
                var text = i < pool.Count ? pool[i] : AddLine();
                // Each property is written only when it differs from what the Text already has.
                if (!text.gameObject.activeSelf) text.gameObject.SetActive(true);
                if (text.fontSize != line.Size) text.fontSize = line.Size;
                if (text.text != line.Text) text.text = line.Text;

                // The gap comes before each line, the first included; a first line with gap 0 and
                // height 33.6 ends at 33.6, so a next line with gap 18 starts at 51.6.
                y += line.Gap;
                float h = text.preferredHeight;
                // A size-24 line with no usable measured height gets 24 × 1.15 = 27.6.
                if (h <= 0f || float.IsNaN(h)) h = line.Size * 1.15f;

                var rect = text.rectTransform;
                // Negative y moves the line down from the box's top-right corner.
                rect.anchoredPosition = new Vector2(0f, -y);
                // Every line gets the same width, so right-aligned lines share one right edge.
                rect.sizeDelta = new Vector2(LineWidth, h);
                y += h;
            }
            for (int i = lines.Count; i < pool.Count; i++)
                if (pool[i].gameObject.activeSelf) pool[i].gameObject.SetActive(false);

            // Logs only when more than two lines are laid out.
            if (!saidLayout && lines.Count > 2)
            {
                saidLayout = true;
                Check.Info(Part, "line heights: " + Heights(lines.Count));
            }
        }

        private static string Heights(int count)
        {
            string s = string.Empty;
            // At most four entries, each like "28 px text 33.6".
            for (int i = 0; i < count && i < 4; i++)
                s += (i > 0 ? ", " : string.Empty) + pool[i].fontSize + " px text " + pool[i].rectTransform.sizeDelta.y.ToString("0.0");
            return s;
        }

        // - - - making it - - -

        // wide enough that a long line fits on one row
        private const float BoxSize = 1000f;
        private const float LineWidth = BoxSize;

        private static bool Make()
        {
            // Made only once; later calls return true straight away.
            if (root != null) return true;
            try
            {
                font = LoadFont();
                if (font == null)
                    throw new Exception("no font found (not Unity's built-in one, and no Arial-like font on this system)");

                root = new GameObject("Control Company Reloaded panel");
                UnityEngine.Object.DontDestroyOnLoad(root);

                var canvas = root.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.sortingOrder = 400; // above the game's own screens

                var scaler = root.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                // Only the screen height counts: on a 2160-pixel-high screen everything is drawn
                // twice its reference size.
                scaler.matchWidthOrHeight = 1f; // scale with the screen height

                // the lines, in a box pinned to the top right; lines are made as they are needed
                var boxObject = new GameObject("Lines", typeof(RectTransform));
                boxObject.transform.SetParent(root.transform, false);
                box = (RectTransform)boxObject.transform;
                box.pivot = new Vector2(1f, 1f);
                box.anchorMin = box.anchorMax = new Vector2(1f, 1f);
                // The box's top-right corner sits 40 reference pixels left of, and 34 below, the
                // screen's corner.
                box.anchoredPosition = new Vector2(-40f, -34f);
                box.sizeDelta = new Vector2(BoxSize, BoxSize);

                Check.Ok(Part, "made the panel (font " + font.name + ")");
                return true;
            }
            catch (Exception e)
            {
                Check.Problem(Part, "couldn't make the panel: " + e);
                // A half-made canvas is destroyed and state cleared, so root stays null and the
                // next Show calls Make again.
                if (root != null) UnityEngine.Object.Destroy(root);
                root = null;
                box = null;
                pool.Clear();
                shown.Clear();
                return false;
            }
        }

        private static Text AddLine()
        {
            var lineObject = new GameObject("Line " + pool.Count);
            lineObject.transform.SetParent(box, false);

            var text = lineObject.AddComponent<Text>();
            text.font = font;
            text.fontSize = TextSize;
            text.alignment = TextAnchor.UpperRight;
            text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Overflow; // a longer line grows, it is not squeezed
            text.verticalOverflow = VerticalWrapMode.Overflow;     // and a taller line is not clipped
            text.color = Color.white;
            // The text does not take pointer hits, so clicks pass through to what lies beneath.
            text.raycastTarget = false;

            var rect = text.rectTransform;
            rect.pivot = new Vector2(1f, 1f);
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);

            // a soft dark edge round each letter, so white reads on light and dark backdrops
            // alike. effectDistance is how far the edge sits from the letter.
            var outline = lineObject.AddComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
            // The edge is offset 1.4 right and 1.4 down from each letter.
            outline.effectDistance = new Vector2(1.4f, -1.4f);

            pool.Add(text);
            return text;
        }

        /// <summary>
        /// Tries each built-in name, ignoring exceptions for a name this Unity lacks, then an
        /// installed font; returns null when all fail, which Make turns into an error.
        /// </summary>
        private static Font LoadFont()
        {
            // Unity's built-in font, under either of its names
            foreach (string name in new[] { "LegacyRuntime.ttf", "Arial.ttf" })
            {
                try
                {
                    var f = Resources.GetBuiltinResource<Font>(name);
                    if (f != null) return f;
                }
                catch (Exception) { }
            }
            // otherwise an installed font, made at the size this is drawn
            try
            {
                // The first of these fonts found on the system is used, made at TextSize 24.
                return Font.CreateDynamicFontFromOSFont(new[] { "Arial", "Liberation Sans", "DejaVu Sans" }, TextSize);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// These wrap text in colour tags that the lines' rich text understands; Title also adds
        /// bold.
        /// </summary>
        internal static string Key(string label) { return "<color=" + Red + ">" + label + "</color>"; }
        internal static string Dim(string s) { return "<color=" + Grey + ">" + s + "</color>"; }
        internal static string Warn(string s) { return "<color=" + Yellow + ">" + s + "</color>"; }
        internal static string Title(string s) { return "<b><color=" + Red + ">" + s + "</color></b>"; }
    }
}
