// Stand-in for Unity's object model (UnityEngine.CoreModule): Object (destroyed objects equal null), GameObject,
// Component, Behaviour, MonoBehaviour with coroutines, ScriptableObject, Transform, RectTransform, Debug, Resources
// and the attributes game code puts on its classes. The scene is the list of live GameObjects; Frames runs it.
// Stand-in only: GameObject.Prefab(name) makes a prefab-like GameObject that stays out of the scene (no messages,
// no physics, not found) until Instantiate copies it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
public enum HideFlags
{
    None = 0,
    HideInHierarchy = 1,
    HideInInspector = 2,
    DontSaveInEditor = 4,
    NotEditable = 8,
    DontSaveInBuild = 16,
    DontUnloadUnusedAsset = 32,
    DontSave = 52,
    HideAndDontSave = 61,
}

public enum FindObjectsSortMode { None, InstanceID }

public partial class Object
{
    private static int lastId;
    internal int id = ++lastId;
    internal bool destroyed;
    private string objName = "";

    public string name
    {
        get => this is Component c && c.go is object ? c.go.name : objName;
        set { if (this is Component c && c.go is object) c.go.name = value; else objName = value; }
    }
    public HideFlags hideFlags { get; set; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
    public override int GetHashCode() => id;

    internal static bool Alive(Object o) => o is object && !o.destroyed;
    public static bool operator ==(Object x, Object y)
    {
        bool ax = Alive(x), ay = Alive(y);
        return !ax || !ay ? ax == ay : ReferenceEquals(x, y);
    }
    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => Alive(exists);

    [MethodImpl(MethodImplOptions.NoInlining)] public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t)
    {
        if (Alive(obj)) Scene.due.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
    }
    public static void DestroyImmediate(Object obj) => Scene.Kill(obj);
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Scene.Kill(obj);
    [MethodImpl(MethodImplOptions.NoInlining)] public static void DontDestroyOnLoad(Object target)
    {
        GameObject g = target as GameObject ?? (target as Component)?.go;
        if (g is object) g.tr.root.go.keep = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
    public static T FindObjectOfType<T>(bool includeInactive) where T : Object
    {
        T[] all = FindObjectsOfType<T>(includeInactive);
        return all.Length > 0 ? all[0] : null;
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
    public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
    {
        var found = new List<T>();
        foreach (GameObject g in Scene.objects.ToArray())
        {
            if (g.destroyed || !g.InScene || (!includeInactive && !g.activeInHierarchy)) continue;
            if (g is T gt) found.Add(gt);
            foreach (Component c in g.components)
                if (!c.destroyed && c is T ct) found.Add(ct);
        }
        return found.ToArray();
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Scene.Clone(original, null, true, null, null);
    [MethodImpl(MethodImplOptions.NoInlining)] public static T Instantiate<T>(T original, Transform parent) where T : Object
        => (T)Scene.Clone(original, parent, false, null, null);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => (T)Scene.Clone(original, parent, worldPositionStays, null, null);
    [MethodImpl(MethodImplOptions.NoInlining)] public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => (T)Scene.Clone(original, null, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        => (T)Scene.Clone(original, parent, true, position, rotation);

    internal Object CloneBare() { var o = (Object)MemberwiseClone(); o.id = ++lastId; return o; }
}

public partial class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal Transform tr;
    internal bool self = true, keep, asset;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) { }
    public GameObject(string name, params Type[] components) : this(name, true)
    {
        foreach (Type t in components) AddComponent(t);
    }
    internal GameObject(string name, bool withTransform)
    {
        this.name = name;
        Scene.objects.Add(this);
        if (withTransform) Attach(new Transform());
    }
    /// <summary>Stand-in only: a prefab asset, outside the scene until Instantiate copies it.</summary>
    public static GameObject Prefab(string name)
    {
        var g = new GameObject(name, false) { asset = true };
        g.Attach(new Transform());
        return g;
    }

    public GameObject gameObject => this;
    public Transform transform => tr;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string t) => tag == t;
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (tr.par is null || tr.par.go.activeInHierarchy);
    internal bool InScene => !tr.root.go.asset;
    internal bool Live => !destroyed && activeInHierarchy && InScene;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetActive(bool value)
    {
        if (self == value) return;
        bool was = Live;
        self = value;
        if (Live != was) Scene.Propagate(this, !was);
    }

    internal void Attach(Component c)
    {
        c.go = this;
        if (c is Transform t) tr = t;
        components.Add(c);
        if (c is Behaviour b) Scene.behaviours.Add(b);
        if (c is Collider k) Scene.colliders.Add(k);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    /// <summary>
    /// DisallowMultipleComponent is not checked here, so a second copy of such a type is added;
    /// Unity refuses to add it.
    /// </summary>
    public Component AddComponent(Type componentType)
    {
        if (componentType == typeof(Transform)) return null;
        if (componentType == typeof(RectTransform)) { ToRect(); return tr; }
        foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                if (need is object && GetComponent(need) is null) AddComponent(need);
        var c = (Component)Activator.CreateInstance(componentType, true);
        Attach(c);
        if (c is Behaviour b && Live) Scene.Wake(b);
        return c;
    }
    internal void ToRect()
    {
        if (tr is RectTransform) return;
        Transform old = tr;
        var r = new RectTransform { lp = old.lp, lr = old.lr, ls = old.ls, par = old.par, children = old.children, go = this };
        foreach (Transform ch in r.children) ch.par = r;
        if (r.par is object) r.par.children[r.par.children.IndexOf(old)] = r;
        components[components.IndexOf(old)] = r;
        old.destroyed = true;
        tr = r;
    }

    public T GetComponent<T>() => (T)(object)Scene.Scan(this, typeof(T), 0, true, null);
    public Component GetComponent(Type type) => Scene.Scan(this, type, 0, true, null);
    public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
    public T[] GetComponents<T>() => Scene.All<T>(this, 0, true);
    public Component[] GetComponents(Type type) => Scene.All<Component>(this, 0, true, type);
    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>(bool includeInactive)
        => (T)(object)Scene.Scan(this, typeof(T), 1, includeInactive, null);
    public Component GetComponentInChildren(Type type, bool includeInactive = false) => Scene.Scan(this, type, 1, includeInactive, null);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Scene.All<T>(this, 1, includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)Scene.Scan(this, typeof(T), 2, includeInactive, null);
    public Component GetComponentInParent(Type type, bool includeInactive = false) => Scene.Scan(this, type, 2, includeInactive, null);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => Scene.All<T>(this, 2, includeInactive);

    /// <summary>
    /// Only whole names are compared. Unity treats a name containing '/' as a path through the
    /// hierarchy.
    /// </summary>
    public static GameObject Find(string name)
    {
        foreach (GameObject g in Scene.objects) if (g.Live && g.name == name) return g;
        return null;
    }
}

public partial class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go?.tr;
    public string tag { get => go.tag; set => go.tag = value; }
    public bool CompareTag(string t) => go.tag == t;
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponent<T>() => go.GetComponent<T>();
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponent(Type type) => go.GetComponent(type);
    public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    [MethodImpl(MethodImplOptions.NoInlining)] public T[] GetComponents<T>() => go.GetComponents<T>();
    public Component[] GetComponents(Type type) => go.GetComponents(type);
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponentInChildren(Type t) => go.GetComponentInChildren(t, false);
    public Component GetComponentInChildren(Type t, bool includeInactive) => go.GetComponentInChildren(t, includeInactive);
    [MethodImpl(MethodImplOptions.NoInlining)] public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    [MethodImpl(MethodImplOptions.NoInlining)] public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
    public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
    [MethodImpl(MethodImplOptions.NoInlining)] public Component GetComponentInParent(Type t) => go.GetComponentInParent(t, false);
    public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
}

public partial class Behaviour : Component
{
    private bool on = true;
    internal bool awoken, started;
    public bool enabled
    {
        get => on;
        set
        {
            if (on == value) return;
            on = value;
            if (awoken && go is object && go.Live) Scene.Send(this, value ? "OnEnable" : "OnDisable");
        }
    }
    public bool isActiveAndEnabled => on && !destroyed && go is object && go.Live;
}

public partial class MonoBehaviour : Behaviour
{
    internal readonly List<Coroutine> routines = new List<Coroutine>();

