/*
 * Lets the local player drive the trading desk (a DepositItemsDesk) in place of its own mood.
 * Start patches three of the desk's methods. While the desk is driven and not on its temper, its
 * patience RPC and its collision check during an attack are skipped, and its automatic grab is
 * held back around each Update. Take records the desk and the camera pivot, Release and Forget
 * drop it, and SetTemper hands it back without dropping it. Hold must run every frame while
 * driving: it confirms the requests that the key methods started and keeps the scrap grab in
 * check. All state is static and shared by the patches, the keys and the labels.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using DunGen;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// The Company's deposit desk. While it is driven, its patience is kept and its hatch, growl and attack are on keys. The counter's
    /// automatic grab of the scrap is a key of its own. Resting, the desk's own temper takes over again.
    internal static class CompanyDesk
    {
        /// <summary>
        /// Tags every log line and every Hooks patch made here.
        /// </summary>
        internal const string Part = "Company desk";

        internal const float CamHeight = 1.5f;
        internal const float CamDistance = 5f;
        /// The desk counts as busy for this long after an attack ends.
        private const float ShutAfterAttack = 1.1f;
        /// <summary>
        /// Minimum seconds between two growls, and between two hatch requests from either the hatch
        /// key or "Take scrap", enforced through Ready.
        /// </summary>
        private const float Gap = 1f;

        /// <summary>
        /// Holds the result of the scene search, including a null result when there is no desk;
        /// searched makes that search happen once until Forget resets both.
        /// </summary>
        private static DepositItemsDesk found;
        private static bool searched;
        /// <summary>
        /// The desk's attacking flag as seen by the previous Hold, used to detect when an attack
        /// starts and ends.
        /// </summary>
        private static bool wasAttacking;
        /// <summary>
        /// Set by Attack and cleared once Hold sees an attack start, or by Take, Release or
        /// SetTemper.
        /// </summary>
        private static bool askedAttack;
        /// <summary>
        /// askedHatch marks a pending hatch request and hatchWanted is the door state it asked for;
        /// Hold clears the request once doorOpen matches.
        /// </summary>
        private static bool askedHatch;
        private static bool hatchWanted;
        /// <summary>
        /// While true, HoldGrabBefore doesn't mark the desk and HoldScrap lets the grab run.
        /// </summary>
        private static bool scrapWanted;
        /// <summary>
        /// Time before which Growl, and a hatch request, are refused; Ready moves each of them on.
        /// </summary>
        private static float nextGrowl;
        private static float nextHatch;
        private static float scrapAsked;           // when "Take scrap" was last pressed
        /// <summary>
        /// Starts far in the past so Busy's after-attack window is already over: at time 0, -100 +
        /// 1.1 = -98.9 is below Time.time.
        /// </summary>
        private static float attackEnded = -100f;

        /// How long "Take scrap" waits for the grab to start.
        private const float ScrapWait = 5f;

        /// The desk whose automatic grab is being held back through its current Update.
        private static DepositItemsDesk heldBack;

        /// <summary>
        /// Together with OnTemper this decides Paused, which every patch and Hold step checks.
        /// </summary>
        internal static DepositItemsDesk Driven { get; private set; }
        /// The desk's own temper has it again.
        internal static bool OnTemper { get; private set; }
        /// Where the camera circles: the centre of the counter's trigger, or the desk's own position without one.
        internal static Vector3 Pivot { get; private set; }

        /// <summary>
        /// The first two patches are prefixes that may skip the original; the Update patch brackets
        /// it with a prefix and a postfix.
        /// </summary>
        internal static void Start()
        {
            Hooks.Patch(Part, typeof(DepositItemsDesk), "SetPatienceServerRpc", new[] { typeof(float) },
                Hooks.Method(typeof(CompanyDesk), "KeepPatience"), null);
            Hooks.Patch(Part, typeof(DepositItemsDesk), "CollisionDetect", new[] { typeof(int) },
                Hooks.Method(typeof(CompanyDesk), "SpareHostBody"), null);
            Hooks.Patch(Part, typeof(DepositItemsDesk), "Update", Type.EmptyTypes,
                Hooks.Method(typeof(CompanyDesk), "HoldGrabBefore"), Hooks.Method(typeof(CompanyDesk), "HoldGrabAfter"));
        }

        /// The counter's automatic grab: while the desk is driven and "Take scrap" isn't waiting, the desk is marked as grabbing for exactly
        /// one Update, so its own Update doesn't start the grab.
        private static void HoldGrabBefore(DepositItemsDesk __instance)
        {
            // A desk still marked from an earlier Update is unmarked first.
            if (heldBack != null)
                heldBack.inGrabbingObjectsAnimation = false;
            // Cleared on every call so the postfix only ever unmarks a desk marked during this
            // same Update.
            heldBack = null;
            // Marking happens only on the server, with scrap on the counter, and never on a desk
            // already grabbing, so a real grab is never switched off by the postfix.
            if (!Paused(__instance) || scrapWanted || __instance.inGrabbingObjectsAnimation
                || !__instance.IsServer || __instance.itemsOnCounter == null || __instance.itemsOnCounter.Count == 0)
                return;
            // The desk's own Update sees a grab in progress and so doesn't start one.
            __instance.inGrabbingObjectsAnimation = true;
            heldBack = __instance;
        }

        /// <summary>
        /// Postfix: unmarks only the desk its prefix marked. When the prefix returned early,
        /// heldBack is null and nothing is touched.
        /// </summary>
        private static void HoldGrabAfter(DepositItemsDesk __instance)
        {
            if (heldBack == null || heldBack != __instance)
                return;
            heldBack.inGrabbingObjectsAnimation = false;
            heldBack = null;
        }

        /// <summary>
        /// Driven and not handed back to its temper.
        /// </summary>
        private static bool Paused(DepositItemsDesk d) => d != null && d == Driven && !OnTemper;

        /// While the desk is driven, its patience doesn't change.
        private static bool KeepPatience(DepositItemsDesk __instance)
        {
            // A Harmony prefix returning true runs the original; returning false, as below, skips
            // it, so the patience level stays where it was.
            if (!Paused(__instance))
                return true;
            Check.Ok(Part, "kept its patience while driven");
            return false;
        }

        /// While the desk is driven and attacking, its collision check is skipped.
        private static bool SpareHostBody(DepositItemsDesk __instance)
        {
            // The original runs except while the driven desk is attacking.
            if (!Paused(__instance) || !__instance.attacking)
                return true;
            Check.Ok(Part, "its attack passed over the host's own body");
            return false;
        }

        /// <summary>
        /// Searches the scene once and returns the cached desk, or null, until Forget.
        /// </summary>
        internal static DepositItemsDesk Find()
        {
            if (!searched)
            {
                searched = true;
                found = UnityEngine.Object.FindObjectOfType<DepositItemsDesk>();
            }
            return found;
        }

        internal static void Forget()
        {
            // Releases first so the log gives the reason, then clears the cache so the next Find
            // searches again.
            if (Driven != null) Release("the round is over");
            found = null;
            searched = false;
        }

        /// <summary>
        /// Starts driving d and clears every request left over from an earlier drive.
        /// </summary>
        internal static void Take(DepositItemsDesk d)
        {
            Driven = d;
            OnTemper = false;
            // Starting from the current flag means an attack already running isn't read as one the
            // player's key started.
            wasAttacking = d.attacking;
            attackEnded = -100f;
            scrapWanted = askedHatch = askedAttack = false;

            var counter = d.triggerCollider;
            // TransformPoint turns the trigger's local centre into a world position.
            Pivot = counter != null ? counter.transform.TransformPoint(counter.center) : d.transform.position;

            var mood = d.currentMood;
            // Example: a mood with three attack animations that must be woken gives "name,
            // manifestation, 3 attack animations, must be woken".
            string moodNote = mood == null ? "none"
                : mood.name + ", " + mood.manifestation + ", "
                  + (mood.enableMonsterAnimationIndex == null ? "no" : mood.enableMonsterAnimationIndex.Length.ToString()) + " attack animations"
                  + (mood.mustBeWokenUp ? ", must be woken" : "") + (mood.desiresSilence ? ", wants silence" : "");
            Check.Info(Part, "took the desk: mood " + moodNote
                + "; patience " + d.patienceLevel.ToString("0.0")
                + ", hatch " + (d.doorOpen ? "open" : "shut")
                + "; camera circles " + Pivot.ToString("F1")
                + (counter == null ? " (no counter trigger: the desk's own position)" : ""));
        }

        internal static void Release(string why)
        {
            // Does nothing when no desk is driven; why is added in brackets only when not null.
            if (Driven == null) return;
            Driven = null;
            OnTemper = false;
            scrapWanted = askedHatch = askedAttack = false;
            Check.Info(Part, "left to its own temper" + (why != null ? " (" + why + ")" : ""));
        }

        /// Hands the desk back to its own temper, or takes it again.
        internal static void SetTemper(bool on)
        {
            // Does nothing without a driven desk or when the state is already the one asked for;
            // any change drops pending requests.
            if (Driven == null || OnTemper == on)
                return;
            OnTemper = on;
            scrapWanted = askedHatch = askedAttack = false;
            Check.Info(Part, on ? "handed back to its own temper" : "taken back from its own temper");
        }

        internal static void Hold()
        {
            var d = Driven;
            if (d == null) return;

            bool a = d.attacking;
            // When an attack ends, its time is stored, which opens Busy's ShutAfterAttack window.
            if (wasAttacking && !a)
                attackEnded = Time.time;
            // Only an attack that starts while the key's request is pending is confirmed; one the
            // desk starts on its own leaves askedAttack alone.
            if (!wasAttacking && a && askedAttack)
            {
                askedAttack = false;
                Check.Ok(Part, "attacked on the player's key");
            }
            wasAttacking = a;

            // Confirms the key's hatch request once the door reaches the asked state, whoever
            // moved it.
            if (askedHatch && d.doorOpen == hatchWanted)
            {
                askedHatch = false;
                Check.Ok(Part, hatchWanted ? "opened the hatch on the player's key" : "shut the hatch on the player's key");
            }

            // On its temper, the attack and hatch tracking above still runs, but the desk's timers
            // are left alone.
            if (OnTemper)
                return;

            d.timeSinceAttacking = 0f;
            HoldScrap(d);
        }

        /// The counter's automatic grab of the scrap: held back, or, for "Take scrap", let run (opening the hatch if needed) until the grab
        /// has started or the wait has run out.
        private static void HoldScrap(DepositItemsDesk d)
        {
            // Scrap lies on the counter.
            bool held = d.itemsOnCounter != null && d.itemsOnCounter.Count > 0;
            if (scrapWanted)
            {
                // The grab has started, so the request is done.
                if (d.inGrabbingObjectsAnimation)
                {
                    scrapWanted = false;
                    Check.Ok(Part, "took the scrap on the counter on the player's key");
                }
                else if (!held || Time.time > scrapAsked + ScrapWait)
                {
                    // Gives up when the counter has emptied or ScrapWait has passed. Example:
                    // pressed at 10.0 s with no grab by 15.1 s gives the report below.
                    scrapWanted = false;
                    Check.Info(Part, "the scrap key's grab didn't happen (" + (held
                        ? "hatch " + (d.doorOpen ? "open" : "shut") + ", attacking " + d.attacking + ", waited " + ScrapWait + " s"
                        : "nothing left on the counter") + ")");
                }
                else
                {
                    // Opens a shut hatch once. It shares nextHatch with the hatch key, so one Gap
                    // applies to both, and it uses askedHatch so Hold confirms it.
                    if (!d.doorOpen && !askedHatch && !Busy(d) && Ready(ref nextHatch, Gap))
                    {
                        hatchWanted = true;
                        askedHatch = true;
                        d.OpenShutDoorClientRpc(true);
                    }
                    // The early return skips the clamp below while the grab is being waited for.
                    d.grabObjectsTimer = -1f;
                    return;
                }
            }
            // Otherwise, with scrap held, the timer is only ever raised to grabObjectsWaitTime,
            // never lowered.
            if (held && d.grabObjectsTimer < d.grabObjectsWaitTime)
                d.grabObjectsTimer = d.grabObjectsWaitTime;
        }


        // ------- the keys ------------------------------------------------------------------

        internal static void TakeScrap()
        {
            // Refused under the same conditions that make ScrapLabel null, and also when nothing
            // is driven.
            var d = Driven;
            if (d == null || OnTemper || scrapWanted || Busy(d) || d.itemsOnCounter == null || d.itemsOnCounter.Count == 0)
                return;
            scrapWanted = true;
            // Start of the ScrapWait window that HoldScrap checks.
            scrapAsked = Time.time;
        }

        /// <summary>
        /// Null hides the key. d must not be null, since Busy reads it.
        /// </summary>
        internal static string ScrapLabel(DepositItemsDesk d)
            => OnTemper || scrapWanted || Busy(d) || d.itemsOnCounter == null || d.itemsOnCounter.Count == 0 ? null : "Take scrap";

        private static bool Selling(DepositItemsDesk d) => d.inGrabbingObjectsAnimation || d.inSellingItemsAnimation;

        /// <summary>
        /// Example: an attack that ended at 20.0 s keeps the desk busy until 21.1 s.
        /// </summary>
        private static bool Busy(DepositItemsDesk d) => d.attacking || Selling(d) || Time.time < attackEnded + ShutAfterAttack;

        internal static void Attack()
        {
            var d = Driven;
            // Needs a mood and an idle desk; askedAttack lets Hold confirm the attack once it
            // starts.
            if (d == null || d.currentMood == null || Busy(d)) return;
            askedAttack = true;
            d.AttackPlayersServerRpc();
        }

        internal static void Growl()
        {
            var d = Driven;
            // Limited only by Gap; growling needs no idle desk.
            if (d == null || !Ready(ref nextGrowl, Gap)) return;
            d.MakeWarningNoiseClientRpc();
            Check.Ok(Part, "growled on the player's key");
        }

        internal static void Hatch()
        {
            var d = Driven;
            if (d == null || Busy(d) || !Ready(ref nextHatch, Gap)) return;
            // Asks for the door state opposite to the current one.
            hatchWanted = !d.doorOpen;
            askedHatch = true;
            d.OpenShutDoorClientRpc(hatchWanted);
        }

        internal static string AttackLabel(DepositItemsDesk d)
        {
            var mood = d.currentMood;
            if (mood == null || Busy(d)) return null;
            // Any manifestation other than Hand or Tongue is labelled "Tentacles".
            switch (mood.manifestation)
            {
                case CompanyMonster.Hand: return "Hand";
                case CompanyMonster.Tongue: return "Tongue";
                default: return "Tentacles";
            }
        }

        internal static string HatchLabel(DepositItemsDesk d) => Busy(d) ? null : d.doorOpen ? "Shut hatch" : "Open hatch";

        internal static string Status(DepositItemsDesk d) => Selling(d) ? "Selling" : null;

        /// <summary>
        /// True at most once per gap, and moves next on. Example: with gap 1, a call at 3.0 s gives
        /// true and sets next to 4.0; a call at 3.5 s gives false.
        /// </summary>
        private static bool Ready(ref float next, float gap)
        {
            if (Time.time < next) return false;
            next = Time.time + gap;
            return true;
        }
    }
}
