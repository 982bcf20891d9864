// Helpers shared by the enemy stand-ins' simple own AIs: players near a point, a player by id, the nearest
// living player, a walk towards a point, a player within reach or touching, holding a player, behaviour
// states, animator flags, silent clips and speakers, a child transform.
using GameNetcodeStuff;
using UnityEngine;

internal static class EnemyStandIn
{
    // The nearest living, controlled player strictly closer than range, or null. With touchBy, the local
    // player's body counts only when the game's collision check lets that enemy touch it.
    internal static PlayerControllerB Nearest(Vector3 from, float range, EnemyAI touchBy = null)
    {
        PlayerControllerB pick = null;
        if (StartOfRound.Instance == null || StartOfRound.Instance.allPlayerScripts == null) return null;
        PlayerControllerB local = touchBy != null && GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        foreach (var p in StartOfRound.Instance.allPlayerScripts)
        {
            if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;
            float d = Vector3.Distance(from, p.transform.position);
            if (d >= range) continue;
            // The game asks its collision check only on contact, so only about a player within range.
            if (p == local && touchBy.MeetsStandardPlayerCollisionConditions(p.thisController, false, false) == null) continue;
            range = d;
            pick = p;
        }
        return pick;
    }

    // False for the first 3 s of the enemy's own AI (as it comes out of its vent): it attacks nobody then.
    internal static bool Awake(ref float wakeAt)
    {
        if (wakeAt < 0f) wakeAt = Time.time + 3f;
        return Time.time >= wakeAt;
    }

    internal static PlayerControllerB Player(int id)
    {
        var all = StartOfRound.Instance != null ? StartOfRound.Instance.allPlayerScripts : null;
        return all != null && id >= 0 && id < all.Length ? all[id] : null;
    }

    // The enemy's own AI walks its agent there.
    internal static void Go(EnemyAI e, Vector3 to)
    {
        if (e.agent != null && e.agent.enabled && e.agent.isOnNavMesh) e.agent.SetDestination(to);
    }

    // The nearest player within reach of the point that the enemy may target and that no enemy holds.
    internal static PlayerControllerB Reach(EnemyAI e, Vector3 at, float radius)
    {
        var p = Nearest(at, radius);
        return p != null && p.inAnimationWithEnemy == null && e.PlayerIsTargetable(p, false, true) ? p : null;
    }

    // The first player touching a sphere whom the enemy may touch (another player's touch on their own game).
    internal static PlayerControllerB Touching(EnemyAI e, Vector3 at, float radius)
    {
        foreach (var c in Physics.OverlapSphere(at, radius, 1 << 3, QueryTriggerInteraction.Collide))
        {
            var p = c.GetComponent<PlayerControllerB>();
            p = p != null && p != GameNetworkManager.Instance.localPlayerController ? e.Touchable(p, false, true) : e.MeetsStandardPlayerCollisionConditions(c, false, true);
            if (p != null) return p;
        }
        return null;
    }

    // Holds the player in the enemy's grip, or lets go.
    internal static void Hold(EnemyAI e, PlayerControllerB p, bool hold)
    {
        if (p == null) return;
        p.inAnimationWithEnemy = hold ? e : null;
        e.inSpecialAnimationWithPlayer = hold ? p : null;
        e.inSpecialAnimation = hold;
    }

    // A silent clip of the given length, so an AudioSource playing it reports isPlaying for that long.
    internal static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    internal static AudioSource Speaker(Component on, AudioClip clip, bool loop)
    {
        var a = on.gameObject.AddComponent<AudioSource>();
        a.playOnAwake = false;
        a.clip = clip;
        a.loop = loop;
        return a;
    }

    internal static Transform Child(Component parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go.transform;
    }

    // With touch, the local player's body counts only when the game's collision check lets the enemy touch it.
    internal static PlayerControllerB Nearest(EnemyAI e, float range, bool touch = false)
        => Nearest(e.transform.position, range, touch ? e : null);

    // Follows the nearest player within range; returns them, or null (and stops) when there is none.
    internal static PlayerControllerB Chase(EnemyAI e, float range)
    {
        PlayerControllerB p = Nearest(e, range);
        e.targetPlayer = p;
        e.moveTowardsDestination = p != null;
        if (p != null) GoTo(e, p.transform.position);
        return p;
    }

    internal static void GoTo(EnemyAI e, Vector3 to)
    {
        e.destination = to;
        e.moveTowardsDestination = true;
        Go(e, to);
    }

    internal static EnemyBehaviourState[] States(int count)
    {
        var states = new EnemyBehaviourState[count];
        for (int i = 0; i < count; i++) states[i] = new EnemyBehaviourState();
        return states;
    }

    internal static void Anim(EnemyAI e, string name, bool on)
    {
        if (e.creatureAnimator != null) e.creatureAnimator.SetBool(name, on);
    }

    // An AudioSource of its own with a silent clip of that length (isPlaying for as long as it plays).
    internal static AudioSource Speaker(Component on, string clip, float seconds)
        => Speaker(on, Clip(clip, seconds), false);

    internal static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }
}
