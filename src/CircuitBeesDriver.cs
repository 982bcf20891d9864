/*
 * Lets a player drive the bee swarm through three states: 0 guarding, 1 defending and 2 enraged,
 * with speed rising by state. Holding the primary key enrages the swarm and releasing it drops to
 * defending, while the secondary key toggles between 0 and 1.
 */
using System;

namespace ControlCompanyReloaded
{
    internal sealed class CircuitBeesDriver : Driver
    {
        internal override Type Target { get { return typeof(RedLocustBees); } }
        internal override float Radius { get { return 0.6f; } }
        internal override float Height { get { return 1.2f; } }
        internal override float CamHeight { get { return 2f; } }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            switch (e.currentBehaviourStateIndex)
            {
                case 1: return sprint ? 8f : 6f;
                case 2: return sprint ? 12f : 10.3f;
                // Any state other than 1 or 2 uses the slowest pair: 4, or 6 when sprinting.
                default: return sprint ? 6f : 4f;
            }
        }

        internal override string PrimaryLabel(EnemyAI e) { return "Hold: enrage"; }
        internal override string SecondaryLabel(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 0 ? "Defend" : e.currentBehaviourStateIndex == 1 ? "Calm down" : null;
        }
        internal override string Status(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 2 ? "Enraged" : e.currentBehaviourStateIndex == 1 ? "Defending" : "Guarding";
        }

        internal override void PrimaryDown(EnemyAI e) { e.SwitchToBehaviourState(2); }
        internal override void PrimaryUp(EnemyAI e) { e.SwitchToBehaviourState(1); }
        internal override void SecondaryDown(EnemyAI e)
        {
            // While enraged, the secondary key does nothing; releasing the primary key is the way
            // out.
            if (e.currentBehaviourStateIndex == 2) return;
            e.SwitchToBehaviourState(e.currentBehaviourStateIndex == 0 ? 1 : 0);
        }
    }
}
