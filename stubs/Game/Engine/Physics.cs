// Stand-in for Unity's physics (UnityEngine.PhysicsModule): sphere, capsule and box colliders (boxes are
// axis-aligned in the world: a rotated box counts as the box around it), queries against the colliders that are
// enabled on live GameObjects, a CharacterController that slides along colliders, LayerMask with the game's layers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

[Flags]
public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

public partial struct LayerMask
{
    private static readonly string[] names =
    {
        "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Props", "HelmetVisor",
        "Room", "InteractableObject", "Foliage", "Colliders", "PhysicsObject", "Triggers", "MapRadar", "NavigationSurface",
        "", "Anomaly", "LineOfSight", "Enemies", "PlayerRagdoll", "MapHazards", "ScanNode", "EnemiesNotRendered",
        "MiscLevelGeometry", "Terrain", "PlaceableShipObjects", "PlacementBlocker", "Railing", "DecalStickableSurface", "CompanyCruiser", "",
    };
    private int m_Mask;
    public int value { get => m_Mask; set => m_Mask = value; }
    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    [MethodImpl(MethodImplOptions.NoInlining)] public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] : "";
    public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
        return mask;
    }
}

public partial struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
    /// <summary>
    /// RaycastHit.transform in this stub always returns the hit collider's own transform. Unity
    /// instead returns the attached Rigidbody's transform when the collider has one.
    /// </summary>
    public Transform transform => collider?.transform;
    public Rigidbody rigidbody => collider?.attachedRigidbody;
}

public partial class Collider : Component
{
    private bool on = true;
    public bool enabled { get => on; set => on = value; }
    public bool isTrigger { get; set; }
    public LayerMask includeLayers { get; set; }
    public LayerMask excludeLayers { get; set; }
    public Rigidbody attachedRigidbody => go.GetComponentInParent<Rigidbody>(true);
    internal bool InWorld => on && !destroyed && go.Live;

    // Round shapes are a segment a-b with a radius; boxes give their world box.
    internal virtual bool Round(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0f; return true; }
    internal virtual bool Box(out Bounds box) { box = default; return false; }
    internal static float MaxScale(Transform t)
    {
        Vector3 s = t.lossyScale;
        return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
    }

    public Bounds bounds
    {
        get
        {
            if (Box(out Bounds box)) return box;
            Round(out Vector3 a, out Vector3 b, out float r);
            var rr = new Vector3(r, r, r);
            var bb = new Bounds(a, Vector3.zero);
            bb.SetMinMax(Vector3.Min(a, b) - rr, Vector3.Max(a, b) + rr);
            return bb;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public Vector3 ClosestPoint(Vector3 position)
    {
        if (Box(out Bounds box)) return box.ClosestPoint(position);
        Round(out Vector3 a, out Vector3 b, out float r);
        Vector3 q = Geo.OnSegment(position, a, b), d = position - q;
        return d.magnitude <= r ? position : q + d.normalized * r;
    }

    // Distance from p to the shape, 0 inside.
    internal float Dist(Vector3 p) => (ClosestPoint(p) - p).magnitude;

    public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        if (Sweep(ray.origin, ray.direction, 0f, out float t, out Vector3 n, out Vector3 pt) != 1 || t > maxDistance) return false;
        hitInfo = new RaycastHit { point = pt, normal = n, distance = t, collider = this };
        return true;
    }

    // A sphere of radius r moving from o along the unit direction d: 0 no contact, 1 contact at t, 2 overlapping
    // at the start (n then points out of the shape).
    internal int Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n, out Vector3 point)
    {
        t = 0f;
        if (Box(out Bounds box))
        {
            Bounds big = box;
            big.extents += new Vector3(r, r, r);
            if (big.Contains(o))
            {
                n = Geo.OutOfBox(o, box);
                point = box.ClosestPoint(o);
                return 2;
            }
            if (!Geo.RayBox(o, d, big.min, big.max, out t, out n)) { point = default; return 0; }
            point = box.ClosestPoint(o + d * t);
            return 1;
        }
        Round(out Vector3 a, out Vector3 b, out float R);
        Vector3 q = Geo.OnSegment(o, a, b);
        if ((o - q).magnitude < R + r)
        {
            n = (o - q).sqrMagnitude > 1e-12f ? (o - q).normalized : Vector3.up;
            point = q + n * R;
            return 2;
        }
        if (!Geo.RayRound(o, d, a, b, R + r, out t)) { n = default; point = default; return 0; }
        Vector3 c = o + d * t;
        q = Geo.OnSegment(c, a, b);
        n = (c - q).normalized;
        point = q + n * R;
        return 1;
    }
}

