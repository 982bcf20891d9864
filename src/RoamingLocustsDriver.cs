/*
 * Lets the player drive a docile locust swarm at walk 4 and run 7; holding the primary key keeps
 * it in state 1, and letting go puts it back in state 0.
 */
using System;
using GameNetcodeStuff;
using UnityEngine;

namespace ControlCompanyReloaded;

// Roaming locusts: holding the primary key keeps them in their scattering state.
internal sealed class RoamingLocustsDriver : Driver
{
    /// <summary>
    /// Behaviour state indices, passed to SwitchToBehaviourState by the primary key handlers.
    /// </summary>
    private enum State
    {
        Roaming = 0,
        Scattering = 1
    }

    internal override Type Target => typeof(DocileLocustBeesAI);
    internal override float Walk => 4f;
    internal override float Run => 7f;
    internal override float Radius => 0.6f;
    internal override float Height => 1.2f;
    internal override float CamHeight => 2f;

    internal override string PrimaryLabel(EnemyAI e) => "Hold: scatter";
    internal override void PrimaryDown(EnemyAI e) => e.SwitchToBehaviourState((int)State.Scattering);
    internal override void PrimaryUp(EnemyAI e) => e.SwitchToBehaviourState((int)State.Roaming);
}
