// Helpers for the simple own AIs of the enemies-b stand-ins (owner enemies-b): the nearest living player,
// a walk towards a point, behaviour states, animator flags and speakers.
using GameNetcodeStuff;
using UnityEngine;

internal static class EnemyStandIn
{
    // With touch, the local player's body counts only when the game's collision check lets the enemy touch it.
    internal static PlayerControllerB Nearest(EnemyAI e, float range, bool touch = false)
        => EnemiesA.Nearest(e.transform.position, range, touch ? e : null);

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
        EnemiesA.Go(e, to);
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
        => EnemiesA.Speaker(on, EnemiesA.Clip(clip, seconds), false);

    internal static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }
}