    [MethodImpl(MethodImplOptions.NoInlining)] public Coroutine StartCoroutine(IEnumerator routine)
    {
        // A null routine only logs the inactive-object error and returns null here; Unity throws a
        // NullReferenceException for a null routine.
        if (routine == null || go is null || !go.Live)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(routine);
        routines.Add(c);
        if (!c.Step()) routines.Remove(c);
        return c;
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopCoroutine(Coroutine routine)
    {
        if (routine is null) return;
        routine.done = true;
        routines.Remove(routine);
    }
    public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in routines.ToArray()) if (c.first == routine) StopCoroutine(c); }
    [MethodImpl(MethodImplOptions.NoInlining)] public void StopAllCoroutines() { foreach (Coroutine c in routines.ToArray()) StopCoroutine(c); }
    internal void StepRoutines()
    {
        foreach (Coroutine c in routines.ToArray())
            if (!c.done && c.frame != Time.frameCount && !c.Step()) routines.Remove(c);
    }
}

public class YieldInstruction { }

public partial class Coroutine : YieldInstruction
{
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal readonly IEnumerator first;
    internal object wait;
    internal float until;
    internal bool done;
    internal int frame;
    internal Coroutine(IEnumerator routine) { first = routine; stack.Push(routine); }

    // Runs the routine up to its next yield; false once it has finished.
    internal bool Step()
    {
        frame = Time.frameCount;
        while (stack.Count > 0 && !done)
        {
            if (wait is WaitForSeconds && Time.time < until) return true;
            if (wait is CustomYieldInstruction cy && cy.keepWaiting) return true;
            if (wait is Coroutine inner && !inner.done) return true;
            wait = null;
            IEnumerator top = stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; break; }
            if (!more) { stack.Pop(); continue; }
            object y = top.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
            wait = y;
            if (y is WaitForSeconds w) until = Time.time + w.seconds;
            return true;
        }
        done = true;
        return false;
    }
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}
/// <summary>
/// Step treats this like yielding null. StepRoutines skips any routine already stepped this frame,
/// so the routine resumes in a later frame. Unity resumes it at the end of the same frame.
/// </summary>
public sealed class WaitForEndOfFrame : YieldInstruction { }
public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public virtual void Reset() { }
}
public sealed class WaitUntil : CustomYieldInstruction
{
    private readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
}
public sealed class WaitWhile : CustomYieldInstruction
{
    private readonly Func<bool> predicate;
    public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => predicate();
}

