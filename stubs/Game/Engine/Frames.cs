// Stand-in for Unity's player loop: Frames (stand-in only) steps the scene one frame at a time, Time holds the
// clock, and Scene (internal) keeps the live objects, sends Unity messages found by reflection, copies objects for
// Instantiate and destroys them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
/// <summary>Stand-in only: the host's frame runner (60 frames a second).</summary>
public static class Frames
{
    public const float Rate = 60f;

    public static void Step()
    {
        // Each step advances the clock by a fixed sixtieth of a second, unlike Unity, where
        // deltaTime is the measured length of the last frame, so timing here is exact and
        // repeatable.
        Time.Advance(1f / Rate);
        InputSystem.InputSystem.Advance();
        List<Behaviour> list = Scene.Sorted();
        foreach (Behaviour b in list)
            if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Scene.Send(b, "Start"); }
        // FixedUpdate at its own rate, with deltaTime reading fixedDeltaTime meanwhile.
        float dt = Time.deltaTime;
        Time.fixedAccumulated += dt;
        while (Time.fixedAccumulated >= Time.fixedDeltaTime)
        {
            Time.fixedAccumulated -= Time.fixedDeltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            foreach (Behaviour b in list) if (b.started && b.isActiveAndEnabled) Scene.Send(b, "FixedUpdate");
        }
        Time.deltaTime = dt;
        foreach (Behaviour b in list)
        {
            if (!b.awoken || !b.isActiveAndEnabled) continue;
            if (!b.started) { b.started = true; Scene.Send(b, "Start"); }
            if (b.isActiveAndEnabled) Scene.Send(b, "Update");
        }
        foreach (Behaviour b in list)
            if (b is MonoBehaviour m && m.routines.Count > 0 && !m.destroyed && m.go.Live) m.StepRoutines();
        foreach (Behaviour b in list)
            if (b.started && b.isActiveAndEnabled) Scene.Send(b, "LateUpdate");
        Scene.DestroyDue();
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) Step();
    }

    /// <summary>Destroys every GameObject (prefabs too) that is not under DontDestroyOnLoad.</summary>
    public static void UnloadScene()
    {
        foreach (GameObject g in Scene.objects.ToArray())
            if (!g.destroyed && g.tr.par is null && !g.keep) Scene.Kill(g);
        Scene.due.RemoveAll(d => d.Key.destroyed);
    }
}

public partial class Time
{
    public static float deltaTime { get; internal set; } = 1f / Frames.Rate;
    public static float unscaledDeltaTime { get; private set; } = 1f / Frames.Rate;
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float realtimeSinceStartup { get; private set; }
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    internal static float fixedAccumulated;

    internal static void Advance(float dt)
    {
        unscaledDeltaTime = dt;
        deltaTime = dt * timeScale;
        time += deltaTime;
        unscaledTime += dt;
        // realtimeSinceStartup grows by the simulated step here, unlike Unity, where it reads the
        // real clock and keeps running whether or not frames are stepped.
        realtimeSinceStartup += dt;
        frameCount++;
    }
}

