/*
 * Lets a player drive the stalking creature. Its speeds and labels depend on the behaviour state
 * and on whether it carries a body. Holding the primary key keeps asking the server for anger, and
 * the secondary key resets the creature to sneaking. PrimaryDown sets the angry flag and sends one
 * request, Tick repeats the request every two seconds while the flag is set, and PrimaryUp, OnTake
 * and OnGiveBack clear the flag. Before removal any carried body is dropped, and removal waits
 * until no kill or special animation is running.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class BrackenDriver : Driver
    {
        /// <summary>
        /// Set only while the primary key is held without a body; Tick resends anger only while
        /// this is true.
        /// </summary>
        bool angry;
        /// <summary>
        /// Time after which Tick may send the next anger request.
        /// </summary>
        float nextAnger;

        internal override Type Target { get { return typeof(FlowermanAI); } }
        internal override float Walk { get { return 6f; } }
        internal override float Run { get { return 9f; } }
        internal override float CamHeight { get { return 2.5f; } }
        internal override float Height { get { return 2.2f; } }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            var f = (FlowermanAI)e;
            // State 2 outranks carrying a body, so an angry creature with a body still moves at 9,
            // or 12 when sprinting.
            if (e.currentBehaviourStateIndex == 2) return sprint ? 12f : 9f;
            if (f.carryingPlayerBody) return sprint ? 7f : 4.5f;
            return sprint ? Run : Walk;
        }
        internal override bool CanMove(EnemyAI e) { return !((FlowermanAI)e).inKillAnimation && base.CanMove(e); }

        internal override string PrimaryLabel(EnemyAI e) { return ((FlowermanAI)e).carryingPlayerBody ? "Drop body" : "Hold: anger"; }
        internal override string SecondaryLabel(EnemyAI e) { return e.currentBehaviourStateIndex == 0 ? null : "Sneak"; }
        internal override void SecondaryDown(EnemyAI e)
        {
            var f = (FlowermanAI)e;
            // Does nothing if the creature is already sneaking or in a kill animation.
            if (e.currentBehaviourStateIndex == 0 || f.inKillAnimation) return;
            // The meter, mode flag and evade timer are zeroed along with the state, so sneaking
            // carries no anger over.
            f.angerMeter = 0f;
            f.isInAngerMode = false;
            f.evadeStealthTimer = 0f;
            e.SwitchToBehaviourState(0);
        }
        internal override string Status(EnemyAI e)
        {
            var f = (FlowermanAI)e;
            return f.currentBehaviourStateIndex == 2 ? "Angry" : f.currentBehaviourStateIndex == 1 ? "Seen" : "Sneaking";
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            var f = (FlowermanAI)e;
            // With a body in hand the key only drops it and starts no anger.
            if (f.carryingPlayerBody) { DropBody(f); return; }
            angry = true;
            SendAnger(f);
        }
        internal override void PrimaryUp(EnemyAI e) { angry = false; ((FlowermanAI)e).angerMeter = 0f; }
        void SendAnger(FlowermanAI f)
        {
            // Stamps the two-second wait that Tick checks; for example, holding from t=10 sends
            // requests at 10, 12, 14 and so on.
            nextAnger = Time.time + 2f;
            f.EnterAngerModeServerRpc(3f);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            var f = (FlowermanAI)e;
            // A repeat is sent only while the key is held, the wait is over and the creature is
            // not carrying, killing or stunned.
            if (angry && Time.time >= nextAnger && !f.carryingPlayerBody && !f.inKillAnimation && e.stunNormalizedTimer <= 0f) SendAnger(f);
        }

        internal override void OnTake(EnemyAI e) { base.OnTake(e); angry = false; }

        static void DropBody(FlowermanAI f)
        {
            // This guard lets BeforeRemove call DropBody when no body is carried; otherwise the
            // body is dropped locally and then on the server.
            if (!f.carryingPlayerBody) return;
            f.DropPlayerBody();
            f.DropPlayerBodyServerRpc();
        }

        /// <summary>
        /// The meter is capped at 3 rather than zeroed, so at most that much anger is kept after
        /// control returns.
        /// </summary>
        internal override void OnGiveBack(EnemyAI e) { angry = false; ((FlowermanAI)e).angerMeter = Mathf.Min(((FlowermanAI)e).angerMeter, 3f); }
        internal override bool ReadyToRemove(EnemyAI e) { var f = (FlowermanAI)e; return !f.inKillAnimation && !e.inSpecialAnimation; }
        internal override void BeforeRemove(EnemyAI e) { DropBody((FlowermanAI)e); }
    }
}
