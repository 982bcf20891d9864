/*
 * Drives a DoublewingAI bird whose behaviour state 1 is flight and state 0 is the ground. Patch
 * stops it from leaving for the day, and from reacting to noise or alerting itself, while it is
 * driven. OnTake resets its velocity averaging and halts a leave that is already under way. The
 * secondary key switches between the two states, and after a landing Tick lowers it onto the floor
 * through Settle. Tick also records the highest point its camera target reaches above its
 * transform, and SayPeak reports that once on give-back or removal.
 */
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // the manticoil: the key makes it fly or land, and while it is driven it does not leave for the day.
    internal sealed class ManticoilDriver : Driver
    {
        /// <summary>
        /// next Time.time a screech may play, 0.7 s apart.
        /// </summary>
        private float nextScreech;
        /// <summary>
        /// landing phase: 0 none, 1 just landed (tolerance 0.25 m), 2 being lowered (tolerance 0.02
        /// m).
        /// </summary>
        private int settle;
        /// <summary>
        /// the greatest rise seen during this flight; peakNote holds the values read at that
        /// moment.
        /// </summary>
        private float peak;
        private string peakNote = string.Empty;
        private float takenAt;
        /// <summary>
        /// static, so the rising message is logged once across all instances; ground caches the
        /// layer mask after the first Settle.
        /// </summary>
        private static bool saidRises;
        private static int ground;

        internal override Type Target { get { return typeof(DoublewingAI); } }
        internal override float Walk { get { return 10f; } }
        internal override float Run { get { return 19f; } }
        internal override float Radius { get { return 0.4f; } }
        internal override float Height { get { return 0.9f; } }
        internal override float CamHeight { get { return 2f; } }
        internal override float CamDistance { get { return 5.5f; } }

        internal override void Patch()
        {
            Hooks.Patch(Part, typeof(DoublewingAI), "DaytimeEnemyLeave", Type.EmptyTypes,
                Hooks.Method(typeof(ManticoilDriver), "StayWhileDriven"));
            SkipWhileDriven(typeof(DoublewingAI), "DetectNoise");
            // while it is driven, it is not alerted on its own.
            SkipWhileDriven(typeof(DoublewingAI), "AlertBirdServerRpc", Type.EmptyTypes);
        }

        // it does not leave for the day while it is driven.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool StayWhileDriven(DoublewingAI __instance)
        {
            if (!Possession.Driving(__instance)) return true;
            // the leaving flag is cleared as well as the leave being skipped, so a leave the game
            // had already flagged does not stay set.
            __instance.daytimeEnemyLeaving = false;
            return false;
        }

        internal override bool CanMove(EnemyAI e)
        {
            // it moves only in flight, when it is not stunned, and when the base rules allow.
            return e.currentBehaviourStateIndex == 1 && !((DoublewingAI)e).birdStunned && base.CanMove(e);
        }

        internal override bool Flies(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 1 && !((DoublewingAI)e).birdStunned;
        }

        internal override bool CanTurn(EnemyAI e) { return !((DoublewingAI)e).birdStunned && e.stunNormalizedTimer <= 0f; }

        // in flight its own agent acceleration, kept within bounds; none on the ground.
        internal override float Acceleration(EnemyAI e)
        {
            // for example, agent acceleration 8 gives 14, 40 gives 30, and no agent gives 20; on
            // the ground the value is 0.
            return e.currentBehaviourStateIndex == 1 ? Mathf.Clamp(e.agent != null ? e.agent.acceleration : 20f, 14f, 30f) : 0f;
        }

        // the camera follows its body, or its eye once that is well above the body.
        internal override Transform CameraTarget(EnemyAI e)
        {
            DoublewingAI m = (DoublewingAI)e;
            Transform body = m.Body != null ? m.Body : e.transform;
            // the eye is used once it is more than 2 m above the body; for example, an eye 2.5 m
            // over the body is chosen.
            if (e.eye != null && e.eye.position.y - body.position.y > 2f) body = e.eye;
            return body;
        }

        internal override string PrimaryLabel(EnemyAI e) { return "Screech"; }
        internal override string SecondaryLabel(EnemyAI e)
        {
            return ((DoublewingAI)e).birdStunned ? null : e.currentBehaviourStateIndex == 1 ? "Land" : "Take off";
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            if (Ready(ref nextScreech, 0.7f))
            {
                ((DoublewingAI)e).BirdScreechClientRpc();
            }
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            if (((DoublewingAI)e).birdStunned || e.stunNormalizedTimer > 0f) return;
            // a stun blocks both ways; landing sets settle to 1 so Tick starts lowering the bird
            // onto the floor.
            if (e.currentBehaviourStateIndex == 1) { e.SwitchToBehaviourState(0); settle = 1; } else e.SwitchToBehaviourState(1);
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            DoublewingAI m = (DoublewingAI)e;
            settle = 0;
            peak = 0f;
            takenAt = Time.time;
            // the averaging it rises on starts over for the body in the player's hands
            m.averageVelocity = 0f;
            m.velocityAverageCount = 0;
            m.lerpedElevation = 0f;
            if (m.Body != null) m.previousPosition = m.Body.position;
            m.alertingBird = false;
            // a bird already leaving for the day is stopped where it is.
            if (e.daytimeEnemyLeaving) StopLeaving(m);
            // its flight values and when it leaves for the day, read at the moment it is taken.
            float now = TimeOfDay.Instance != null ? TimeOfDay.Instance.normalizedTimeOfDay : -1f;
            Check.Info(Part, "max speed " + m.maxSpeed + ", elevation multiplier " + m.speedElevationMultiplier
                + ", height share " + m.randomHeightOffset.ToString("0.00") + ", agent acceleration "
                + (e.agent != null ? e.agent.acceleration : -1) + ", leaves at "
                + (e.enemyType != null ? e.enemyType.normalizedTimeInDayToLeave : -1) + " of the day (now " + now.ToString("0.00") + ")");
        }

        private void StopLeaving(DoublewingAI m)
        {
            // all its coroutines are stopped and the leaving flag is cleared before the animator
            // is examined.
            m.StopAllCoroutines();
            m.daytimeEnemyLeaving = false;
            // an animator already playing its leaving is reset to its plain state.
            bool wasLeaving = m.bodyAnimator != null && m.bodyAnimator.GetBool("Leaving");
            if (wasLeaving)
            {
                m.bodyAnimator.Rebind();
                m.bodyAnimator.ResetTrigger("Leave");
                m.bodyAnimator.SetBool("Leaving", false);
                m.bodyAnimator.SetBool("stunned", m.birdStunned);
                m.bodyAnimator.SetFloat("speedMultiplier", 1f);
            }
            // the next state switch is taken as a change.
            m.behaviourStateLastFrame = -1;
            Check.Info(Part, "it was already leaving for the day" + (wasLeaving ? " (flying off)" : string.Empty) + ": stopped");
        }

        internal override void OnGiveBack(EnemyAI e) { SayPeak(); }
        internal override void BeforeRemove(EnemyAI e) { SayPeak(); }

        // how high it travelled above its own ground point, said once per flight.
        private void SayPeak()
        {
            // only rises above 0.5 m are reported, and peak is cleared either way so a later
            // flight reports its own height.
            if (peak > 0.5f)
                Check.Info(Part, "its body flew up to " + peak.ToString("0.0") + " m above its ground point (" + peakNote + ")");
            peak = 0f;
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            DoublewingAI m = (DoublewingAI)e;
            // its random heading follows the one it is driven in.
            m.randomYRot = e.transform.eulerAngles.y;
            // settle is dropped once the bird is back in flight, and otherwise runs every tick
            // while a landing is pending.
            if (e.currentBehaviourStateIndex != 0) settle = 0;
            else if (settle != 0) Settle(e);
            e.enemySwimTimer = 0f;
            // rise is the height of the body or eye above the transform, its ground point.
            float rise = CameraTarget(e).position.y - e.transform.position.y;
            if (rise > peak)
            {
                peak = rise;
                peakNote = "flying height value " + m.lerpedElevation.ToString("0.00") + ", measured speed " + m.averageVelocity.ToString("0") + ", " + (Time.time - takenAt).ToString("0.0") + " s after it was taken";
            }
            if (rise > 2f)
            {
                if (!saidRises) { saidRises = true; Check.Ok(Part, "its body rises above its ground point when it flies"); }
            }
        }

        // after landing it is lowered onto the floor beneath it.
        private void Settle(EnemyAI e)
        {
            // the mask is built once, on the first landing that needs it.
            if (ground == 0) ground = Game.Mask("Default", "Room", "Colliders", "Terrain", "MiscLevelGeometry",
                "InteractableObject", "Railing", "PlaceableShipObjects", "CompanyCruiser");
            Vector3 at = e.transform.position;
            RaycastHit hit;
            // the ray starts 0.5 m above the position and reaches down 2000 m, ignoring triggers;
            // with nothing below, the bird stays where it is.
            bool onSomething = Physics.Raycast(at + Vector3.up * 0.5f, Vector3.down, out hit, 2000f, ground, QueryTriggerInteraction.Ignore);
            if (!onSomething) return;
            float above = at.y - hit.point.y;
            // for example, a bird that just landed 0.2 m up is under 0.25 and done; one 0.8 m up
            // moves to phase 2 and sinks at 15 m/s until it is within 0.02 m.
            if (above < (settle == 1 ? 0.25f : 0.02f)) { settle = 0; return; }
            settle = 2;
            at.y = Mathf.MoveTowards(at.y, hit.point.y, 15f * Time.deltaTime);
            e.transform.position = at;
        }
    }
}
