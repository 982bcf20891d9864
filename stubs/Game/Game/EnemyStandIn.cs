// Helpers for the simple own AIs of the enemies-b stand-ins (owner enemies-b): the nearest living player,
// a walk towards a point, behaviour states, animator flags and speakers.
using GameNetcodeStuff;
using UnityEngine;

internal static class EnemyStandIn
{
    // With touch, the local player's body counts only when the game's collision check lets the enemy touch it.
    internal static PlayerControllerB Nearest(EnemyAI e, float range, bool touch = false)
    {
        GameNetworkManager net = GameNetworkManager.Instance;
        PlayerControllerB local = net != null ? net.localPlayerController : null;
        PlayerControllerB best = null;
        StartOfRound round = StartOfRound.Instance;
        if (round == null || round.allPlayerScripts == null) return null;
        foreach (PlayerControllerB p in round.allPlayerScripts)
        {
            if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;
            if (touch && p == local && e.MeetsStandardPlayerCollisionConditions(p.thisController, false, false) == null) continue;
            float d = Vector3.Distance(p.transform.position, e.transform.position);
            if (d < range) { range = d; best = p; }
        }
        return best;
    }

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
        if (e.agent != null && e.agent.enabled && e.agent.isOnNavMesh) e.agent.SetDestination(to);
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
    {
        AudioSource a = on.gameObject.AddComponent<AudioSource>();
        a.playOnAwake = false;
        a.clip = AudioClip.Create(clip, (int)(seconds * 44100), 1, 44100, false);
        return a;
    }

    internal static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }
}
