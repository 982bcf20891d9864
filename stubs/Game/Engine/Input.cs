// Stand-in for Unity's Input System (Unity.InputSystem): a keyboard and a mouse whose controls the host sets through
// InputHost (stand-in only; the state is taken in at the next Frames.Step), and InputAction / InputActionMap /
// InputActionAsset / PlayerInput reading them, with started/performed/canceled callbacks fired at each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }
public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

public partial class InputControl
{
    internal float cur, prev, next;
    internal Vector2 vcur, vprev, vnext;
    internal bool isDelta;
    public string name { get; internal set; }
    public string displayName { get; internal set; }
    public InputDevice device { get; internal set; }
    public InputControl parent => device == this ? null : device;
    public string path => device == this ? "/" + name : "/" + device.name + "/" + name;
    internal readonly List<InputControl> kids = new List<InputControl>();
    public ReadOnlyArray<InputControl> children => new ReadOnlyArray<InputControl>(kids.ToArray());
    public InputControl this[string path] => TryGetChildControl(path) ?? throw new KeyNotFoundException(path);
    public InputControl TryGetChildControl(string path)
    {
        foreach (InputControl c in kids) if (string.Equals(c.name, path, StringComparison.OrdinalIgnoreCase)) return c;
        return null;
    }
    public bool IsPressed(float buttonPressPoint = 0.5f) => magnitude >= buttonPressPoint;
    public float magnitude => isDelta ? vcur.magnitude : cur;
    public virtual object ReadValueAsObject() => isDelta ? (object)vcur : cur;
    public override string ToString() => GetType().Name + ":" + path;

    internal void Advance()
    {
        prev = cur; cur = next;
        vprev = vcur; vcur = vnext;
        if (isDelta) vnext = Vector2.zero;
    }
}

public partial class InputControl<TValue> : InputControl where TValue : struct
{
    [MethodImpl(MethodImplOptions.NoInlining)] public TValue ReadValue() => (TValue)ReadValueAsObject();
}

public partial class InputDevice : InputControl
{
    internal T Add<T>(string name) where T : InputControl, new()
    {
        var c = new T { name = name, displayName = InputSystem.Display(name), device = this };
        kids.Add(c);
        return c;
    }
}

public partial class Keyboard : InputDevice
{
    /// <summary>
    /// Keyboard.current is always the same instance here, unlike Unity, where it is null when no
    /// keyboard is connected.
    /// </summary>
    public static Keyboard current { get; } = new Keyboard();
    private Keyboard()
    {
        name = displayName = "Keyboard";
        device = this;
        var names = new List<string>();
        // Only letters, digits, F1 to F12 and the listed keys exist, far fewer than on Unity's
        // keyboard, so a control such as a numpad key gives null from TryGetChildControl here.
        for (char c = 'a'; c <= 'z'; c++) names.Add(c.ToString());
        for (char c = '0'; c <= '9'; c++) names.Add(c.ToString());
        for (int i = 1; i <= 12; i++) names.Add("f" + i);
        names.AddRange(new[] { "escape", "space", "enter", "tab", "backspace", "delete", "leftShift", "rightShift", "leftCtrl",
            "rightCtrl", "leftAlt", "rightAlt", "home", "end", "pageUp", "pageDown", "insert", "upArrow", "downArrow", "leftArrow", "rightArrow" });
        foreach (string n in names) Add<KeyControl>(n);
    }
    public KeyControl this[Key key] => (KeyControl)this[key.ToString()];
}

/// <summary>
/// This enum has far fewer members than Unity's Key and different numbers for most of them, so a
/// value cast to or from int does not match Unity's.
/// </summary>
public enum Key { None, Space, Enter, Tab, Escape, LeftShift, LeftCtrl, LeftAlt, Home, End, UpArrow, DownArrow, LeftArrow, RightArrow,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

public partial class Pointer : InputDevice
{
    public Vector2Control position { get; protected set; }
    public DeltaControl delta { get; protected set; }
}

public partial class Mouse : Pointer
{
    /// <summary>
    /// Mouse.current is likewise never null here, unlike Unity's when no mouse is present.
    /// </summary>
    public static Mouse current { get; } = new Mouse();
    private Mouse()
    {
        name = displayName = "Mouse";
        device = this;
        leftButton = Add<ButtonControl>("leftButton");
        rightButton = Add<ButtonControl>("rightButton");
        middleButton = Add<ButtonControl>("middleButton");
        delta = Add<DeltaControl>("delta");
        scroll = Add<DeltaControl>("scroll");
        position = Add<Vector2Control>("position");
        // Position is flagged as a delta, so it resets to zero each frame and InputHost refuses to
        // set it; it always reads (0, 0) here, unlike Unity, where it gives the pointer's screen
        // position.
        delta.isDelta = scroll.isDelta = position.isDelta = true;
        position.displayName = "Position";
    }
    public ButtonControl leftButton { get; }
    public ButtonControl rightButton { get; }
    public ButtonControl middleButton { get; }
    public DeltaControl scroll { get; }
}

/// <summary>Stand-in only: the host's hands on the keyboard and mouse, seen from the next Frames.Step on.</summary>
public static class InputHost
{
    public static void Press(string control) => Set(control, 1f);
    public static void Release(string control) => Set(control, 0f);
    public static void MouseDelta(Vector2 delta) => Mouse.current.delta.vnext += delta;
    public static void Scroll(float y) => Mouse.current.scroll.vnext += new Vector2(0f, y);