public partial class SphereCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    internal override bool Round(out Vector3 a, out Vector3 b, out float r)
    {
        a = b = transform.TransformPoint(center);
        r = radius * MaxScale(transform);
        return true;
    }
}

public partial class CapsuleCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int direction { get; set; } = 1;
    internal override bool Round(out Vector3 a, out Vector3 b, out float r)
    {
        Vector3 c = transform.TransformPoint(center);
        Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
        // This stub scales both radius and height by the largest of the three lossy scale axes.
        // Unity scales the capsule's height by the scale along its direction axis, and its radius
        // by the larger of the other two axes.
        float s = MaxScale(transform);
        r = radius * s;
        float half = Math.Max(0f, height * s / 2f - r);
        a = c - axis * half;
        b = c + axis * half;
        return true;
    }
}

public partial class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    internal override bool Round(out Vector3 a, out Vector3 b, out float r) { a = b = default; r = 0f; return false; }
    internal override bool Box(out Bounds box)
    {
        Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
        Quaternion q = transform.rotation;
        Vector3 e = Geo.Abs(q * new Vector3(h.x, 0f, 0f)) + Geo.Abs(q * new Vector3(0f, h.y, 0f)) + Geo.Abs(q * new Vector3(0f, 0f, h.z));
        box = new Bounds(transform.TransformPoint(center), e * 2f);
        return true;
    }
}

public partial class MeshCollider : Collider
{
    /// <summary>
    /// MeshCollider does not override Round or Box, so it keeps the base shape: a zero-radius point
    /// at the transform's position. Its bounds are therefore empty, and queries reach it only at
    /// that single point. Unity tests against the mesh surface itself.
    /// </summary>
    public bool convex { get; set; }
}

public partial class Rigidbody : Component
{
    /// <summary>
    /// velocity here is only a stored value. Nothing in this stub moves a Rigidbody by its velocity
    /// or applies gravity to it, whereas Unity's simulation does both on every physics step.
    /// position and rotation write straight to the transform.
    /// </summary>
    public Vector3 velocity { get; set; }
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
}

public partial class ControllerColliderHit
{
    public CharacterController controller { get; internal set; }
    public Collider collider { get; internal set; }
    public Vector3 point { get; internal set; }
    public Vector3 normal { get; internal set; }
    public Vector3 moveDirection { get; internal set; }
    public float moveLength { get; internal set; }
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
    public Rigidbody rigidbody => collider.attachedRigidbody;
}

public partial class CharacterController : Collider
{
    public Vector3 center { get; set; }
    public float height { get; set; } = 2f;
    public float radius { get; set; } = 0.5f;
    public float skinWidth { get; set; } = 0.08f;
    /// <summary>
    /// Move never reads stepOffset or slopeLimit. This controller therefore neither climbs steps
    /// nor treats steep slopes differently from walls or floors. Unity's CharacterController steps
    /// up ledges no higher than stepOffset and does not let the capsule walk up slopes steeper than
    /// slopeLimit.
    /// </summary>
    public float stepOffset { get; set; } = 0.3f;
    public float slopeLimit { get; set; } = 45f;
    public float minMoveDistance { get; set; } = 0.001f;
    public bool isGrounded { get; private set; }
    public CollisionFlags collisionFlags { get; private set; }
    public Vector3 velocity { get; private set; }

    // An upright capsule at the transform's position.
    internal override bool Round(out Vector3 a, out Vector3 b, out float r) => Shape(transform.position, out a, out b, out r);
    private bool Shape(Vector3 at, out Vector3 a, out Vector3 b, out float r)
    {
        Vector3 s = transform.lossyScale;
        Vector3 c = at + Vector3.Scale(center, s);
        r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
        float half = Math.Max(0f, height * Math.Abs(s.y) / 2f - r);
        a = c - Vector3.up * half;
        b = c + Vector3.up * half;
        return true;
    }

    internal bool Blocks(Collider c)
    {
        if (c == this || c.go == go || !c.InWorld || c.isTrigger || Physics.GetIgnoreCollision(this, c)) return false;
        int bit = 1 << c.go.layer;
        if ((includeLayers & bit) != 0) return true;
        if ((excludeLayers & bit) != 0) return false;
        return !Physics.GetIgnoreLayerCollision(go.layer, c.go.layer);
    }