internal static class Scene
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
    internal static readonly List<Collider> colliders = new List<Collider>();
    internal static readonly List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
    private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
    private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

    private static int Order(Type t)
    {
        if (!orders.TryGetValue(t, out int o))
            orders[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
        return o;
    }

    // Behaviours in the scene, by DefaultExecutionOrder, then by creation.
    internal static List<Behaviour> Sorted()
    {
        var list = behaviours.FindAll(b => b.go.InScene);
        list.Sort((a, b) => { int c = Order(a.GetType()).CompareTo(Order(b.GetType())); return c != 0 ? c : a.id.CompareTo(b.id); });
        return list;
    }

    internal static MethodInfo Message(Type type, string name, int args)
    {
        var key = new KeyValuePair<Type, string>(type, name);
        if (messages.TryGetValue(key, out MethodInfo found)) return found;
        for (Type t = type; found == null && t != null && t != typeof(Behaviour); t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && m.GetParameters().Length == args && !m.IsAbstract) { found = m; break; }
        return messages[key] = found;
    }

    internal static void Send(Component target, string name, params object[] args)
    {
        MethodInfo m = Message(target.GetType(), name, args.Length);
        if (m == null) return;
        try { m.Invoke(target, args); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
    }

    internal static void Wake(Behaviour b)
    {
        if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
        if (b.enabled && !b.destroyed && b.go.Live) Send(b, "OnEnable");
    }

    // The GameObject's subtree went live (on) or stopped being live.
    internal static void Propagate(GameObject g, bool on)
    {
        foreach (Component c in g.components.ToArray())
        {
            if (!(c is Behaviour b) || b.destroyed) continue;
            if (on) Wake(b);
            else
            {
                if (b.enabled && b.awoken) Send(b, "OnDisable");
                (b as MonoBehaviour)?.StopAllCoroutines();
            }
        }
        foreach (Transform ch in g.tr.children.ToArray())
            if (ch.go.self) Propagate(ch.go, on);
    }

    // dir: 0 the object itself, 1 it and its children, 2 it and its parents.
    internal static Component Scan(GameObject g, Type t, int dir, bool inactive, List<Component> all)
    {
        if (dir == 0 || inactive || g.activeInHierarchy)
            foreach (Component c in g.components)
                if (!c.destroyed && t.IsInstanceOfType(c))
                {
                    if (all == null) return c;
                    all.Add(c);
                }
        if (dir == 1)
            foreach (Transform ch in g.tr.children)
            {
                Component r = Scan(ch.go, t, 1, inactive, all);
                if (r is object) return r;
            }
        if (dir == 2 && g.tr.par is object) return Scan(g.tr.par.go, t, 2, inactive, all);
        return null;
    }

    internal static T[] All<T>(GameObject g, int dir, bool inactive, Type t = null)
    {
        var all = new List<Component>();
        Scan(g, t ?? typeof(T), dir, inactive, all);
        return all.ConvertAll(c => (T)(object)c).ToArray();
    }

    internal static void DestroyDue()
    {
        foreach (var d in due.ToArray())
            if (d.Value <= Time.time) { due.Remove(d); Kill(d.Key); }
    }

    internal static void Kill(Object obj)
    {
        if (!Object.Alive(obj)) return;
        if (obj is GameObject g)
        {
            bool live = g.Live;
            foreach (Component c in g.components.ToArray())
                if (c is Behaviour b && !b.destroyed)
                {
                    if (live && b.enabled && b.awoken) Send(b, "OnDisable");
                    if (b.awoken) Send(b, "OnDestroy");
                }
            foreach (Transform ch in g.tr.children.ToArray()) Kill(ch.go);
            foreach (Component c in g.components) Forget(c);
            g.tr.par?.children.Remove(g.tr);
            g.tr.par = null;
            g.destroyed = true;
            objects.Remove(g);
        }
        else if (obj is Component c)
        {
            if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (c is Behaviour b)
            {
                if (b.enabled && b.awoken && b.go.Live) Send(b, "OnDisable");
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.go.components.Remove(c);
            Forget(c);
        }
        else obj.destroyed = true;
    }

    private static void Forget(Component c)
    {
        c.destroyed = true;
        if (c is Behaviour b) { behaviours.Remove(b); (b as MonoBehaviour)?.routines.Clear(); }
        if (c is Collider k) colliders.Remove(k);
    }

    // Instantiate: copies the hierarchy and every component, remapping references inside it, then wakes the copy.
    internal static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion? rot)
    {
        if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is Component oc)
        {
            var copy = (GameObject)Clone(oc.go, parent, stays, pos, rot);
            return copy.components[oc.go.components.IndexOf(oc)];
        }
        if (!(original is GameObject src))
        {
            Object o = original.CloneBare();
            o.name = original.name + "(Clone)";
            return o;
        }
        var map = new Dictionary<Object, Object>();
        GameObject root = CopyTree(src, map);
        foreach (var kv in map)
            if (kv.Key is Component) CopyFields((Component)kv.Key, (Component)kv.Value, map);
        root.name = src.name + "(Clone)";
        root.tr.par = null;
        root.tr.SetParent(parent, false);
        if (pos.HasValue) { root.tr.position = pos.Value; root.tr.rotation = rot.Value; }
        else if (stays) { root.tr.position = src.tr.position; root.tr.rotation = src.tr.rotation; }
        if (root.Live) Propagate(root, true);
        return root;
    }

    private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
    {
        var g = new GameObject(src.name, false) { self = src.self, layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
        map[src] = g;
        foreach (Component c in src.components)
        {
            if (c.destroyed) continue;
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            map[c] = n;
            g.Attach(n);
        }
        foreach (Transform ch in src.tr.children) CopyTree(ch.go, map);
        return g;
    }

    private static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

    private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
        // Every instance field below the engine base types is copied, private and non-serialized
        // ones included, unlike Unity's Instantiate, which copies only serialized fields and
        // leaves the rest at their initial values.
        for (Type t = from.GetType(); Array.IndexOf(engineBases, t) < 0; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(to, Remap(f.GetValue(from), f.GetValue(to), map));
    }

    private static object Remap(object v, object own, Dictionary<Object, Object> map)
    {
        if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
        if (v is Delegate) return own;
        if (v is Array a)
        {
            var b = (Array)a.Clone();
            for (int i = 0; i < b.Length; i++) if (b.GetValue(i) is Object e && map.TryGetValue(e, out Object n)) b.SetValue(n, i);
            return b;
        }
        if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(v.GetType());
            foreach (object e in list) copy.Add(Remap(e, null, map));
            return copy;
        }
        if (v is IEnumerable && !(v is string) && own is object && own.GetType() == v.GetType()) return own;
        return v;
    }
}
}
