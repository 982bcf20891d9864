using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // the maneater, as a baby and as an adult. The cry and the sitting go to everyone through the
    // game's own server rpcs, so the one you chose is the one they hear.
    internal sealed class ManeaterDriver : Driver
    {
        /// <summary>
        /// static, so every instance of this driver shares them; they hold the cry and sit the key
        /// last chose, and the prefixes compare each incoming call against them.
        /// </summary>
        private static bool wantCry, wantSit;
        /// <summary>
        /// the next Time.time a fake cry or a scare may fire, passed by ref to Ready with gaps of 4
        /// s and 0.5 s.
        /// </summary>
        private float nextFakeCry, nextScare;
        /// <summary>
        /// whether the current attack has shown its scream and its leap yet, so each is reported
        /// only once per attack.
        /// </summary>
        private bool sawScream, sawLeap;
        /// <summary>
        /// clicking mirrors the mandible toggle; silenced remembers that the key stopped clicking,
        /// so EndAttack can put the mute back on.
        /// </summary>
        private bool clicking, silenced;
        /// <summary>
        /// Time.time of the last cry key press, or -1 when no cry check is pending.
        /// </summary>
        private float cryAt = -1f;
        /// <summary>
        /// Time.time the current attack started, or last showed a kill animation; -1 when no attack
        /// is being tracked.
        /// </summary>
        private float attackAt = -1f;
        /// <summary>
        /// seconds after the attack key within which a scream must appear, or the attack is given
        /// up.
        /// </summary>
        private const float ScreamStart = 1.5f;
        /// <summary>
        /// seconds after which an attack that is still running is ended regardless of its phase.
        /// </summary>
        private const float AttackLimit = 20f;

        /// <summary>
        /// every EnemyAI passed to the overrides below is cast to CaveDwellerAI, so they assume the
        /// driver only receives this type.
        /// </summary>
        internal override Type Target { get { return typeof(CaveDwellerAI); } }
        internal override float Walk { get { return 3f; } }
        internal override float Run { get { return 5f; } }
        internal override float CamHeight { get { return 2.2f; } }

        internal override void Patch()
        {
            SkipWhileDriven(typeof(CaveDwellerAI), "LookAtTargetPlayer");
            SkipWhileDriven(typeof(CaveDwellerAI), "SitCycle");
            SkipWhileDriven(typeof(CaveDwellerAI), "ScareBaby");
            // the local cry, the cry rpc and the sit rpc are all routed through the filters below,
            // so the game's own calls are dropped while the key's calls, made after wantCry or
            // wantSit is set, go through.
            Hooks.Patch(Part, typeof(CaveDwellerAI), "SetCryingLocalClient", new[] { typeof(bool) },
                Hooks.Method(typeof(ManeaterDriver), "OnlyChosenCry"));
            Hooks.Patch(Part, typeof(CaveDwellerAI), "SetBabyCryingServerRpc", new[] { typeof(bool) },
                Hooks.Method(typeof(ManeaterDriver), "OnlyChosenCry"));
            Hooks.Patch(Part, typeof(CaveDwellerAI), "SetBabySittingServerRpc", new[] { typeof(bool) },
                Hooks.Method(typeof(ManeaterDriver), "OnlyChosenSit"));
        }

        // only what the key asked for gets through, except a rocked baby going quiet, which also
        // clears what the key asked for.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool OnlyChosenCry(CaveDwellerAI __instance, bool __0)
        {
            // __0 is the requested crying value; a call that matches wantCry, or one on a creature
            // that is not being driven, runs unchanged.
            if (__0 == wantCry || !Possession.Driving(__instance)) return true;
            // a stop request while rockBabyTimer is above 1 counts as rocking; for example timer
            // 1.3 with __0 false lets the stop through and clears wantCry, so the key does not
            // start the crying again.
            if (!__0 && __instance.rockBabyTimer > 1f)
            {
                wantCry = false;
                Check.Ok("ManeaterDriver", "a player rocked the crying baby calm");
                return true;
            }
            // any other mismatch, such as the game starting a cry the key did not ask for, is
            // skipped by returning false.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool OnlyChosenSit(CaveDwellerAI __instance, bool __0)
        {
            // the same rule for sitting, with no exception: while driven with wantSit false, a
            // call asking to sit returns false and is skipped.
            return __0 == wantSit || !Possession.Driving(__instance);
        }

        /// <summary>
        /// behaviour state 0 is the baby; every other state is the adult, with 3 as its attack.
        /// </summary>
        private static bool Baby(EnemyAI e) { return e.currentBehaviourStateIndex == 0; }
        private static bool Held(CaveDwellerAI c)
        {
            // either the creature's own flag or the held prop is enough to count as held.
            return c.holdingBaby || (c.propScript != null && c.propScript.isHeld);
        }

        // held by another player: driving it from there does nothing.
        internal override bool InPlayersHands(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // true only when the prop is held on the server by someone other than the local
            // player; a baby the local player holds returns false.
            return c.propScript != null && c.propScript.heldByPlayerOnServer && c.propScript.playerHeldBy != Game.Local;
        }

        // while the adult attacks, it only moves during the leap.
        private static bool Leaping(CaveDwellerAI c) { return c.leaping && c.leapTimer > 0f; }
        private static bool Busy(EnemyAI e, CaveDwellerAI c)
        {
            // any kill, transforming or special animation blocks moving, the attack, and the
            // adult's secondary and interact keys.
            return c.inKillAnimation || c.inTransformingAnimation || e.inSpecialAnimation;
        }
        private static bool CanAttack(EnemyAI e, CaveDwellerAI c)
        {
            // the adult can attack only outside state 3, so no second attack starts on top of the
            // first, and only when no animation or stun is running.
            return e.currentBehaviourStateIndex != 3 && !Busy(e, c) && e.stunNormalizedTimer <= 0f;
        }

        /// <summary>
        /// formats with at most two decimals and a dot whatever the culture, for example 1.5f gives
        /// "1.5" and 20f gives "20".
        /// </summary>
        private static string N(float value) { return value.ToString("0.##", CultureInfo.InvariantCulture); }
        internal override float Speed(EnemyAI e, bool sprint)
        {
            // baby 2.5 walking and 4.5 sprinting, adult 6 and 12; these numbers are returned
            // without reference to Walk and Run above.
            return Baby(e) ? (sprint ? 4.5f : 2.5f) : (sprint ? 12f : 6f);
        }

        internal override bool CanMove(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // a stunned or animating creature never moves, a baby moves only while nobody holds
            // it, and an adult in state 3 moves only during the leap.
            if (Busy(e, c) || e.stunNormalizedTimer > 0f) return false;
            if (Baby(e)) return !Held(c);
            return e.currentBehaviourStateIndex != 3 || Leaping(c);
        }

        // during the leap it is carried forward at the game's leap speed.
        internal override bool Dash(EnemyAI e, out Vector3 dir, out float speed)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            dir = e.transform.forward;
            speed = c.leapSpeed;
            // dir and speed are always filled in; the return value says whether to use them, which
            // happens only in state 3 while the leap timer runs and there is no stun.
            return e.currentBehaviourStateIndex == 3 && Leaping(c) && e.stunNormalizedTimer <= 0f;
        }

        internal override string PrimaryLabel(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            return Baby(e) ? (c.babyCrying ? "Stop crying" : "Cry")
                : (CanAttack(e, c) ? "Scream and leap" : null);
        }

        internal override string SecondaryLabel(EnemyAI e)
        {
            if (Baby(e)) return "Grow up now";
            return e.currentBehaviourStateIndex == 3 || Busy(e, (CaveDwellerAI)e) ? null : "Fake baby cry";
        }

        internal override string CrouchLabel(EnemyAI e)
        {
            if (!Baby(e)) return null;
            CaveDwellerAI c = (CaveDwellerAI)e;
            // a rolled-over baby always offers getting up, even while held; after that the checks
            // follow the same order as Crouch.
            if (c.rolledOver) return "Get up";
            if (Held(c) || e.inSpecialAnimation) return null;
            if (c.sittingDown) return "Stand up";
            return c.babyCrying ? null : "Sit down";
        }

        internal override string InteractLabel(EnemyAI e)
        {
            return Baby(e) || e.currentBehaviourStateIndex == 3 || Busy(e, (CaveDwellerAI)e) ? null
                : (clicking ? "Stop clicking" : "Click mandibles");
        }

        internal override string Status(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // state 3 is named by phase: Leaping while the leap timer runs, Recovering while
            // leaping is still set after that, then Screaming, else Adult.
            if (Baby(e)) return Held(c) ? "Baby, being carried" : "Baby";
            return e.currentBehaviourStateIndex != 3 ? "Adult"
                : (Leaping(c) ? "Leaping" : (c.leaping ? "Recovering" : (c.screaming ? "Screaming" : "Adult")));
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            CaveDwellerAI c = (CaveDwellerAI)e;
            // what it was already doing stays as it is until the key is pressed.
            wantCry = c.babyCrying;
            wantSit = c.sittingDown;
            // clicking only counts as on when the faking-voice flag is off, because Mute uses that
            // flag to silence the mandibles.
            clicking = !Baby(e) && c.clickingMandibles && !c.isFakingBabyVoice;
            // no cry check or attack is pending at the moment the creature is taken.
            silenced = false;
            cryAt = -1f;
            attackAt = -1f;
            sawScream = false;
            sawLeap = false;
            // an attack the game left running without a scream or leap is ended, so the key starts
            // from a clean state.
            if (e.currentBehaviourStateIndex == 3 && !c.screaming && !c.leaping && !c.inKillAnimation)
            {
                e.targetPlayer = null;
                e.SwitchToBehaviourState(1);
            }
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // the baby toggles from its current crying, and cryAt starts the half-second check in
            // BabyTick.
            if (Baby(e)) { SetCry(c, !c.babyCrying); cryAt = Time.time; return; }
            PlayerControllerB me = Game.Local;
            if (!CanAttack(e, c) || me == null) return;
            // start the way the game does it, by seeing the player, but with us standing in for it.
            c.screaming = false;
            c.leaping = false;
            c.chasingAfterLeap = false;
            c.startedLeapingThisFrame = false;
            // a full screamTimer and a zero leapTimer put the game's state 3 at the start of its
            // scream; the cleared flags before this stop a half-finished leap from carrying over.
            c.screamTimer = c.screamTime;
            c.leapTimer = 0f;
            e.targetPlayer = me;
            // attackAt and the cleared saw flags start a fresh attack for AdultTick to watch.
            attackAt = Time.time;
            sawScream = false;
            sawLeap = false;
            e.SwitchToBehaviourState(3);
        }

        private static void SetCry(CaveDwellerAI c, bool cry)
        {
            // wantCry is set before both calls so the prefixes let them through; a sitting baby is
            // stood up first, because Crouch refuses to sit a crying baby.
            wantCry = cry;
            if (cry && c.sittingDown) SetSit(c, false);
            c.SetCryingLocalClient(cry);
            c.SetBabyCryingServerRpc(cry);
        }

        private static void SetSit(CaveDwellerAI c, bool sit)
        {
            // wantSit is set first for the same reason, since the sit rpc prefix passes only
            // values equal to it; the local field is also written directly.
            wantSit = sit;
            c.sittingDown = sit;
            c.SetBabySittingServerRpc(sit);
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // on a baby the secondary key grows it up at once, with no cooldown.
            if (Baby(e)) { c.TransformIntoAdult(); return; }
            if (e.currentBehaviourStateIndex == 3 || Busy(e, c)) return;
            // a fake cry needs at least one sound and 4 s since the last one; integer Random.Range
            // excludes its upper bound, so sound is always a valid index.
            if (c.fakeCrySFX == null || c.fakeCrySFX.Length == 0 || !Ready(ref nextFakeCry, 4f)) return;
            int sound = UnityEngine.Random.Range(0, c.fakeCrySFX.Length);
            // the same index is played locally and sent through the server rpc, so every machine
            // hears the same sound.
            c.DoFakeCryLocalClient(sound);
            c.MakeFakeCryServerRpc(sound);
            // a fake cry speaks for the mouth too, so clicking stops rather than doubling up.
            clicking = false;
            silenced = false;
        }

        // sitting down for the baby, getting up from a roll; held, it cannot sit.
        internal override void Crouch(EnemyAI e)
        {
            if (!Baby(e)) return;
            CaveDwellerAI c = (CaveDwellerAI)e;
            if (c.rolledOver) { GetUp(c); return; }
            if (Held(c) || e.inSpecialAnimation) return;
            // a crying baby does not sit down.
            if (!c.sittingDown && c.babyCrying) return;
            // toggles the sitting: a sitting baby stands, and a standing baby that is not crying
            // sits.
            SetSit(c, !c.sittingDown);
        }

        private static void GetUp(CaveDwellerAI c)
        {
            // the roll is cleared both locally and through the rpc, and babyState is put back to
            // NORMAL.
            c.SetRolledOverLocalClient(false, false);
            c.SetBabyRolledOverServerRpc(false, false);
            c.babyState = BabyState.NORMAL;
        }

        // clicking its pincers, carried out by the adult as the game does it.
        internal override void Interact(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            if (Baby(e) || e.currentBehaviourStateIndex == 3 || Busy(e, c)) return;
            clicking = !clicking;
            if (clicking)
            {
                // the mute from an earlier stop is lifted first.
                silenced = false;
                Mute(c, false);
                c.clickingMandibles = true;
                c.SetClickingMandiblesServerRpc();
                Check.Ok(Part, "mandible clicks switched on by the key");
            }
            else
            {
                // silenced lets EndAttack put the mute back on after an attack.
                silenced = true;
                c.clickingMandibles = false;
                Mute(c, true);
            }
        }

        // stopped clicking is kept quiet through the faking-voice flag, on every machine.
        private static void Mute(CaveDwellerAI c, bool mute)
        {
            c.isFakingBabyVoice = mute;
            c.SetFakingBabyVoiceServerRpc(mute);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // hold off the game's own ownership change and trapped check while it is driven.
            c.changeOwnershipInterval = Mathf.Max(c.changeOwnershipInterval, 1f);
            c.checkIfTrappedInterval = Time.realtimeSinceStartup;
            if (Baby(e)) BabyTick(c, moving);
            else AdultTick(e, c);
        }

        private void BabyTick(CaveDwellerAI c, bool moving)
        {
            // walking gets it up from a roll or out of sitting.
            if (moving && c.rolledOver) GetUp(c);
            else if (moving && wantSit) SetSit(c, false);
            // the game writes its own sitting into the networked field now and then.
            if (c.sittingDown != wantSit)
            {
                // wantSit wins every tick, and each overwrite is logged.
                c.sittingDown = wantSit;
                Check.Ok(Part, "kept the baby " + (wantSit ? "sitting" : "standing") + " against the game's own sitting");
            }
            // only a roll may keep babyState away from NORMAL while the baby is driven.
            if (!c.rolledOver && c.babyState != BabyState.NORMAL) c.babyState = BabyState.NORMAL;
            // the check runs once: with a press at 10.0, ticks before 10.5 return here, and the
            // first tick at or after 10.5 clears cryAt and reports.
            if (cryAt < 0f || Time.time - cryAt < 0.5f) return;
            cryAt = -1f;
            // the note is added only when the creature is outside and not in the ship.
            string where = c.isOutside && !c.isInsidePlayerShip ? " (outside, where the game makes it cry every frame)" : string.Empty;
            if (c.babyCrying != wantCry) Check.Problem(Part,
                "the cry key asked for " + (wantCry ? "crying" : "no crying") + ", and half a second later it is " + (c.babyCrying ? "crying" : "not crying") + where);
            else if (wantCry) Check.Ok(Part, "crying started by the key");
            else Check.Ok(Part, "crying stopped by the key and stayed off" + where);
        }

        private void AdultTick(EnemyAI e, CaveDwellerAI c)
        {
            // outside state 3 nothing is tracked, and attackAt is cleared so the next attack
            // starts fresh.
            if (e.currentBehaviourStateIndex != 3) { attackAt = -1f; return; }
            // an attack found without a start time, such as one already running, is adopted with
            // the scream and leap it already shows, so those are not reported again.
            if (attackAt < 0f) { attackAt = Time.time; sawScream = c.screaming; sawLeap = c.leaping; }
            // the local player stays its target while the attack runs.
            PlayerControllerB me = Game.Local;
            if (me != null) e.targetPlayer = me;
            // the game's own move towards the target is switched off; in state 3 only the leap
            // moves it.
            e.movingTowardsTargetPlayer = false;
            // a kill animation keeps resetting attackAt, so both time limits below count from the
            // end of the kill.
            if (c.inKillAnimation) { attackAt = Time.time; Check.Ok(Part, "the leap caught a player (the game's kill animation)"); return; }
            if (c.screaming && !sawScream)
            {
                sawScream = true;
                Check.Ok(Part, "screamed on the key" + (Alone() ? ", with no other player in the round" : string.Empty)
                    + " (scream " + N(c.screamTime) + " s)");
            }
            if (Leaping(c) && !sawLeap)
            {
                sawLeap = true;
                Check.Ok(Part, "leapt after the scream (speed " + N(c.leapSpeed) + ", " + N(c.leapTime) + " s, then "
                    + N(c.cooldownTime) + " s cooldown)");
            }
            // turning towards the look direction is what aims the leap; on FreeLook it keeps its heading.
            if (c.screaming && !c.leaping && e.stunNormalizedTimer <= 0f
                && (Keys.FreeLook == null || !Keys.FreeLook.Held))
            {
                Vector3 toward = Driver.Look;
                toward.y = 0f;
                // a look almost straight up or down, with a flat squared length under 0.01, is
                // ignored because it has no heading; each tick turns at most TurnSpeed times
                // deltaTime degrees.
                if (toward.sqrMagnitude > 0.01f)
                    e.transform.rotation = Quaternion.RotateTowards(e.transform.rotation,
                        Quaternion.LookRotation(toward), TurnSpeed * Time.deltaTime);
            }
            // chasingAfterLeap marks the game's attack as finished; it is reported as complete
            // only if a leap was seen, but it is ended either way.
            if (c.chasingAfterLeap)
            {
                if (sawLeap) Check.Ok(Part, "attack carried out: scream, leap, cooldown, then back to roaming");
                EndAttack(e, c);
                return;
            }
            // for example, a key press at 10.0 with no scream by 11.6 gives since 1.6 > 1.5 and
            // the attack is given up; an attack that did scream is still ended after 30.0.
            float since = Time.time - attackAt;
            if (!sawScream && since > ScreamStart)
            {
                StartOfRound round = StartOfRound.Instance;
                Check.Problem(Part, "no scream " + N(ScreamStart) + " s after the attack key: the game's attack state isn't running (living players "
                    + (round != null ? round.livingPlayers.ToString() : "?") + ", stunned " + (e.stunNormalizedTimer > 0f) + ", stand-in target " + (me != null) + "); back to roaming");
                EndAttack(e, c);
            }
            else if (since > AttackLimit)
            {
                Check.Problem(Part, "the attack didn't end within " + N(AttackLimit) + " s (screaming " + c.screaming + ", leaping " + c.leaping + ", leap timer " + N(c.leapTimer) + ", scream timer " + N(c.screamTimer) + "); back to roaming");
                EndAttack(e, c);
            }
        }

        private static bool Alone()
        {
            foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
            {
                // empty slots are skipped; any other player who is controlled and not dead makes
                // the answer false.
                if (p != null && p != Game.Local && p.isPlayerControlled && !p.isPlayerDead) return false;
            }
            return true;
        }

        private void EndAttack(EnemyAI e, CaveDwellerAI c)
        {
            attackAt = -1f;
            e.targetPlayer = null;
            // the switch happens only while still in state 3, so calling this after the game has
            // already left the attack changes no state.
            if (e.currentBehaviourStateIndex == 3) e.SwitchToBehaviourState(1);
            // clicking that was stopped stays muted once the attack is over.
            if (silenced) Mute(c, true);
        }

        internal override void OnGiveBack(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // a running kill animation is left alone here, and ReadyToRemove finishes it.
            if (e.currentBehaviourStateIndex == 3 && !c.inKillAnimation) EndAttack(e, c);
            attackAt = -1f;
            cryAt = -1f;
            // the stand-in target is dropped, so it does not go after the local player on its own.
            if (!Baby(e) && e.targetPlayer != null && e.targetPlayer == Game.Local) e.targetPlayer = null;
        }

        internal override bool ReadyToRemove(EnemyAI e)
        {
            CaveDwellerAI c = (CaveDwellerAI)e;
            // the kill animation is finished at once, and removal waits for a later check.
            if (c.inKillAnimation) { c.FinishKillAnimation(false); return false; }
            // a held baby is put down first: dropped by the local holder, scared out of anyone else's hands.
            if (c.propScript != null && c.propScript.isHeld)
            {
                // at most once every 0.5 s the holder is made to let go; removal keeps returning
                // false until the prop is no longer held.
                if (Ready(ref nextScare, 0.5f))
                {
                    PlayerControllerB me = Game.Local;
                    if (me != null && c.propScript.playerHeldBy == me)
                        me.DiscardHeldObject(false, null, default(Vector3), true);
                    else
                        c.ScareBabyServerRpc();
                }
                return false;
            }
            // after that, only a growing-up animation holds removal back.
            return !c.inTransformingAnimation;
        }
    }
}
