/*
 * Lets the local player steer a puma in place of the game's own AI. Patch registers three of the
 * game's methods with SkipWhileDriven and adds two hooks: one lets the local player count as
 * targetable during a held attack, the other keeps the scratch and scream going after each Update.
 * The key handlers start and end the attack, climb, leap and drop. The tree moves are done on this
 * client first, and the matching RPC is sent only if that worked. Tick runs each frame: it quiets
 * the game's senses, picks run or stalk from the sprint key, puts the attack back when the game
 * leaves it, and scratches a player in front. The static swiping flag is how the instance's key
 * state reaches the static hooks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded;

// The puma: it roams and runs, stalks, attacks while the key is held, and climbs trees, leaps
// between them and drops down from them.
internal sealed class PumaDriver : Driver
{
    /// <summary>
    /// Values are behaviour state indices, cast to int for SwitchToBehaviourState and compared with
    /// currentBehaviourStateIndex.
    /// </summary>
    private enum State
    {
        Running = 0,
        Stalking = 1,
        Attacking = 2
    }

    /// <summary>
    /// SetGait moves gaitAt this far ahead, so Tick switches between run and stalk at most once
    /// every 0.3 s.
    /// </summary>
    private const float GaitTime = 0.3f;
    // How long the run state is held after sprint lets go.
    private const float RunHold = 0.2f;
    private const float LandingTime = 0.5f;

    /// <summary>
    /// Earliest time the next scratch may land; Tick sets it 1 s after each hit.
    /// </summary>
    private float nextScratch;
    private float gaitAt;
    private float runUntil;
    /// <summary>
    /// Time the puma was last seen leaving a tree; 0 means it hasn't yet, which keeps the one-time
    /// landing log off.
    /// </summary>
    private float landedAt;

    /// <summary>
    /// shownSince, shownState and shownBefore let WatchAnimator wait 1.5 s after a state change and
    /// know which state came before.
    /// </summary>
    private float shownSince;
    private bool attacking;
    // Set while the attack key is held; the static patches read it.
    private static bool swiping;
    /// <summary>
    /// shipSaved and shipWas hold isInsidePlayerShip as it was before HoldAttack changed it;
    /// EndAttack puts it back and clears shipSaved.
    /// </summary>
    private bool shipSaved;
    private bool shipWas;
    private float attackSince;
    /// <summary>
    /// Throttles Tick's re-entry into the attack state to once every 0.4 s.
    /// </summary>
    private float nextReattack;
    /// <summary>
    /// saidAttack, saidCreep, saidRun, saidStayed and saidAnimation make each check log at most
    /// once per driver instance; OnTake doesn't reset them.
    /// </summary>
    private bool saidAttack;
    private bool stalking;
    /// <summary>
    /// True while the previous Tick saw the puma clinging; Tick uses the change from true to false
    /// to record the landing time.
    /// </summary>
    private bool inTree;
    private bool flinching;
    private bool sawRunAnimation;
    /// <summary>
    /// -1 is no state yet, so the first state WatchAnimator sees always counts as a change.
    /// </summary>
    private int shownState = -1;
    private int shownBefore = -1;
    private bool saidCreep;
    private bool saidRun;
    private bool saidStayed;
    private bool saidAnimation;

    // The tree colliders, their mask, and how far a leap reaches.
    private const int TreeMask = (1 << 25);
    /// <summary>
    /// Shared buffer for both overlap queries; hits past 128 are dropped, and each caller reads the
    /// buffer right after filling it.
    /// </summary>
    private static readonly Collider[] trees = new Collider[128];
    /// <summary>
    /// LeapReach is the search radius in units; LeapAim is the widest angle in degrees between the
    /// look and a tree for it to be picked.
    /// </summary>
    private const float LeapReach = 24f;
    private const float LeapAim = 20f;

    internal override Type Target => typeof(PumaAI);
    internal override float Walk => 5f;
    internal override float Run => 14f;
    internal override float Radius => 0.6f;
    internal override float Height => 1.3f;
    internal override float CamHeight => 2.2f;
    internal override float CamDistance => 5f;

    internal override void Patch()
    {
        SkipWhileDriven(typeof(PumaAI), "ChooseTargetTree", null);
        SkipWhileDriven(typeof(PumaAI), "DetectNoise", null);
        SkipWhileDriven(typeof(PumaAI), "PingAttention", null);
        // A prefix on the four-parameter PlayerIsTargetable overload, so __0 is the player being
        // tested.
        Hooks.Patch(Part, typeof(PumaAI), "PlayerIsTargetable",
            new[] { typeof(PlayerControllerB), typeof(bool), typeof(bool), typeof(bool) },
            Hooks.Method(typeof(PumaDriver), nameof(StandIn)), null);
        // A postfix on Update, so KeepSwiping runs after the game's own frame logic and overrides
        // it.
        Hooks.Patch(Part, typeof(PumaAI), nameof(PumaAI.Update), Type.EmptyTypes, null,
            Hooks.Method(typeof(PumaDriver), nameof(KeepSwiping)));
    }

    // While the attack key is held, the local player counts as targetable, so the attack has
    // someone to hit. Every other call is untouched.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool StandIn(PumaAI __instance, PlayerControllerB __0, ref bool __result)
    {
        // Returning true lets the game's check run as usual. Returning false with __result set to
        // true skips it and answers yes. A test on any other player, or on any puma this driver
        // doesn't drive, goes to the game.
        if (!swiping || __0 == null || __0 != Game.Local || !Possession.Driving(__instance))
            return true;
        __result = true;
        return false;
    }

    // While the attack key is held, keeps the game's scratching and screaming going in its
    // attack state.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void KeepSwiping(PumaAI __instance)
    {
        // Acts only in state 2, the attack; in the run or stalk the held key changes nothing here.
        if (!swiping || __instance.currentBehaviourStateIndex != (int)State.Attacking || !Possession.Driving(__instance)) return;
        __instance.scratching = true;
        if (__instance.creatureAnimator != null) __instance.creatureAnimator.SetBool("Scratching", true);
        // Once startedScreamingInAttack is set, the sounds aren't started again each frame.
        if (__instance.startedScreamingInAttack) return;
        __instance.startedScreamingInAttack = true;
        if (__instance.attackSFX != null) __instance.attackSFX.Play();
        if (__instance.attackSFXFaraway != null) __instance.attackSFXFaraway.Play();
    }

    internal override bool CanMove(EnemyAI e)
    {
        PumaAI p = (PumaAI)e;
        // Blocked while clinging, frozen in the stalk or startled, and also wherever the base rule
        // blocks.
        return !p.clingingToTree && !p.stalkingFrozen && !p.startled && base.CanMove(e);
    }

    internal override string PrimaryLabel(EnemyAI e)
    {
        PumaAI p = (PumaAI)e;
        // On the ground the key always attacks; in a tree Leap shows only while fully clinging
        // with a tree in aim, and otherwise there is no label.
        if (!p.clingingToTree) return "Hold: attack";
        return p.treeState == TreeState.Clinging && AimedTree(p) != null ? "Leap" : null;
    }

    internal override string SecondaryLabel(EnemyAI e)
    {
        PumaAI p = (PumaAI)e;
        // The drop is offered only while fully clinging, not mid-climb or mid-leap; on the ground
        // Climb shows only when a tree is within 4 units.
        if (p.clingingToTree) return p.treeState == TreeState.Clinging ? "Drop down" : null;
        return TreeNear(p) != null ? "Climb" : null;
    }

    internal override string Status(EnemyAI e) =>
        ((PumaAI)e).clingingToTree ? "In a tree" : null;

    internal override void OnTake(EnemyAI e)
    {
        base.OnTake(e);
        PumaAI p = (PumaAI)e;
        // Start clean: no stalk node, target or tree carried over from the free creature.
        p.RemoveCurrentStalkNode();
        e.targetPlayer = null;
        attacking = false;
        swiping = false;
        shipSaved = false;
        stalking = false;
        // Mirrors the current state, so a puma taken on the ground logs no landing on its first
        // Tick.
        inTree = p.clingingToTree;
        gaitAt = 0f;
        runUntil = 0f;
        landedAt = 0f;
        shownState = -1;
        shownBefore = -1;
        flinching = false;
        // A puma taken in a tree keeps its TargetTree, because LeapTo gives up without one.
        if (!p.clingingToTree) p.TargetTree = null;
    }

    internal override void PrimaryDown(EnemyAI e)
    {
        PumaAI p = (PumaAI)e;
        // In a tree the key leaps to the tree the player is looking at.
        if (p.clingingToTree)
        {
            // Mid-climb or mid-leap the key does nothing.
            if (p.treeState != TreeState.Clinging) return;
            GameObject target = AimedTree(p);
            if (target != null) LeapTo(p, target);
            return;
        }
        if (e.stunNormalizedTimer > 0f) return;
        // Attack the nearest prey, or else the local player.
        PlayerControllerB prey = NearestPrey(e) ?? Game.Local;
        if (prey == null) return;
        e.targetPlayer = prey;
        attacking = true;
        // Set before the state switch, so the hooks already treat this as a held attack when the
        // game enters the attack.
        swiping = true;
        attackSince = Time.time;
        HoldAttack(e, p);
        e.SwitchToBehaviourState((int)State.Attacking);
    }

    internal override void PrimaryUp(EnemyAI e)
    {
        if (!attacking) return;
        EndAttack(e, (PumaAI)e);
        // Back to its stalk at once rather than staying in the attack.
        if (e.currentBehaviourStateIndex == (int)State.Attacking) SetGait(e, (PumaAI)e, (int)State.Stalking);
    }

    // Keeps the attack from timing out or being scared off while the key is held. A player in
    // the closed ship's room is only hunted from inside it, so the flag is taken for the attack
    // and put back afterwards.
    private void HoldAttack(EnemyAI e, PumaAI p)
    {
        // Zeroed on every call; Tick calls this each frame during the attack, so these values
        // never build up.
        p.timeSpentAttacking = 0f;
        p.scaredMeter = 0f;
        PlayerControllerB prey = e.targetPlayer;
        StartOfRound round = StartOfRound.Instance;
        // Changes the ship flag only when the doors are closed, the prey is in the ship room and
        // the puma isn't already marked inside. After it is set, later calls return here.
        if (prey == null || round == null || !round.hangarDoorsClosed || !prey.isInHangarShipRoom || e.isInsidePlayerShip) return;
        // Saves only on the first change, so calls on later frames don't overwrite the value to be
        // restored.
        if (!shipSaved)
        {
            shipSaved = true;
            shipWas = e.isInsidePlayerShip;
        }
        e.isInsidePlayerShip = true;
    }

    private void EndAttack(EnemyAI e, PumaAI p)
    {
        // Logs the hold time only if the attack check hasn't already been logged.
        if (attacking && !saidAttack)
            Check.Info(Part, $"attack key let go after {(Time.time - attackSince):0.0} s, in state {e.currentBehaviourStateIndex}");
        attacking = false;
        swiping = false;
        e.targetPlayer = null;
        if (shipSaved)
        {
            shipSaved = false;
            e.isInsidePlayerShip = shipWas;
        }
        p.scratching = false;
        if (e.creatureAnimator != null) e.creatureAnimator.SetBool("Scratching", false);
    }

    // Ends any attack and hands the creature back out of its stalk.
    internal override void OnGiveBack(EnemyAI e)
    {
        if (attacking) EndAttack(e, (PumaAI)e);
        stalking = false;
        // Stalking is only the driver's slow gait, so a puma given back on the ground is put in
        // the run state.
        if (!((PumaAI)e).clingingToTree && e.currentBehaviourStateIndex == (int)State.Stalking)
            e.SwitchToBehaviourState((int)State.Running);
    }

    internal override bool ReadyToRemove(EnemyAI e) => true;

    internal override void BeforeRemove(EnemyAI e)
    {
        if (attacking) EndAttack(e, (PumaAI)e);
        ((PumaAI)e).RemoveCurrentStalkNode();
    }

    // The nearest targetable player other than the local one, within 12 units.
    private static PlayerControllerB NearestPrey(EnemyAI e)
    {
        PlayerControllerB best = null;
        // Only players closer than 12 units count; on a tie the first one in allPlayerScripts
        // wins.
        float bestDistance = 12f;
        foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
        {
            // The local player is skipped before this test, so the StandIn hook always lets the
            // game decide here.
            if (p == null || p == Game.Local || !e.PlayerIsTargetable(p, false, false, true)) continue;
            float d = Vector3.Distance(e.transform.position, p.transform.position);
            if (d >= bestDistance) continue;
            bestDistance = d;
            best = p;
        }
        return best;
    }

    // In a tree the key drops down; on the ground it climbs the nearest tree.
    internal override void SecondaryDown(EnemyAI e)
    {
        PumaAI p = (PumaAI)e;
        if (p.clingingToTree)
        {
            if (p.treeState != TreeState.Clinging) return;
            // The drop is done on this client first; the RPC sends the positions it produced, and
            // only when it succeeded.
            if (p.StartTreeDropOnLocalClient(false))
                p.StartTreeDropRpc(p.clingIdlePosition, p.leapFromPosition, p.treeClingRotation, false);
            else
                Check.Info(Part, "the game found no ground to drop to from this tree");
            return;
        }
        if (e.stunNormalizedTimer > 0f) return;
        GameObject tree = TreeNear(p);
        if (tree != null) ClimbNow(e, p, tree);
    }

    // Begins the game's climb now: the tree has to be assigned first, and the other clients are
    // sent the same climb to play.
    private void ClimbNow(EnemyAI e, PumaAI p, GameObject tree)
    {
        attacking = false;
        e.targetPlayer = null;
        // The tree must be assigned before StartTreeClimbOnLocalClient runs.
        p.TargetTree = tree;
        e.destination = tree.transform.position;
        // If the game refuses, TargetTree is cleared again so no tree is left assigned.
        if (!p.StartTreeClimbOnLocalClient())
        {
            p.TargetTree = null;
            Check.Info(Part, $"the game can't climb {tree.name}");
            return;
        }
        p.sentTreeClimbRPC = true;
        // The climb is started from the run state, whatever gait the puma was in.
        if (e.currentBehaviourStateIndex != (int)State.Running)
            e.SwitchToBehaviourState((int)State.Running);
        // Sends the bottom, top and rotation the local climb set, so the other clients play the
        // same climb.
        p.StartTreeClimbRpc(p.treeBottomPosition, p.treeTopPosition, p.treeClingRotation);
        Check.Ok(Part, "climbed a tree at the player's key");
    }

    // The tree within leap reach that lies closest to where the player is looking.
    private static GameObject AimedTree(PumaAI p)
    {
        // Only the horizontal look counts; looking almost straight up or down (horizontal length
        // under 0.1) picks no tree.
        Vector3 look = Driver.Look; look.y = 0f;
        if (look.sqrMagnitude < 0.01f) return null;
        int n = Physics.OverlapSphereNonAlloc(p.transform.position, LeapReach, trees, TreeMask,
            QueryTriggerInteraction.Ignore);
        GameObject best = null;
        // Starts at 20 degrees, so a tree 20 degrees or more off the look is never picked. With
        // trees at 5 and 12 degrees, the 5-degree one wins.
        float bestAngle = LeapAim;
        for (int i = 0; i < n; i++)
        {
            Collider c = trees[i];
            if (c == null) continue;
            GameObject tree = c.gameObject;
            // Skips the tree the puma clings to and any tree in the game's static exclusion list.
            if (tree == p.TargetTree || (PumaAI.excludeTrees != null && PumaAI.excludeTrees.Contains(tree))) continue;
            // Measured from where the player looks from rather than from the puma's own feet.
            Vector3 to = c.transform.position - Driver.LookFrom; to.y = 0f;
            // A tree within 1 unit of the look point gives no usable angle, and one within 2 units
            // of the puma is too close to leap to, so both are skipped.
            if (to.sqrMagnitude < 1f) continue;
            Vector3 from = c.transform.position - p.transform.position; from.y = 0f;
            if (from.sqrMagnitude < 4f) continue;
            float angle = Vector3.Angle(look, to);
            if (angle >= bestAngle) continue;
            bestAngle = angle;
            best = tree;
        }
        return best;
    }

    // Leaps towards the tree the player is looking at: the game picks the tree itself, but picking
    // is spread over frames and only runs under certain conditions, and a key wants one reply.
    private void LeapTo(PumaAI p, GameObject tree)
    {
        // Everything the search changes is saved here and restored in finally, so a failed or
        // thrown search leaves the game's fields as they were.
        List<GameObject> exclude = p.excludeTreesTemporarily;
        List<PlayerControllerB> near = p.nearPlayers;
        if (exclude == null || near == null || p.TargetTree == null) return;
        GameObject saved = p.EndTargetTree;
        int attempts = p.leapAttempts;
        int excludeTime = p.excludeTreesTemporarilyTime;
        // A copy of nearPlayers is kept, the list is emptied for the search and then refilled from
        // this copy.
        List<PlayerControllerB> watching = new(near);
        List<GameObject> added = new();
        bool found = false, exact = false;
        try
        {
            near.Clear();
            p.EndTargetTree = tree;
            // Every other tree nearby is excluded for the search, so the game picks the asked one.
            int n = Physics.OverlapSphereNonAlloc(p.transform.position, 28f, trees, TreeMask,
                QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                GameObject other = trees[i] != null ? trees[i].gameObject : null;
                if (other == null || other == tree || exclude.Contains(other)) continue;
                exclude.Add(other);
                added.Add(other);
            }
            // Attempt count and exclusion time are zeroed so StartLeapToTree searches on this
            // call.
            p.leapAttempts = 0;
            p.excludeTreesTemporarilyTime = 0;
            found = p.StartLeapToTree(false);
            // exact is true only when the game landed on the asked tree; the log line is chosen
            // from it.
            exact = found && p.TargetTree == tree;
            // The added exclusions are removed at once so a second search isn't limited by them;
            // clearing added stops finally from removing them again.
            foreach (GameObject t in added) exclude.Remove(t);
            added.Clear();
            if (!found)
            {
                // Nothing found with the others excluded: let the game search freely once more.
                if (PumaAI.excludeTrees == null || !PumaAI.excludeTrees.Contains(tree))
                {
                    p.leapAttempts = 0;
                    p.excludeTreesTemporarilyTime = excludeTime;
                    found = p.StartLeapToTree(false);
                    // Keeps the exclusion time this second search produced, which finally writes
                    // back instead of the saved one.
                    excludeTime = p.excludeTreesTemporarilyTime;
                }
            }
        }
        finally
        {
            foreach (GameObject t in added) exclude.Remove(t);
            p.leapAttempts = attempts;
            p.excludeTreesTemporarilyTime = excludeTime;
            p.EndTargetTree = saved;
            near.Clear();
            near.AddRange(watching);
        }
        if (!found)
        {
            Check.Info(Part, $"the game found no way to leap to {tree.name}");
            return;
        }
        // The other clients are sent the same leap.
        p.StartLeapToTreeRpc(p.leapFromPosition, p.clingIdlePosition, p.treeClingRotation, p.leapAnimationB);
        Check.Ok(Part, exact ? "leapt to the tree the player looked at" : "leapt towards the tree the player looked at");
    }

    // The nearest tree node within 4 units that isn't excluded.
    private static GameObject TreeNear(PumaAI p)
    {
        if (PumaAI.AllTreeNodes == null) return null;
        GameObject best = null;
        // Only trees closer than 4 units count, and the nearest one wins.
        float bestDistance = 4f;
        foreach (GameObject tree in PumaAI.AllTreeNodes)
        {
            if (tree == null || (PumaAI.excludeTrees != null && PumaAI.excludeTrees.Contains(tree))) continue;
            float d = Vector3.Distance(tree.transform.position, p.transform.position);
            if (d >= bestDistance) continue;
            bestDistance = d;
            best = tree;
        }
        return best;
    }

    internal override void Tick(EnemyAI e, bool moving, bool sprinting)
    {
        PumaAI p = (PumaAI)e;
        // In a tree only the keys act; nothing else is driven.
        if (p.clingingToTree)
        {
            // While clinging the target is dropped and the gait, stalk and animator tracking are
            // reset, so they start fresh on landing.
            e.targetPlayer = null;
            stalking = false;
            inTree = true;
            shownState = -1;
            return;
        }
        if (inTree)
        {
            inTree = false;
            landedAt = Time.time;
        }
        else if (!saidStayed && landedAt > 0f && Time.time - landedAt > 2f)
        {
            saidStayed = true;
            Check.Ok(Part, "stayed on the ground after dropping from a tree");
        }

        // The game's own senses are kept quiet while the player drives.
        p.TargetTree = null;
        ClearSenses(e, p);

        // While the key is held but the game has left its attack state, put it back there every
        // 0.4 s once it can act, or end the attack if there's nobody to attack.
        if (attacking && e.currentBehaviourStateIndex != (int)State.Attacking && e.stunNormalizedTimer <= 0f
            && Time.time >= nextReattack)
        {
            nextReattack = Time.time + 0.4f;
            // Tries the nearest prey first and then the local player; with neither, the attack
            // ends instead.
            if (e.targetPlayer == null) e.targetPlayer = NearestPrey(e) ?? Game.Local;
            HoldAttack(e, p);
            if (e.targetPlayer != null)
                e.SwitchToBehaviourState((int)State.Attacking);
            else
                EndAttack(e, p);
        }

        if (attacking && e.currentBehaviourStateIndex == (int)State.Attacking)
        {
            // Keep a target the game accepts, falling back to the local player.
            if (e.targetPlayer == null || (e.targetPlayer != Game.Local && !e.PlayerIsTargetable(e.targetPlayer, false, false, true)))
                e.targetPlayer = Game.Local;
            HoldAttack(e, p);
            // After 1.2 s in the attack the animator is checked once to see if an attack animation
            // plays.
            if (!saidAttack && Time.time - attackSince > 1.2f && e.creatureAnimator != null && e.creatureAnimator.isActiveAndEnabled)
            {
                saidAttack = true;
                AnimatorStateInfo now = e.creatureAnimator.GetCurrentAnimatorStateInfo(0);
                string act = now.IsName("PumaAttack1") ? "PumaAttack1" : now.IsName("PumaAttack2") ? "PumaAttack2" : null;
                if (act != null) Check.Ok(Part, $"attacked on the player's key: its attack animation plays ({act})");
                else Check.Problem(Part, $"held its attack state for the player's key, but its animator is in neither attack animation{(now.IsName("PumaRun") ? " (the run)" : now.IsName("StalkingWalk") ? " (the stalk)" : "")}");
            }
        }
        if (!attacking)
        {
            e.targetPlayer = null;
            // Sprint and movement together keep the run going 0.2 s past the last frame with both;
            // let go at t = 10 s and it runs until 10.2 s.
            if (sprinting && moving) runUntil = Time.time + RunHold;
            // No running within 0.5 s of timeAtLastDrop, so the puma stays in the stalk for a
            // moment after a drop.
            bool running = Time.time < runUntil && Time.realtimeSinceStartup - p.timeAtLastDrop > LandingTime;
            int want = running ? (int)State.Running : (int)State.Stalking;
            // Waits for gaitAt, so a switch isn't repeated every frame while the game hasn't
            // caught up.
            if (e.currentBehaviourStateIndex != want && Time.time >= gaitAt) SetGait(e, p, want);
        }
        // A stun during the stalk shows on the animator as being startled.
        bool stunned = e.currentBehaviourStateIndex == (int)State.Stalking && e.stunNormalizedTimer > 0f;
        if (stunned != flinching)
        {
            flinching = stunned;
            if (e.creatureAnimator != null) e.creatureAnimator.SetBool("Startled", stunned);
        }
        WatchAnimator(e);

        if (e.currentBehaviourStateIndex == (int)State.Stalking) FeedStalkWalk(e, p, moving);
        else
        {
            stalking = false;
            if (!saidRun && moving && e.currentBehaviourStateIndex == (int)State.Running)
            {
                saidRun = true;
                Check.Ok(Part, "ran with the sprint key (its run state)");
            }
        }

        // While attacking, scratch a player just in front at most once a second.
        if (!attacking || Time.time < nextScratch) return;
        // Driver.InFront is given 2.6 and 80 to find a player in front.
        PlayerControllerB hit = Driver.InFront(e, 2.6f, 80f);
        if (hit == null) return;
        // Any hit, even a failed one, starts the 1 s wait.
        nextScratch = Time.time + 1f;
        PlayerControllerB self = Game.Local;
        Vector3 direction = (hit.transform.position - e.transform.position).normalized;
        // 7 damage, pushed away from the puma and credited to the local player's client id, or to
        // 0 without one.
        hit.DamagePlayerFromOtherClientServerRpc(7, direction,
            self != null ? (int)self.playerClientId : 0);
        // The puma's own damage RPC and the blood and face scratches show the hit along with the
        // damage.
        p.PumaDamagePlayerRpc((int)hit.playerClientId);
        hit.AddBloodToBody();
        if (hit.scratchesOnFace != null) hit.scratchesOnFace.SetActive(true);
    }

    private void SetGait(EnemyAI e, PumaAI p, int state)
    {
        gaitAt = Time.time + GaitTime;
        // Switching to the stalk's slow walk silences the run's own sound, so both don't play at once.
        if (state == (int)State.Stalking && e.creatureSFX != null && e.creatureSFX.clip == p.pumaRunSFX)
            e.creatureSFX.Stop();
        e.SwitchToBehaviourState(state);
    }

    // Drives the stalking walk's animation direction and fades out the attack scream.
    private void FeedStalkWalk(EnemyAI e, PumaAI p, bool moving)
    {
        // Nothing happens on a frame with no time step, such as while paused.
        if (Time.deltaTime <= 0f) return;
        // On the first stalk frame previousPosition is set to the current position, so the first
        // direction isn't worked out from an old spot.
        if (!stalking)
        {
            stalking = true;
            p.previousPosition = e.transform.position;
        }
        // Sets the agent to the 5-unit walk speed on every stalk frame.
        if (e.agent != null) e.agent.speed = Walk;
        p.CalculateAnimationDirection(1f);
        if (p.attackSFX != null && p.attackSFX.isPlaying)
        {
            // The target is below zero, so the volume gets under 0.02 in finite time and the sound
            // stops. From 1.0 at dt 0.02: 1 + (-0.4 - 1) × 0.02 = 0.972.
            p.attackSFX.volume = Mathf.Lerp(p.attackSFX.volume, -0.4f, Time.deltaTime);
            if (p.attackSFXFaraway != null) p.attackSFXFaraway.volume = Mathf.Lerp(p.attackSFXFaraway.volume, -0.4f, Time.deltaTime);
            if (p.attackSFX.volume < 0.02f)
            {
                p.attackSFX.Stop();
                if (p.attackSFXFaraway != null) p.attackSFXFaraway.Stop();
            }
        }
        if (moving && !saidCreep)
        {
            saidCreep = true;
            Check.Ok(Part, "stalked: its slow walk without the sprint key (its stalking state)");
        }
    }

    // Checks once that the animator went from the run back to the stalk, a beat after each
    // state change.
    private void WatchAnimator(EnemyAI e)
    {
        if (saidAnimation || e.creatureAnimator == null || !e.creatureAnimator.isActiveAndEnabled) return;
        int state = e.currentBehaviourStateIndex;
        // A new state only restarts the wait; the animator is read on a later frame.
        if (state != shownState)
        {
            shownBefore = shownState;
            shownState = state;
            shownSince = Time.time;
            return;
        }
        // Waits 1.5 s after the change and skips while startled, since the startle animation
        // replaces the walk.
        if (flinching || Time.time - shownSince < 1.5f) return;
        AnimatorStateInfo info = e.creatureAnimator.GetCurrentAnimatorStateInfo(0);
        if (state == (int)State.Running)
        {
            // Records that the run animation was seen, so the return-to-stalk check means
            // something.
            if (info.IsName("PumaRun")) sawRunAnimation = true;
            return;
        }
        // Judged only for a stalk that came right after a run in which the run animation was seen.
        if (state != (int)State.Stalking || shownBefore != (int)State.Running || !sawRunAnimation) return;
        saidAnimation = true;
        if (info.IsName("StalkingWalk")) Check.Ok(Part, "its animation went from the run back to the stalk");
        else Check.Problem(Part, $"its animation didn't go back to the stalk after a run{(info.IsName("PumaRun") ? " (still the run)" : "")}");
    }

    private static void ClearSenses(EnemyAI e, PumaAI p)
    {
        p.pingAttentionTimer = 0f;
        p.startledTimer = 0f;
        if (p.startled)
        {
            p.startled = false;
            if (e.creatureAnimator != null) e.creatureAnimator.SetBool("Startled", false);
        }
        // A frozen stalk is undone on this client and synced, so other clients stop showing it
        // too.
        if (p.stalkingFrozen || p.stalkingFrozenAnim)
        {
            p.stalkingFrozen = false;
            p.stalkingFrozenAnim = false;
            p.stalkingCharge = false;
            e.inSpecialAnimation = false;
            p.SyncStalkingFrozenRpc(false);
        }
        // Quick hiding is cleared and synced to the other clients.
        if (p.hidingQuickly)
        {
            p.hidingQuickly = false;
            p.SyncHidingQuicklyRpc(false);
        }
    }
}
