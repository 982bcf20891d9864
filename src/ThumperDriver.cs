/*
 * Drives the Thumper, whose behaviour state 1 is its chase mode. Holding the secondary key sets
 * charging and switches to state 1; Tick keeps it there and clears the fields that would end the
 * chase; releasing the key returns it to state 0. The primary key eats the first reachable dead
 * body BodyInReach finds, or else roars if Ready allows. Its own chase-start RPC is skipped while
 * driven, so only the key enters chase. On give back it is left in a chase that winds down itself,
 * and before removal any eat in progress is stopped.
 */
using System;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // Thumper. Its primary key eats a dead player's body when one is in reach and roars otherwise; the secondary
    // key, held, keeps it charging in chase mode.
    internal sealed class ThumperDriver : Driver
    {
        /// <summary>
        /// Stamp passed to Ready with 2.5 s, so the roar can repeat at most that often.
        /// </summary>
        private float nextRoar;
        /// <summary>
        /// True only between SecondaryDown and SecondaryUp, and cleared again by OnTake and
        /// OnGiveBack.
        /// </summary>
        private bool charging;

        // Its own start of a chase is skipped while it is driven.
        internal override void Patch()
        {
            SkipWhileDriven(Target, "BeginChasingPlayerServerRpc", new Type[] { typeof(int) });
        }

        internal override Type Target { get { return typeof(CrawlerAI); } }
        internal override float Walk { get { return 7f; } }
        internal override float Run { get { return 10f; } }
        internal override float Radius { get { return 0.6f; } }
        internal override float Height { get { return 1.4f; } }
        internal override float CamHeight { get { return 2f; } }

        // Faster in chase mode.
        internal override float Speed(EnemyAI e, bool sprint)
        {
            // Example: in state 1 with the run key held it moves at 16, without it at 12. In state
            // 0 it uses Run, 10, or Walk, 7.
            return e.currentBehaviourStateIndex == 1 ? (sprint ? 16f : 12f) : (sprint ? Run : Walk);
        }

        // The key says which of the two it will do.
        internal override string PrimaryLabel(EnemyAI e)
        {
            return BodyInReach((CrawlerAI)e) != null ? "Eat body" : "Roar";
        }

        internal override string SecondaryLabel(EnemyAI e) { return "Hold: charge"; }
        internal override string Status(EnemyAI e) { return e.currentBehaviourStateIndex == 1 ? "Charging" : null; }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            charging = false;
        }

        internal override void PrimaryDown(EnemyAI e)
        {
            CrawlerAI c = (CrawlerAI)e;
            PlayerControllerB body = BodyInReach(c);
            // Refused when an eat is already running, another special animation plays or it is
            // stunned. Those cases fall through to the roar instead.
            if (body != null && c.eatPlayerBodyCoroutine == null && !e.inSpecialAnimation && e.stunNormalizedTimer <= 0f)
            {
                // The local half the game runs on every client, then the rest for everyone.
                e.targetPlayer = body;
                c.ateTargetPlayerBody = true;
                e.inSpecialAnimation = true;
                // The coroutine handle is what PrimaryDown, OnGiveBack and BeforeRemove test to
                // tell that an eat is running.
                c.eatPlayerBodyCoroutine = c.StartCoroutine(c.EatPlayerBodyAnimation((int)body.playerClientId));
                c.EatPlayerBodyServerRpc((int)body.playerClientId);
            }
            else if (Ready(ref nextRoar, 2.5f)) c.MakeScreechNoiseServerRpc();
        }

        // Held, which is what charging is.
        internal override void SecondaryDown(EnemyAI e)
        {
            charging = true;
            e.SwitchToBehaviourState(1);
        }

        internal override void SecondaryUp(EnemyAI e)
        {
            charging = false;
            e.SwitchToBehaviourState(0);
        }

        // While charging it is held in chase mode, and the flags that would let it leave chase are cleared.
        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            if (!charging) return;
            // Switched back each frame in case the game changed its state while the key is still
            // held.
            if (e.currentBehaviourStateIndex != 1) e.SwitchToBehaviourState(1);
            CrawlerAI c = (CrawlerAI)e;
            c.noticePlayerTimer = 0f;
            c.lostPlayerInChase = false;
        }

        // A grabbable body of a dead player, not in the ship and not held, within 3.3 metres.
        private static PlayerControllerB BodyInReach(CrawlerAI c)
        {
            foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
            {
                // Skips living players and bodies without parts, since the first body part gives
                // the position used below.
                if (p == null || !p.isPlayerDead || p.deadBody == null || p.deadBody.bodyParts == null || p.deadBody.bodyParts.Length == 0) continue;
                DeadBodyInfo body = p.deadBody;
                if (body.grabBodyObject == null || !body.grabBodyObject.grabbableToEnemies || body.isInShip || body.grabBodyObject.isHeld) continue;
                // Returns the first match in player order, not the closest one.
                if (Vector3.Distance(body.bodyParts[0].transform.position, c.transform.position) < 3.3f) return p;
            }
            return null;
        }

        // Unless it is dead or eating, control returns with it in chase mode, set up as the game sets up a chase,
        // and marked as having lost the player so it winds down on its own.
        internal override void OnGiveBack(EnemyAI e)
        {
            charging = false;
            CrawlerAI c = (CrawlerAI)e;
            // A dead or eating Thumper is handed back as it is.
            if (e.isEnemyDead || c.eatPlayerBodyCoroutine != null) return;
            // From state 0 the chase fields are set before switching. From state 1 they are left
            // as they are, and only the flags below are set.
            if (e.currentBehaviourStateIndex == 0)
            {
                e.useSecondaryAudiosOnAnimatedObjects = true;
                e.openDoorSpeedMultiplier = 1.5f;
                c.checkLineOfSightInterval = 0f;
                c.beginningChasingThisClient = false;
                if (e.agent != null) { e.agent.stoppingDistance = 0.5f; e.agent.speed = 0f; }
                e.SwitchToBehaviourState(1);
            }
            c.hasEnteredChaseMode = true;
            c.lostPlayerInChase = true;
            c.noticePlayerTimer = -14f;
        }

        // An eat in progress is stopped first and the body is dropped.
        internal override void BeforeRemove(EnemyAI e)
        {
            CrawlerAI c = (CrawlerAI)e;
            if (c.eatPlayerBodyCoroutine == null) return;
            // The coroutine is stopped before the body is dropped, so it cannot act on the body
            // afterwards.
            c.StopCoroutine(c.eatPlayerBodyCoroutine);
            c.DropPlayerBody();
            e.inSpecialAnimation = false;
            // Cleared so later checks do not treat a stopped coroutine as a running eat.
            c.eatPlayerBodyCoroutine = null;
        }

        /// <summary>
        /// Never delays removal. Any eat is ended in BeforeRemove instead.
        /// </summary>
        internal override bool ReadyToRemove(EnemyAI e) { return true; }
    }
}