    private static void Set(string control, float v)
    {
        InputControl c = InputSystem.FindControl(control) ?? Keyboard.current.TryGetChildControl(control) ?? Mouse.current.TryGetChildControl(control);
        if (c == null || c.isDelta) throw new ArgumentException("no such control: " + control);
        c.next = v;
    }
}

public static partial class InputSystem
{
    internal static readonly List<InputAction> enabled = new List<InputAction>();

    /// <summary>A control by path, such as &lt;Keyboard&gt;/f1 or &lt;Mouse&gt;/leftButton; null when there is none.</summary>
    public static InputControl FindControl(string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        // Only the plain form <Device>/control with one level is understood here; Unity's
        // wildcards, usages and nested control paths give null.
        string p = path.Replace("<", "").Replace(">", "").TrimStart('/');
        int slash = p.IndexOf('/');
        if (slash < 0) return null;
        string dev = p.Substring(0, slash), ctl = p.Substring(slash + 1);
        foreach (InputDevice d in devices)
            if (string.Equals(d.name, dev, StringComparison.OrdinalIgnoreCase)) return d.TryGetChildControl(ctl);
        return null;
    }
    public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(new InputDevice[] { Keyboard.current, Mouse.current });

    // "leftShift" -> "Left Shift", "leftCtrl" -> "Left Control", "f1" -> "F1".
    internal static string Display(string name)
    {
        var s = new System.Text.StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (i == 0) c = char.ToUpperInvariant(c);
            else if (char.IsUpper(c)) s.Append(' ');
            s.Append(c);
        }
        return s.ToString().Replace("Ctrl", "Control");
    }

    // One frame: the host's state becomes current, then the enabled actions report their changes.
    internal static void Advance()
    {
        foreach (InputDevice d in devices) foreach (InputControl c in d.kids) c.Advance();
        foreach (InputAction a in enabled.ToArray()) a.Report();
    }
}

public struct InputBinding
{
    public string path { get; set; }
    public string name { get; set; }
    public bool isComposite { get; set; }
    public bool isPartOfComposite { get; set; }
    public override string ToString() => name != null && isPartOfComposite ? name + ":" + path : path;
}