    // The nearest collider the capsule at pos meets moving along dir, within max.
    private bool Cast(Vector3 pos, Vector3 dir, float max, out float best, out Vector3 normal, out Vector3 point, out Collider hit)
    {
        Shape(pos, out Vector3 a, out Vector3 b, out float r);
        int n = Math.Max(2, (int)Math.Ceiling((b - a).magnitude / Math.Max(r, 0.01f)) + 1);
        best = float.PositiveInfinity;
        normal = point = default;
        hit = null;
        foreach (Collider c in Scene.colliders.ToArray())
        {
            if (!Blocks(c)) continue;
            for (int k = 0; k < n; k++)
            {
                Vector3 s = Vector3.LerpUnclamped(a, b, k / (float)(n - 1));
                int got = c.Sweep(s, dir, r, out float t, out Vector3 nn, out Vector3 pt);
                if (got == 2) { if (Vector3.Dot(dir, nn) >= 0f) continue; t = 0f; }
                if (got != 0 && t <= max && t < best) { best = t; normal = nn; point = pt; hit = c; }
            }
        }
        return hit is object;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public CollisionFlags Move(Vector3 motion)
    {
        if (!InWorld)
        {
            Debug.LogError("CharacterController.Move called on inactive controller");
            return CollisionFlags.None;
        }
        if (motion.magnitude < minMoveDistance) return CollisionFlags.None;
        var flags = CollisionFlags.None;
        var hits = new List<ControllerColliderHit>();
        Vector3 start = transform.position, pos = start, rest = motion;
        for (int i = 0; i < 5 && rest.sqrMagnitude > 1e-12f; i++)
        {
            float len = rest.magnitude;
            Vector3 dir = rest / len;
            // A surface within the skin width (along its normal) after the move is touched; the capsule
            // stops with that gap left.
            bool touched = Cast(pos, dir, len + skinWidth * 20f, out float t, out Vector3 n, out Vector3 pt, out Collider c);
            float k = Math.Max(-Vector3.Dot(dir, n), 0.05f);
            if (!touched || t > len + skinWidth / k)
            {
                pos += rest;
                break;
            }
            float step = Mathf.Clamp(t - skinWidth / k, 0f, len);
            pos += dir * step;
            rest -= dir * step;
            flags |= n.y > 0.5f ? CollisionFlags.Below : n.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
            hits.Add(new ControllerColliderHit { controller = this, collider = c, point = pt, normal = n, moveDirection = motion.normalized, moveLength = motion.magnitude });
            float into = Vector3.Dot(rest, n);
            if (into < 0f) rest -= n * into;
        }
        transform.position = pos;
        velocity = (pos - start) / Math.Max(Time.deltaTime, 1e-6f);
        collisionFlags = flags;
        isGrounded = (flags & CollisionFlags.Below) != 0;
        foreach (ControllerColliderHit h in hits)
            foreach (Component b in go.components.ToArray())
                if (b is MonoBehaviour m && m.isActiveAndEnabled) Scene.Send(m, "OnControllerColliderHit", h);
        return flags;
    }
}

public partial class Physics
{
    public const int DefaultRaycastLayers = -5;
    public const int AllLayers = -1;
    public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    public static bool queriesHitTriggers { get; set; } = true;
    private static readonly bool[,] ignoredLayers = new bool[32, 32];
    private static readonly HashSet<long> ignoredPairs = new HashSet<long>();
    private static long Pair(Collider a, Collider b)
        => a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;

    /// <summary>
    /// ignoredLayers is never filled by any method shown here, so this returns false for every pair
    /// of layers. Unity reads the project's layer collision matrix and any changes made through
    /// IgnoreLayerCollision.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers[layer1, layer2];
    [MethodImpl(MethodImplOptions.NoInlining)] public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
    {
        if (ignore) ignoredPairs.Add(Pair(collider1, collider2));
        else ignoredPairs.Remove(Pair(collider1, collider2));
    }
    public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
    public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Contains(Pair(collider1, collider2));
    // Transforms are read live, so there is nothing to hand over.
    [MethodImpl(MethodImplOptions.NoInlining)] public static void SyncTransforms() { }

    private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
    {
        bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        foreach (Collider c in Scene.colliders.ToArray())
            if (c.InWorld && (layerMask & (1 << c.go.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
    }

    // Every collider a sphere of the radius meets moving along the direction, nearest first.
    private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
        QueryTriggerInteraction q, bool overlaps)
    {
        var hits = new List<RaycastHit>();
        Vector3 d = direction.normalized;
        if (d == Vector3.zero) return hits;
        foreach (Collider c in Candidates(layerMask, q))
        {
            int got = c.Sweep(origin, d, radius, out float t, out Vector3 n, out Vector3 pt);
            if (got == 1 && t <= maxDistance) hits.Add(new RaycastHit { point = pt, normal = n, distance = t, collider = c });
            else if (got == 2 && overlaps) hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c });
        }
        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits;
    }

