// Stand-in for Unity's navigation (UnityEngine.AIModule): the NavMesh is a set of flat walkable boxes that the
// host adds (stand-in only: NavMesh.AddArea, NavMesh.Clear); paths are straight lines; an agent walks toward its
// destination in its Update while enabled, not stopped and updatePosition, kept on the areas.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.AI
{
public partial struct NavMeshHit
{
    public Vector3 position;
    public Vector3 normal;
    public float distance;
    public int mask;
    public bool hit;
}

public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

public class NavMeshPath
{
    internal Vector3[] points = new Vector3[0];
    public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    public void ClearCorners() { points = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
}

public static class NavMesh
{
    public const int AllAreas = -1;
    private static readonly List<Bounds> areas = new List<Bounds>();

    /// <summary>Stand-in only: a flat walkable box whose top face is at center.y.</summary>
    public static void AddArea(Vector3 center, Vector3 size) => areas.Add(new Bounds(center, new Vector3(size.x, 0f, size.z)));
    /// <summary>Stand-in only: removes every area.</summary>
    public static void Clear() => areas.Clear();

    /// <summary>
    /// areaMask is ignored, so every area can be hit, and each hit reports mask 1. Unity uses only
    /// areas in the mask and reports the mask of the area that was hit.
    /// </summary>
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = default;
        float best = float.PositiveInfinity;
        foreach (Bounds a in areas)
        {
            Vector3 p = a.ClosestPoint(sourcePosition);
            float d = (p - sourcePosition).magnitude;
            if (d <= maxDistance && d < best)
            {
                best = d;
                hit = new NavMeshHit { position = p, normal = Vector3.up, distance = d, mask = 1, hit = true };
            }
        }
        return hit.hit;
    }

    public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
    {
        path.ClearCorners();
        if (!SamplePosition(sourcePosition, out NavMeshHit from, 2f, areaMask) || !SamplePosition(targetPosition, out NavMeshHit to, 2f, areaMask))
            return false;
        path.points = new[] { from.position, to.position };
        path.status = NavMeshPathStatus.PathComplete;
        return true;
    }

    public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
    {
        // Walks the line in small steps; the hit is the first point off every area.
        hit = new NavMeshHit { position = targetPosition, normal = Vector3.up, distance = (targetPosition - sourcePosition).magnitude };
        float len = hit.distance;
        for (float s = 0f; s <= len; s += 0.25f)
        {
            Vector3 p = Vector3.MoveTowards(sourcePosition, targetPosition, s);
            if (!SamplePosition(p, out _, 0.5f, areaMask))
            {
                hit = new NavMeshHit { position = p, normal = Vector3.up, distance = s, hit = true };
                return true;
            }
        }
        return false;
    }
}

public partial class NavMeshAgent : Behaviour
{
    private Vector3 target;
    private Vector3 sim;
    private bool simSet;
    public float speed { get; set; } = 3.5f;
    /// <summary>
    /// acceleration is never read. Update moves at full speed from the first frame and stops dead
    /// at the target, where Unity's agent speeds up and slows down.
    /// </summary>
    public float acceleration { get; set; } = 8f;
    public float angularSpeed { get; set; } = 120f;
    public float stoppingDistance { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int areaMask { get; set; } = NavMesh.AllAreas;
    public bool isStopped { get; set; }
    public bool updatePosition { get; set; } = true;
    public bool updateRotation { get; set; } = true;
    public bool hasPath { get; private set; }
    public Vector3 velocity { get; set; }
    public Vector3 destination { get => hasPath ? target : nextPosition; set => SetDestination(value); }
    public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(nextPosition, out _, 1f, areaMask);
    public Vector3 nextPosition
    {
        get => simSet && !updatePosition ? sim : transform.position;
        set
        {
            sim = NavMesh.SamplePosition(value, out NavMeshHit h, 5f, areaMask) ? h.position : value;
            simSet = true;
            if (updatePosition) transform.position = sim;
        }
    }
    public NavMeshPath path
    {
        get
        {
            var p = new NavMeshPath();
            if (hasPath) { p.points = new[] { nextPosition, target }; p.status = NavMeshPathStatus.PathComplete; }
            return p;
        }
    }

    public bool SetDestination(Vector3 target)
    {
        if (!isOnNavMesh || !NavMesh.SamplePosition(target, out NavMeshHit h, 5f, areaMask)) return false;
        this.target = h.position;
        hasPath = true;
        return true;
    }
    public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(nextPosition, targetPosition, areaMask, path);
    [MethodImpl(MethodImplOptions.NoInlining)] public void ResetPath() { hasPath = false; velocity = Vector3.zero; }
    [MethodImpl(MethodImplOptions.NoInlining)] public bool Warp(Vector3 newPosition)
    {
        if (!NavMesh.SamplePosition(newPosition, out NavMeshHit h, 1f, areaMask)) return false;
        ResetPath();
        transform.position = h.position;
        sim = h.position;
        simSet = true;
        return true;
    }

    private void Update()
    {
        if (!updatePosition) return;
        simSet = false;
        if (!hasPath || isStopped || !isOnNavMesh) { velocity = Vector3.zero; return; }
        Vector3 from = transform.position;
        if ((target - from).magnitude <= Math.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; return; }
        Vector3 to = Vector3.MoveTowards(from, target, speed * Time.deltaTime);
        if (NavMesh.SamplePosition(to, out NavMeshHit h, 5f, areaMask)) to = h.position;
        transform.position = to;
        velocity = (to - from) / Time.deltaTime;
        Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
        if (updateRotation && flat.sqrMagnitude > 1e-8f)
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
    }
}
}
