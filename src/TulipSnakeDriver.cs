/*
 * Drives the Tulip Snake free on the ground, in flight, and while clinging to a player. The
 * primary key leaps along the view or lets go of a held player. When free, the secondary key
 * toggles flight. When clinging, it starts or stops a flap on the snake in cling position 4 on the
 * same player, found by Lead. lifting and liftSnake record that lift. Tick keeps the lead's flap
 * interval at 1 while the lift is valid and drops the lift once it is not, and StopLift hands
 * flapping back to the game. OnTake, OnGiveBack and BeforeRemove reset these fields so no lift or
 * flight survives control.
 */
using System;
using UnityEngine;

namespace ControlCompanyReloaded
{
    // Tulip Snake. It leaps, flies, and once on a player it can let go or flap; the flap is started on the snake
    // that holds the player aloft, which is what lifts them.
    internal sealed class TulipSnakeDriver : Driver
    {
        /// <summary>
        /// Stamps passed to Ready: 0.6 s for leaps, 1.5 s for chuckles, and 0.4 s for the secondary
        /// key whether it flaps or toggles flight.
        /// </summary>
        private float nextLeap;
        private float nextChuckle;
        private float nextFlap;
        /// <summary>
        /// Toggled by the secondary key. Flies reports it only while CanMove is true, so a leap,
        /// fall or cling pauses flight.
        /// </summary>
        private bool flying;
        private bool lifting;
        /// <summary>
        /// The snake the lift was started on, which can be a different snake from the one being
        /// driven.
        /// </summary>
        private FlowerSnakeEnemy liftSnake;

        internal override Type Target { get { return typeof(FlowerSnakeEnemy); } }
        internal override float Walk { get { return 3.5f; } }
        internal override float Run { get { return 6f; } }
        internal override float Radius { get { return 0.3f; } }
        internal override float Height { get { return 0.6f; } }
        internal override float CamHeight { get { return 1.2f; } }
        internal override float CamDistance { get { return 3f; } }

        internal override bool CanMove(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            return !s.leaping && !s.fallingFromLeap && s.clingingToPlayer == null && base.CanMove(e);
        }

        internal override bool Flies(EnemyAI e) { return flying && CanMove(e); }

        internal override string PrimaryLabel(EnemyAI e)
        {
            return ((FlowerSnakeEnemy)e).clingingToPlayer != null ? "Let go" : (CanMove(e) ? "Leap" : null);
        }

        internal override string SecondaryLabel(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            // Example: with two snakes on the player the label reads Fly up, with one it reads
            // Flap. Either way SecondaryDown performs the same flap on the lead.
            if (s.clingingToPlayer != null) return lifting ? "Stop flapping" : (s.clingingToPlayer.enemiesOnPerson >= 2 ? "Fly up" : "Flap");
            return s.leaping || s.fallingFromLeap ? null : (flying ? "Land" : "Fly");
        }

        internal override string InteractLabel(EnemyAI e) { return "Chuckle"; }

        internal override string Status(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            return s.clingingToPlayer != null ? "Clinging to " + s.clingingToPlayer.playerUsername : null;
        }

        internal override void OnTake(EnemyAI e)
        {
            base.OnTake(e);
            flying = lifting = false;
            liftSnake = null;
        }

        // Lets go of a player, or leaps the way the player looks.
        internal override void PrimaryDown(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            if (s.clingingToPlayer != null) { LetGo(s); return; }
            // A leaving snake cannot leap, and a leap also cancels flight.
            if (!CanMove(e) || s.daytimeEnemyLeaving || !Ready(ref nextLeap, 0.6f)) return;
            flying = false;
            // Example: a look of (0.6, 0.8, 0) is clamped to (0.6, 0.6, 0) and normalized to about
            // (0.71, 0.71, 0), a 45 degree leap instead of 53.
            Vector3 dir = Look; dir.y = Mathf.Clamp(dir.y, -0.25f, 0.6f); dir.Normalize();
            // Run on this client first, then sent to the others by client RPC.
            s.StartLeapOnLocalClient(dir);
            s.StartLeapClientRpc(dir);
        }