public partial class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// This only constructs the instance; Unity's CreateInstance also sends Awake and OnEnable to
    /// it.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public enum Space { World = 0, Self = 1 }

public partial class Transform : Component, IEnumerable
{
    internal Vector3 lp;
    internal Quaternion lr = Quaternion.identity;
    internal Vector3 ls = Vector3.one;
    internal Transform par;
    internal List<Transform> children = new List<Transform>();

    public Transform parent { get => par; set => SetParent(value, true); }
    public Transform root { get { Transform t = this; while (t.par is object) t = t.par; return t; } }
    public int childCount => children.Count;
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    public bool IsChildOf(Transform parent)
    {
        for (Transform t = this; t is object; t = t.par) if (ReferenceEquals(t, parent)) return true;
        return false;
    }
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            Transform next = null;
            foreach (Transform ch in t.children) if (ch.name == part) { next = ch; break; }
            if (next is null) return null;
            t = next;
        }
        return t;
    }
    public void SetParent(Transform p) => SetParent(p, true);
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (parent is object && (parent.destroyed || parent.IsChildOf(this))) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        par?.children.Remove(this);
        par = parent;
        par?.children.Add(this);
        if (!worldPositionStays) return;
        position = wp;
        rotation = wr;
        ls = par is null ? ws : Div(ws, par.lossyScale);
    }
    private static Vector3 Div(Vector3 a, Vector3 b)
        => new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);

    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value.normalized; }
    public Vector3 localScale { get => ls; set => ls = value; }
    public Vector3 lossyScale => par is null ? ls : Vector3.Scale(par.lossyScale, ls);
    public Vector3 position
    {
        get => par is null ? lp : par.TransformPoint(lp);
        set => lp = par is null ? value : par.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => par is null ? lr : par.rotation * lr;
        set => lr = (par is null ? value : Quaternion.Inverse(par.rotation) * value).normalized;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

    [MethodImpl(MethodImplOptions.NoInlining)] public Vector3 TransformPoint(Vector3 position)
    {
        Vector3 q = lp + lr * Vector3.Scale(ls, position);
        return par is null ? q : par.TransformPoint(q);
    }
    public Vector3 InverseTransformPoint(Vector3 position)
    {
        Vector3 q = par is null ? position : par.InverseTransformPoint(position);
        return Div(Quaternion.Inverse(lr) * (q - lp), ls);
    }
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

    public void Translate(Vector3 translation) => Translate(translation, Space.Self);
    public void Translate(Vector3 translation, Space relativeTo)
        => position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
    public void Rotate(Vector3 eulers, Space relativeTo)
    {
        Quaternion q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self) localRotation = lr * q;
        else rotation = q * rotation;
    }
    public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
    [MethodImpl(MethodImplOptions.NoInlining)] public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
        else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        Vector3 d = worldPosition - position;
        if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
    }
}

public partial class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
}

public class Debug
{
    public static void Log(object message) => Console.WriteLine("[Info   : Unity Log] " + message);
    /// <summary>
    /// The context object is dropped; Unity uses it to link the log entry to that object in the
    /// editor.
    /// </summary>
    public static void Log(object message, Object context) => Log(message);
    public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
    public static void LogWarning(object message, Object context) => LogWarning(message);
    public static void LogError(object message) => Console.WriteLine("[Error  : Unity Log] " + message);
    public static void LogError(object message, Object context) => LogError(message);
    public static void LogException(Exception exception) => LogError(exception);
    /// <summary>
    /// The DrawLine and DrawRay overloads draw nothing; in Unity they draw lines in the editor's
    /// Scene view.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
}

public partial class Resources
{
    // Unity 2022 has only LegacyRuntime.ttf built in; Arial.ttf gives null.
    [MethodImpl(MethodImplOptions.NoInlining)] public static T GetBuiltinResource<T>(string path) where T : Object
        => typeof(T) == typeof(Font) && path == "LegacyRuntime.ttf" ? (T)(Object)new Font(path) : null;
}

public partial class DefaultExecutionOrder : Attribute
{
    public DefaultExecutionOrder(int order) { this.order = order; }
    public int order { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
}
public sealed class DisallowMultipleComponent : Attribute { }
public sealed class SerializeField : Attribute { }
public sealed class HideInInspector : Attribute { }
public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
