/*
 * Holds two drivers. One refuses both spawning and taking with the same reason. The other drives
 * the nutcracker. At patch time its AimGunServerRpc gets a gate, OnlyOwnShots, which lets a call
 * through only when ownShot is raised or the nutcracker isn't driven. The primary key raises
 * ownShot around its own aim call, and the secondary key toggles behaviour state 1, the sweep.
 * Each Tick keeps the lost-player flag in step during a chase in state 2. Give-back drops an empty
 * chase to patrol, and removal despawns the gun once aiming has ended.
 */
using System;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // It has no body of its own, so it can neither be spawned nor taken.
    internal sealed class CadaverGrowthDriver : Driver
    {
        internal override Type Target { get { return typeof(CadaverGrowthAI); } }
        internal override string WhyNotSpawn { get { return "can't be controlled: it has no body"; } }
        internal override string WhyNotTake(EnemyAI e) { return WhyNotSpawn; }
    }

    // AimGunServerRpc is refused while driven, unless the shot is the driver's own.
    internal sealed class NutcrackerDriver : Driver
    {
        internal override Type Target { get { return typeof(NutcrackerEnemyAI); } }
        internal override float Walk { get { return 4.5f; } }
        internal override float Run { get { return 7; } }
        internal override float CamHeight { get { return 3; } }
        internal override float Height { get { return 2.6f; } }

        /// <summary>
        /// Raised only for the span of PrimaryDown's own AimGunServerRpc call. It is lowered in a
        /// finally block, so a throw can't leave later calls let through.
        /// </summary>
        private static bool ownShot;

        internal override void Patch()
        {
            Hooks.Patch(
                Part,
                typeof(NutcrackerEnemyAI),
                "AimGunServerRpc",
                new[] { typeof(Vector3) },
                Hooks.Method(typeof(NutcrackerDriver), "OnlyOwnShots"),
                null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool OnlyOwnShots(NutcrackerEnemyAI __instance)
        {
            // For example, a driven nutcracker with ownShot false gives false, and the gate
            // refuses the call.
            return ownShot || !Possession.Driving(__instance);
        }

        internal override float Speed(EnemyAI e, bool sprint)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            // While aiming, the game's speedWhileAiming replaces both speeds, so sprint has no
            // effect.
            if (n.aimingGun)
            {
                return n.speedWhileAiming;
            }
            return sprint ? Run : Walk;
        }

        // It never moves while it sweeps in place.
        internal override bool CanMove(EnemyAI e)
        {
            return e.currentBehaviourStateIndex != 1 && base.CanMove(e);
        }

        internal override bool CanTurn(EnemyAI e)
        {
            // Unlike CanMove, this skips the base check and looks only at the sweep state and
            // stun.
            return e.currentBehaviourStateIndex != 1 && e.stunNormalizedTimer <= 0;
        }

        internal override string PrimaryLabel(EnemyAI e)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            // With no gun there is no primary action, so no label is shown.
            if (n.gun == null)
            {
                return null;
            }
            return n.gun.shellsLoaded > 0 ? "Shoot" : "Reload";
        }
        internal override string SecondaryLabel(EnemyAI e)
        {
            return e.currentBehaviourStateIndex == 1 ? "Stop sweep" : "Sentry sweep";
        }

        internal override string Status(EnemyAI e)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            if (n.gun == null)
            {
                return "No gun";
            }
            // For example, two shells while aiming gives "Shells: 2, aiming".
            string s = "Shells: " + n.gun.shellsLoaded;
            if (n.reloadingGun)
            {
                s += ", reloading";
            }
            if (n.aimingGun)
            {
                s += ", aiming";
            }
            return s;
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            // Ignores the press when gunless, already aiming or reloading, within 0.75 s of the
            // last shot, or stunned.
            if (n.gun == null || n.aimingGun || n.reloadingGun || n.timeSinceFiringGun <= 0.75f || e.stunNormalizedTimer > 0)
            {
                return;
            }
            // Switches only when not already in state 2, so a press during a chase doesn't
            // re-enter it.
            if (e.currentBehaviourStateIndex != 2)
            {
                e.SwitchToBehaviourState(2);
            }
            ownShot = true;
            try
            {
                n.AimGunServerRpc(e.transform.position);
            }
            finally
            {
                ownShot = false;
            }
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            // A press during the sweep ends it through StopInspection and returns to state 0.
            // Starting a sweep is refused while aiming.
            if (e.currentBehaviourStateIndex == 1)
            {
                n.StopInspection();
                e.SwitchToBehaviourState(0);
            }
            else if (!n.aimingGun)
            {
                e.SwitchToBehaviourState(1);
            }
        }

        // Keeps the game's lost-player flag in step with whether the chased player is still seen.
        private float nextLostSync;

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            if (e.currentBehaviourStateIndex == 0)
            {
                // In state 0 the inspection timer is held at zero on every tick.
                n.timeSinceInspecting = 0;
            }
            // The sync runs only in state 2 with a remembered player index; a negative index means
            // there is none.
            if (e.currentBehaviourStateIndex != 2
                || n.lastPlayerSeenMoving < 0)
            {
                return;
            }
            PlayerControllerB[] all = StartOfRound.Instance.allPlayerScripts;
            // An index past the end of the player array counts as no target rather than throwing.
            PlayerControllerB target = n.lastPlayerSeenMoving < all.Length ? all[n.lastPlayerSeenMoving] : null;
            bool lost = target == null || !target.isPlayerControlled || target.isPlayerDead
                || n.timeSinceSeeingTarget >= 0.5f;
            // A changed value is sent at once, while an unchanged one is resent at most once a
            // second. For example, a flip at t=10.2 with nextLostSync at 10.5 is sent immediately,
            // and the next unchanged resend comes at 11.2.
            if (lost == n.lostPlayerInChase && Time.time < nextLostSync)
            {
                return;
            }
            nextLostSync = Time.time + 1;
            // The flag is set locally and also sent through the server RPC.
            n.lostPlayerInChase = lost;
            n.SetLostPlayerInChaseServerRpc(lost);
        }

        // A chase with no player to chase falls back to patrol.
        internal override void OnGiveBack(EnemyAI e)
        {
            if (e.currentBehaviourStateIndex == 2
                && ((NutcrackerEnemyAI)e).lastPlayerSeenMoving == -1)
            {
                e.SwitchToBehaviourState(0);
            }
        }

        internal override void BeforeRemove(EnemyAI e)
        {
            NutcrackerEnemyAI n = (NutcrackerEnemyAI)e;
            // Despawn is called only for a gun whose NetworkObject exists and is spawned.
            if (n.gun != null && n.gun.NetworkObject != null && n.gun.NetworkObject.IsSpawned)
            {
                n.gun.NetworkObject.Despawn();
            }
        }

        /// <summary>
        /// Removal waits until the nutcracker stops aiming.
        /// </summary>
        internal override bool ReadyToRemove(EnemyAI e) { return !((NutcrackerEnemyAI)e).aimingGun; }
    }
}
