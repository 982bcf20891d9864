/*
 * Lets a player drive the knife-carrying creature. The primary key switches between state 2 (knife
 * out) and state 0, and the secondary key stabs in state 2 or sweeps while held otherwise.
 * knifeSeen records the last time state 2 was seen. ReadyToRemove forces state 0 and waits until
 * 2.5 s have passed since that time, and keeps waiting while murder music plays and another living
 * one of these creatures is in state 2. leaving marks a creature being removed so that its keys
 * are ignored.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    internal sealed class ButlerDriver : Driver
    {
        float nextStab;
        const float MusicFade = 2.5f;
        /// <summary>
        /// Set on the first ReadyToRemove call and cleared by OnTake and BeforeRemove.
        /// </summary>
        EnemyAI leaving;
        /// <summary>
        /// Starts far in the past, so the fade wait never blocks if state 2 was never seen.
        /// </summary>
        float knifeSeen = -100f;

        internal override void Patch() { SkipWhileDriven(typeof(ButlerEnemyAI), "ForgetSeenPlayers", Type.EmptyTypes); }

        internal override Type Target { get { return typeof(ButlerEnemyAI); } }
        internal override float Walk { get { return 3.5f; } }
        internal override float Run { get { return 5.5f; } }
        internal override float CamHeight { get { return 2.6f; } }
        internal override float Height { get { return 2.2f; } }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            return e.currentBehaviourStateIndex == 2 ? (sprint ? 10f : 7f) : (sprint ? Run : Walk);
        }

        internal override string PrimaryLabel(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 2 ? "Knife away" : "Knife out";
        }
        internal override string SecondaryLabel(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 2 ? "Stab" : "Hold: sweep";
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            leaving = null;
            if (e.currentBehaviourStateIndex == 2) knifeSeen = Time.time;
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            if (leaving == e) return;
            var b = (ButlerEnemyAI)e;
            StopSweeping(b);
            // Any sweep is stopped before the state changes.
            e.SwitchToBehaviourState(e.currentBehaviourStateIndex == 2 ? 0 : 2);
        }
        internal override void SecondaryDown(EnemyAI e)
        {
            if (leaving == e) return;
            var b = (ButlerEnemyAI)e;
            if (e.currentBehaviourStateIndex == 2)
            {
                // Stabs are spaced through Ready with nextStab; the nearest player within 60 m is
                // the target, then the local player, and nothing happens if neither exists.
                if (!Ready(ref nextStab, 0.3f)) return;
                var t = NearestPlayer(e.transform.position, 60f);
                if (t == null) t = Game.Local;
                if (t == null) return;
                b.StabPlayerServerRpc((int)t.playerClientId, false);
                Check.Ok(Part, "stab swing on the player's key");
                return;
            }
            b.isSweeping = true;
            b.SetSweepingAnimServerRpc(true);
        }
        internal override void SecondaryUp(EnemyAI e) { StopSweeping((ButlerEnemyAI)e); }
        static void StopSweeping(ButlerEnemyAI b)
        {
            if (!b.isSweeping) return;
            b.isSweeping = false;
            b.SetSweepingAnimServerRpc(false);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            ((ButlerEnemyAI)e).sweepFloorTimer = 10f;
            if (e.currentBehaviourStateIndex == 2) knifeSeen = Time.time;
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            StopSweeping((ButlerEnemyAI)e);
            e.SwitchToBehaviourState(0);
        }

        // The knife is put away first and removal waits for its music to fade.
        internal override bool ReadyToRemove(EnemyAI e)
        {
            if (e.inSpecialAnimation) return false;
            var b = (ButlerEnemyAI)e;
            if (leaving != e)
            {
                leaving = e;
                var c = Possession.Current;
                // The first removal call restarts the fade clock if the current possession is on
                // the AI.
                if (c != null && c.OnAI) knifeSeen = Time.time;
            }
            // Any state other than 0 is forced back and the clock restarts; for example, with the
            // knife put away at t=20, removal can happen at 22.5 at the earliest.
            if (e.currentBehaviourStateIndex != 0) { StopSweeping(b); e.SwitchToBehaviourState(0); knifeSeen = Time.time; }
            if (Time.time - knifeSeen < MusicFade) return false;
            // While murder music plays, removal also waits for every other one of these creatures
            // to leave state 2.
            if (b.ambience2 == ButlerEnemyAI.murderMusicAudio && OtherButlerHunting(b)) return false;
            Check.Ok(Part, "knife away and its music faded before removing");
            return true;
        }

        static bool OtherButlerHunting(ButlerEnemyAI self)
        {
            var r = RoundManager.Instance;
            if (r == null || r.SpawnedEnemies == null) return false;
            foreach (var o in r.SpawnedEnemies)
            {
                // Skips this creature by reference, along with null, dead and other kinds of
                // enemies.
                if (o == null || (object)o == (object)self || !(o is ButlerEnemyAI) || o.isEnemyDead) continue;
                if (o.currentBehaviourStateIndex == 2) return true;
            }
            return false;
        }

        internal override void BeforeRemove(EnemyAI e)
        {
            leaving = null;
            var b = (ButlerEnemyAI)e;
            if (b.isSweeping) { b.isSweeping = false; b.SetSweepingAnimServerRpc(false); }
        }
    }
}