public partial class InputAction
{
    internal readonly List<InputBinding> list = new List<InputBinding>();
    /// <summary>
    /// The interactions, processors and expectedControlType arguments are ignored here, unlike
    /// Unity, where interactions and processors change when callbacks fire and what value is read.
    /// </summary>
    public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null,
        string processors = null, string expectedControlType = null)
    {
        this.name = name;
        this.type = type;
        if (binding != null) AddBinding(binding);
    }
    public string name { get; }
    public InputActionType type { get; }
    public InputActionMap actionMap { get; internal set; }
    public bool enabled { get; private set; }
    public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : Magnitude(false) > 0f ? InputActionPhase.Performed : InputActionPhase.Waiting;
    public ReadOnlyArray<InputControl> controls
        => new ReadOnlyArray<InputControl>(list.ConvertAll(b => InputSystem.FindControl(b.path)).FindAll(c => c != null).ToArray());
    public InputControl activeControl
    {
        get { foreach (InputControl c in controls) if (c.magnitude > 0f) return c; return null; }
    }
    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public BindingSyntax AddBinding(string path, string interactions = null, string processors = null, string groups = null)
    {
        list.Add(new InputBinding { path = path });
        return new BindingSyntax(this, list.Count - 1);
    }
    /// <summary>
    /// The composite name is ignored: every composite is read as an up/down/left/right 2D vector,
    /// unlike Unity, where composites such as 1DAxis or ButtonWithOneModifier combine their parts
    /// differently.
    /// </summary>
    public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
    {
        list.Add(new InputBinding { path = composite, isComposite = true });
        return new CompositeSyntax(this);
    }
    public void Enable()
    {
        if (enabled) return;
        enabled = true;
        InputSystem.enabled.Add(this);
    }
    public void Disable()
    {
        if (!enabled) return;
        enabled = false;
        InputSystem.enabled.Remove(this);
    }

    // The action's value now or in the previous frame: a 2D vector, and its size (a button's value).
    private Vector2 Vector(bool before)
    {
        Vector2 best = Vector2.zero;
        for (int i = 0; i < list.Count; i++)
        {
            Vector2 v;
            if (list[i].isComposite)
            {
                float up = 0f, down = 0f, left = 0f, right = 0f;
                for (i++; i < list.Count && list[i].isPartOfComposite; i++)
                {
                    float p = Value(list[i].path, before).x;
                    switch (list[i].name?.ToLowerInvariant())
                    {
                        case "up": up = Math.Max(up, p); break;
                        case "down": down = Math.Max(down, p); break;
                        case "left": left = Math.Max(left, p); break;
                        case "right": right = Math.Max(right, p); break;
                    }
                }
                i--;
                v = Vector2.ClampMagnitude(new Vector2(right - left, up - down), 1f);
                if (v.sqrMagnitude > 0f) v = v.normalized;
            }
            else v = Value(list[i].path, before);
            if (v.sqrMagnitude > best.sqrMagnitude) best = v;
        }
        return best;
    }
    private static Vector2 Value(string path, bool before)
    {
        InputControl c = InputSystem.FindControl(path);
        if (c == null) return Vector2.zero;
        if (c.isDelta) return before ? c.vprev : c.vcur;
        return new Vector2(before ? c.prev : c.cur, 0f);
    }
    private float Magnitude(bool before) => enabled ? Vector(before).magnitude : 0f;

    public TValue ReadValue<TValue>() where TValue : struct
    {
        if (!enabled) return default;
        Vector2 v = Vector(false);
        if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
        if (typeof(TValue) == typeof(float)) return (TValue)(object)v.magnitude;
        // A TValue other than Vector2 or float gives default here, unlike Unity, which throws when
        // the requested type does not match the control's value.
        return default;
    }
    public object ReadValueAsObject() => HasVector() ? (object)Vector(false) : Vector(false).magnitude;
    private bool HasVector() => list.Exists(b => b.isComposite || (InputSystem.FindControl(b.path)?.isDelta ?? false));

    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsPressed() => Magnitude(false) >= 0.5f;
    public bool WasPressedThisFrame() => Magnitude(false) >= 0.5f && Magnitude(true) < 0.5f;
    public bool WasReleasedThisFrame() => enabled && Magnitude(false) < 0.5f && Vector(true).magnitude >= 0.5f;

    /// <summary>
    /// bindingIndex is ignored, unlike Unity, where it picks the binding to show; here the first
    /// plain binding wins, and composite parts are joined by slashes only when there is no plain
    /// binding.
    /// </summary>
    public string GetBindingDisplayString(int bindingIndex = 0)
    {
        var parts = new List<string>();
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].isComposite) continue;
            InputControl c = InputSystem.FindControl(list[i].path);
            if (!list[i].isPartOfComposite) return c?.displayName ?? list[i].path;
            parts.Add(c?.displayName ?? list[i].path);
        }
        return string.Join("/", parts);
    }

    // Fires the callbacks for what changed in this frame.
    internal void Report()
    {
        Vector2 now = Vector(false), before = Vector(true);
        if (now == before) return;
        bool on = type == InputActionType.Button ? now.magnitude >= 0.5f : now.sqrMagnitude > 0f;
        bool was = type == InputActionType.Button ? before.magnitude >= 0.5f : before.sqrMagnitude > 0f;
        if (type == InputActionType.PassThrough) { Fire(performed, InputActionPhase.Performed); return; }
        if (on && !was) { Fire(started, InputActionPhase.Started); Fire(performed, InputActionPhase.Performed); }
        else if (on && type == InputActionType.Value) Fire(performed, InputActionPhase.Performed);
        else if (!on && was) Fire(canceled, InputActionPhase.Canceled);
    }
    private void Fire(Action<CallbackContext> handlers, InputActionPhase phase)
    {
        if (handlers == null) return;
        foreach (Action<CallbackContext> h in handlers.GetInvocationList())
        {
            try { h(new CallbackContext(this, phase)); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public struct CallbackContext
    {
        private readonly InputActionPhase ph;
        internal CallbackContext(InputAction action, InputActionPhase phase) { this.action = action; ph = phase; }
        public InputAction action { get; }
        public InputActionPhase phase => ph;
        public bool started => ph == InputActionPhase.Started;
        public bool performed => ph == InputActionPhase.Performed;
        public bool canceled => ph == InputActionPhase.Canceled;
        public InputControl control => action?.activeControl;
        public double time => Time.realtimeSinceStartup;
        public TValue ReadValue<TValue>() where TValue : struct => action == null ? default : action.ReadValue<TValue>();
        public object ReadValueAsObject() => action?.ReadValueAsObject();
    }

    /// <summary>
    /// BindingSyntax has no members here, unlike Unity's, which offers methods such as
    /// WithInteraction to change the binding.
    /// </summary>
    public struct BindingSyntax
    {
        private readonly InputAction action;
        private readonly int index;
        internal BindingSyntax(InputAction action, int index) { this.action = action; this.index = index; }
    }

    public struct CompositeSyntax
    {
        private readonly InputAction action;
        internal CompositeSyntax(InputAction action) { this.action = action; }
        public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
        {
            action.list.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
            return this;
        }
    }
}

public class InputActionMap : IEnumerable<InputAction>
{
    internal readonly List<InputAction> list = new List<InputAction>();
    public InputActionMap(string name = null) { this.name = name; }
    public string name { get; }
    public InputActionAsset asset { get; internal set; }
    public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(list.ToArray());
    public bool enabled => list.Exists(a => a.enabled);
    public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
    public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null,
        string processors = null, string groups = null, string expectedControlLayout = null)
    {
        var a = new InputAction(name, type, binding) { actionMap = this };
        list.Add(a);
        return a;
    }
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        InputAction a = list.Find(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
        if (a == null && throwIfNotFound) throw new ArgumentException("Cannot find action '" + actionNameOrId + "'");
        return a;
    }
    public void Enable() { foreach (InputAction a in list) a.Enable(); }
    public void Disable() { foreach (InputAction a in list) a.Disable(); }
    public IEnumerator<InputAction> GetEnumerator() => list.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
}

public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
{
    internal readonly List<InputActionMap> maps = new List<InputActionMap>();
    public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
    public InputActionMap AddActionMap(string name)
    {
        var m = new InputActionMap(name) { asset = this };
        maps.Add(m);
        return m;
    }
    public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
    {
        InputActionMap m = maps.Find(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
        if (m == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "'");
        return m;
    }
    // "Action" or "Map/Action".
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        InputAction a = null;
        int slash = actionNameOrId.IndexOf('/');
        if (slash >= 0) a = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
        else foreach (InputActionMap m in maps) if ((a = m.FindAction(actionNameOrId)) != null) break;
        if (a == null && throwIfNotFound) throw new ArgumentException("Cannot find action '" + actionNameOrId + "'");
        return a;
    }
    public void Enable() { foreach (InputActionMap m in maps) m.Enable(); }
    public void Disable() { foreach (InputActionMap m in maps) m.Disable(); }
    public IEnumerator<InputAction> GetEnumerator() { foreach (InputActionMap m in maps) foreach (InputAction a in m.list) yield return a; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

// Enables its actions while it is enabled, as PlayerInput does with its default map.
public class PlayerInput : MonoBehaviour
{
    private InputActionAsset asset;
    public InputActionAsset actions
    {
        get => asset;
        set { asset = value; if (isActiveAndEnabled) asset?.Enable(); }
    }
    private void OnEnable() => asset?.Enable();
    private void OnDisable() => asset?.Disable();
}
}

namespace UnityEngine.InputSystem.Controls
{
public class AxisControl : InputControl<float> { }
public class ButtonControl : AxisControl { }
public class KeyControl : ButtonControl { }
public class Vector2Control : InputControl<Vector2> { }
public partial class DeltaControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.Utilities
{
public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
{
    private readonly TValue[] items;
    public ReadOnlyArray(TValue[] array) { items = array ?? new TValue[0]; }
    public int Count => items?.Length ?? 0;
    public TValue this[int index] => items[index];
    public TValue[] ToArray() => (TValue[])(items ?? new TValue[0]).Clone();
    public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(items ?? new TValue[0])).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
}