    private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
    {
        hitInfo = hits.Count > 0 ? hits[0] : default;
        return hits.Count > 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => First(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
    public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

    [MethodImpl(MethodImplOptions.NoInlining)] public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
        float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
    [MethodImpl(MethodImplOptions.NoInlining)] public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction,
        float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

    [MethodImpl(MethodImplOptions.NoInlining)] public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Linecast(start, end, out _, layerMask, queryTriggerInteraction);
    public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

    [MethodImpl(MethodImplOptions.NoInlining)] public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var found = new List<Collider>();
        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            if (c.Dist(position) <= radius) found.Add(c);
        return found.ToArray();
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
        int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => Fill(new List<Collider>(OverlapSphere(position, radius, layerMask, queryTriggerInteraction)), results);
    public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var found = new List<Collider>();
        foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            if (Geo.SegmentDist(c, point0, point1) <= radius) found.Add(c);
        return found.ToArray();
    }
    [MethodImpl(MethodImplOptions.NoInlining)] public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        => OverlapCapsule(start, end, radius, layerMask, queryTriggerInteraction).Length > 0;

    private static int Fill<T>(List<T> found, T[] results)
    {
        int n = Math.Min(found.Count, results.Length);
        found.CopyTo(0, results, 0, n);
        return n;
    }
}

internal static class Geo
{
    internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

    internal static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float l = ab.sqrMagnitude;
        return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
    }

    // Smallest distance from the segment to the collider (the distance is convex along the segment).
    internal static float SegmentDist(Collider c, Vector3 a, Vector3 b)
    {
        float lo = 0f, hi = 1f;
        for (int i = 0; i < 40; i++)
        {
            float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
            if (c.Dist(Vector3.LerpUnclamped(a, b, m1)) <= c.Dist(Vector3.LerpUnclamped(a, b, m2))) hi = m2; else lo = m1;
        }
        return c.Dist(Vector3.LerpUnclamped(a, b, (lo + hi) / 2f));
    }

    // The way out of a box through its nearest face.
    internal static Vector3 OutOfBox(Vector3 p, Bounds box)
    {
        Vector3 c = box.ClosestPoint(p);
        if ((p - c).sqrMagnitude > 1e-12f) return (p - c).normalized;
        Vector3 lo = box.min, hi = box.max, n = Vector3.up;
        float best = float.PositiveInfinity;
        for (int i = 0; i < 3; i++)
        {
            if (p[i] - lo[i] < best) { best = p[i] - lo[i]; n = Vector3.zero; n[i] = -1f; }
            if (hi[i] - p[i] < best) { best = hi[i] - p[i]; n = Vector3.zero; n[i] = 1f; }
        }
        return n;
    }

    internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
    {
        t = 0f;
        Vector3 m = o - c;
        float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
        if (cc <= 0f || b > 0f) return false;
        float disc = b * b - cc;
        if (disc < 0f) return false;
        t = -b - (float)Math.Sqrt(disc);
        return true;
    }

    // A ray from outside against a capsule (segment a-b, radius r).
    internal static bool RayRound(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
    {
        t = float.PositiveInfinity;
        bool hit = false;
        if (RaySphere(o, d, a, r, out float t1)) { t = t1; hit = true; }
        if (RaySphere(o, d, b, r, out float t2) && t2 < t) { t = t2; hit = true; }
        Vector3 ba = b - a, oa = o - a;
        float baba = Vector3.Dot(ba, ba);
        if (baba > 1e-8f)
        {
            float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float A = baba - bard * bard, B = baba * rdoa - baoa * bard, C = baba * oaoa - baoa * baoa - r * r * baba;
            float h = B * B - A * C;
            if (A > 1e-8f && h >= 0f)
            {
                float tc = (-B - (float)Math.Sqrt(h)) / A, y = baoa + tc * bard;
                if (tc >= 0f && y > 0f && y < baba && tc < t) { t = tc; hit = true; }
            }
        }
        return hit;
    }

    internal static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 n)
    {
        float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
        int axis = -1;
        float sign = 0f;
        t = 0f;
        n = default;
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) return false;
                continue;
            }
            float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
            if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
            if (t1 > enter) { enter = t1; axis = i; sign = d[i] > 0f ? -1f : 1f; }
            exit = Math.Min(exit, t2);
        }
        if (axis < 0 || enter > exit || enter < 0f) return false;
        t = enter;
        n[axis] = sign;
        return true;
    }
}
}