        internal override void SecondaryDown(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            if (!Ready(ref nextFlap, 0.4f)) return;
            if (s.clingingToPlayer != null)
            {
                // A second press while lifting stops the lift, whichever snake is driven.
                if (lifting) { StopLift(); return; }
                FlowerSnakeEnemy lead = Lead(s);
                // If no snake holds position 4 on that player, nothing happens and lifting stays
                // false.
                if (lead == null) return;
                liftSnake = lead;
                lifting = true;
                // The flap is turned on for the lead, which is not always the driven snake.
                Flap(lead, true);
                Check.Ok(Part, s.clingingToPlayer.enemiesOnPerson >= 2 ? "flapped to lift a player on the player's key" : "flapped on a player on the player's key");
                return;
            }
            // It does not take off or land while leaping, falling or leaving.
            if (s.leaping || s.fallingFromLeap || s.daytimeEnemyLeaving) return;
            flying = !flying;
            if (flying) Check.Ok(Part, "flew on the player's key");
        }

        internal override void Interact(EnemyAI e)
        {
            if (Ready(ref nextChuckle, 1.5f)) ((FlowerSnakeEnemy)e).MakeChuckleClientRpc();
        }

        private static void Flap(FlowerSnakeEnemy s, bool on)
        {
            // Set locally, then sent by RPC. The second argument of the local call is always true
            // here.
            s.SetFlappingLocalClient(on, true);
            s.SetFlappingClientRpc(on);
        }

        // The snake in cling position 4 on the same player, which is the one the lift has to be started on.
        private static FlowerSnakeEnemy Lead(FlowerSnakeEnemy s)
        {
            // The driven snake is its own lead when it holds position 4.
            if (s.clingPosition == 4) return s;
            RoundManager rm = RoundManager.Instance;
            if (rm == null || rm.SpawnedEnemies == null) return null;
            foreach (EnemyAI o in rm.SpawnedEnemies)
            {
                FlowerSnakeEnemy t = o as FlowerSnakeEnemy;
                // Matches snakes on the same clingingToPlayer reference and skips dead ones.
                if (t != null && !t.isEnemyDead && t.clingingToPlayer == s.clingingToPlayer && t.clingPosition == 4) return t;
            }
            return null;
        }

        // Stops the flapping and hands the next flap back to the game's own schedule of four to nine seconds.
        private void StopLift()
        {
            FlowerSnakeEnemy s = liftSnake;
            lifting = false;
            liftSnake = null;
            // lifting is cleared even if the lead has died or let go. Only a lead still holding a
            // player gets its interval reset and its flap turned off.
            if (s == null || s.clingingToPlayer == null) return;
            s.clingingPlayerFlapInterval = 0f;
            s.flapIntervalTimeOffset = UnityEngine.Random.Range(4f, 9f);
            Flap(s, false);
        }

        internal override void Tick(EnemyAI e, bool moving, bool sprinting)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;

            // A snake clinging to a player stops any leap and does not fly.
            if (s.clingingToPlayer != null && s.leaping) s.StopLeapOnLocalClient(false, default(Vector3));
            if (s.clingingToPlayer != null) flying = false;

            // A running lift keeps the lead snake's flap interval raised until the lift no longer holds; otherwise
            // a lead snake's own is kept at zero.
            if (lifting)
            {
                // The lift ends when the driven snake lets go, or the lead dies, moves to another
                // player or leaves position 4. In that case StopLift ends it, turning off the flap of
                // a lead that still clings.
                if (s.clingingToPlayer == null || liftSnake == null || liftSnake.isEnemyDead || liftSnake.clingingToPlayer != s.clingingToPlayer || liftSnake.clingPosition != 4) StopLift();
                else liftSnake.clingingPlayerFlapInterval = 1f;
            }
            else if (s.clingingToPlayer != null && s.clingPosition == 4) s.clingingPlayerFlapInterval = 0f;
        }

        private static void LetGo(FlowerSnakeEnemy s)
        {
            s.StopClingingOnLocalClient(true);
            s.StopClingingClientRpc(-1);
        }

        private void Settle(FlowerSnakeEnemy s)
        {
            // StopLift runs first, so a lift this driver started gets its flap turned off.
            if (lifting) StopLift();
            flying = false;
        }

        // Not removed mid leap, and a held player is let go of first.
        internal override bool ReadyToRemove(EnemyAI e) { return !((FlowerSnakeEnemy)e).leaping; }
        internal override void BeforeRemove(EnemyAI e)
        {
            FlowerSnakeEnemy s = (FlowerSnakeEnemy)e;
            // Settle comes before LetGo. StopLift only turns the flap off while the lead still
            // clings, which matters when the driven snake is the lead.
            Settle(s);
            if (s.clingingToPlayer != null) LetGo(s);
        }

        /// <summary>
        /// A clinging snake stays on its player when handed back. Only the lift and flight end.
        /// </summary>
        internal override void OnGiveBack(EnemyAI e) { Settle((FlowerSnakeEnemy)e); }
    }
}
