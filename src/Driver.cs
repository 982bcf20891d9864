/*
 * Base class for driving an enemy of one kind. Virtual properties give default speeds, turning,
 * camera, body size and jumping. Virtual methods give key labels, key actions, a per-frame Tick
 * and the steps for taking and giving back; each has a default or empty body that a kind's driver
 * overrides. Patch runs once at start, and SkipWhileDriven adds a prefix that skips an enemy
 * method while Possession reports that enemy as driven. Static helpers for finding players and for
 * cooldowns, plus the shared Look direction, serve the subclasses. GenericDriver matches EnemyAI
 * itself and only steps through behaviour states.
 */
using System;
using System.Runtime.CompilerServices;
using DunGen;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// What the player does, per kind of enemy. One per kind of enemy ([BrackenDriver] and the rest); enemies without their own driver get
    /// [GenericDriver].
    internal abstract class Driver
    {
        /// <summary>
        /// Drivers matches an enemy's class and its base classes against this type.
        /// </summary>
        internal abstract Type Target { get; }
        /// <summary>
        /// The class name tags this driver's patches and logs, so Hooks.Undo(Part) in Drivers
        /// removes exactly this driver's patches.
        /// </summary>
        internal string Part => GetType().Name;

        // ---------------------------------------------------------------- construction

        /// The driver's own extra patches, made once at start.
        internal virtual void Patch() { }

        /// Suspend one of the enemy's own steps while the enemy is driven.
        protected void SkipWhileDriven(Type type, string method, Type[] args = null)
            => Hooks.Patch(Part, type, method, args, Hooks.Method(typeof(Driver), "NotDriven"), null);

        /// <summary>
        /// Harmony prefix: true lets the original method run, false skips it while Possession
        /// reports the enemy as driven.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool NotDriven(EnemyAI __instance) => !Possession.Driving(__instance);

        internal virtual float Walk => 5f;
        internal virtual float Run => 8f;
        internal virtual float TurnSpeed => 540f;      // degrees a second

        internal virtual float CamHeight => 2.2f;
        internal virtual float CamDistance => 4.5f;

        internal virtual float Radius => 0.35f;
        internal virtual float Height => 1.4f;

        internal virtual bool CanJump => true;
        /// <summary>
        /// By default the same jump speed as Rig.
        /// </summary>
        internal virtual float JumpSpeed => Rig.JumpSpeed;

        internal virtual bool Pause => true;

        // ---------------------------------------------------------------- keys

        internal virtual string PrimaryLabel(EnemyAI e) => null;
        internal virtual string SecondaryLabel(EnemyAI e) => null;
        internal virtual string InteractLabel(EnemyAI e) => null;
        internal virtual string CrouchLabel(EnemyAI e) => null;

        internal virtual string Status(EnemyAI e) => null;

        internal virtual void PrimaryDown(EnemyAI e) { }
        internal virtual void PrimaryUp(EnemyAI e) { }
        internal virtual void SecondaryDown(EnemyAI e) { }
        internal virtual void SecondaryUp(EnemyAI e) { }
        internal virtual void Interact(EnemyAI e) { }
        internal virtual void Crouch(EnemyAI e) { }

        // ---------------------------------------------------------------- the AI

        internal virtual bool CanMove(EnemyAI e) => !e.inSpecialAnimation && e.stunNormalizedTimer <= 0;

        /// <summary>
        /// By default an enemy turns only when it could move.
        /// </summary>
        internal virtual bool CanTurn(EnemyAI e) => CanMove(e);

        /// <summary>
        /// Picks Run or Walk by the sprint flag unless a driver overrides it.
        /// </summary>
        internal virtual float Speed(EnemyAI e, bool sprint) => sprint ? Run : Walk;
        internal virtual float Acceleration(EnemyAI e) => 0f;

        internal virtual bool Flies(EnemyAI e) => false;

        internal virtual void Tick(EnemyAI e, bool moving, bool sprinting) { }

        /// <summary>
        /// By default the enemy's own position sync is used.
        /// </summary>
        internal virtual void SendPosition(EnemyAI e) => e.SyncPositionToClients();

        // ---------------------------------------------------------------- body and giving back

        internal virtual void OnTake(EnemyAI e)
        {
            // Clears the enemy's own pursuit and destination and stops a search in progress.
            e.movingTowardsTargetPlayer = false;
            e.moveTowardsDestination = false;
            if (e.currentSearch != null && e.currentSearch.inProgress)
                e.StopSearch(e.currentSearch, clear: true);
        }

        internal virtual void OnGiveBack(EnemyAI e) { }

        /// <summary>
        /// By default the enemy can be removed once no special animation is running.
        /// </summary>
        internal virtual bool ReadyToRemove(EnemyAI e) => !e.inSpecialAnimation;
        internal virtual void BeforeRemove(EnemyAI e) { }
        internal virtual string RefuseRemove(EnemyAI e) => null;
        internal virtual bool InPlayersHands(EnemyAI e) => false;

        internal virtual UnityEngine.Transform CameraTarget(EnemyAI e) => e.transform;

        // ---------------------------------------------------------------- helpers for the drivers

        protected static int Id(PlayerControllerB p) => (int)p.playerClientId;

        /// The nearest living player in front of the enemy and in plain sight, near enough to hurt.
        protected static PlayerControllerB InFront(EnemyAI e, float reach, float maxAngle = 75f)
        {
            // nearest starts at reach, so only players within reach pass, and each hit shrinks it
            // so the closest player wins.
            PlayerControllerB hit = null;
            float nearest = reach;
            // Measured from 1 m above the enemy's feet to 1 m above the player's.
            Vector3 eye = e.transform.position + Vector3.up * 1f;
            Vector3 forward = Look;
            forward.y = 0f;
            // When Look is almost vertical or zero (flat length under 0.1), the enemy's own
            // forward is used instead.
            if (forward.sqrMagnitude < 0.01f) forward = e.transform.forward;

            // Only these layers block sight, and the Linecast below ignores triggers.
            int mask = Game.Mask("Default", "Room", "Colliders", "Terrain", "MiscLevelGeometry");
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                // Skips empty slots, players not in control or dead, and the local player.
                if (p == null || !p.isPlayerControlled || p.isPlayerDead || p == Game.Local) continue;
                var to = p.transform.position + Vector3.up * 1f - eye;
                float d = to.magnitude;
                if (d > nearest) continue;
                var flat = to; flat.y = 0f;
                // Within 1.2 m the angle check is dropped. Example: a player 1 m away at the
                // enemy's side, 90° off, still counts.
                if (d > 1.2f && Vector3.Angle(forward, flat) > maxAngle) continue;
                if (Physics.Linecast(eye, p.transform.position + Vector3.up * 1f, mask, QueryTriggerInteraction.Ignore)) continue;
                nearest = d;
                hit = p;
            }
            return hit;
        }

        /// <summary>
        /// Same cooldown rule as the desk's Ready: true at most once per cooldown, moving next on.
        /// </summary>
        protected static bool Ready(ref float next, float cooldown)
        {
            if (Time.time < next) return false;
            next = Time.time + cooldown;
            return true;
        }

        /// <summary>
        /// Plain distance between positions, with no sight or angle check; only players strictly
        /// closer than reach are picked.
        /// </summary>
        protected static PlayerControllerB NearestPlayer(Vector3 from, float reach)
        {
            PlayerControllerB pick = null;
            float nearest = reach;
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
            {
                if (p == null || !p.isPlayerControlled || p.isPlayerDead || p == Game.Local) continue;
                float d = UnityEngine.Vector3.Distance(from, p.transform.position);
                if (d < nearest) { nearest = d; pick = p; }
            }
            return pick;
        }

        /// The way the player is looking, flat on the floor.
        internal static Vector3 Look = Vector3.forward;
        internal static Vector3 LookFrom;

        /// <summary>
        /// A null answer means allowed; a string is the reason given to the player.
        /// </summary>
        internal virtual string WhyNotSpawn => null;
        internal virtual string WhyNotSpawnNow() => null;
        internal virtual string WhyNotTake(EnemyAI e) => null;

        /// <summary>
        /// By default there is no dash; the out values are zeroed because the method must set them.
        /// </summary>
        internal virtual bool Dash(EnemyAI e, out Vector3 dir, out float speed)
        {
            dir = Vector3.zero;
            speed = 0f;
            return false;
        }
    }

    /// Any enemy without a driver of its own: the secondary key steps through its behaviour states.
    internal sealed class GenericDriver : Driver
    {
        internal override Type Target => typeof(EnemyAI);
        /// <summary>
        /// The generic driver turns Pause off.
        /// </summary>
        internal override bool Pause => false;

        /// <summary>
        /// Shown only when there is more than one state to step to.
        /// </summary>
        internal override string SecondaryLabel(EnemyAI e)
            => e.enemyBehaviourStates != null && e.enemyBehaviourStates.Length > 1 ? "Next behaviour" : null;

        internal override void SecondaryDown(EnemyAI e)
        {
            int n = e.enemyBehaviourStates != null ? e.enemyBehaviourStates.Length : 0;
            // Wraps around. Example: with 3 states, index 2 goes to 0.
            if (n > 1) e.SwitchToBehaviourState((e.currentBehaviourStateIndex + 1) % n);
        }
    }
}
