/*
 * Keeps one enemy under the host's control. Take pauses its AI through Harmony prefixes, stops its
 * NavMeshAgent from moving the body and asks the server to make the host its owner. Follow then
 * runs each frame: it moves the enemy to the rig's feet, turns it, ticks the Driver and sends its
 * position. The static Current is the one piece of shared state that every prefix checks, so the
 * patches only affect the driven enemy, plus Arriving while it spawns. GiveToAI restores what Grab
 * saved, and TakeBack grabs it again. TryRemove, SetFree, Abandon and Drop end the possession and
 * clear Current, and Despawn refunds power only for enemies recorded by Made.
 */
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace ControlCompanyReloaded
{
    /// The enemy the host currently drives, and the patches that keep the
    /// game's own AI, ownership and collisions out of the way while driving.
    internal sealed class Possession
    {
        /// <summary>
        /// Labels every patch and every log line made here.
        /// </summary>
        internal const string Part = "Enemy control";

        /// <summary>
        /// At most one possession exists at a time; every path that ends it sets this back to null.
        /// </summary>
        internal static Possession Current;
        internal readonly EnemyAI Enemy;
        internal readonly Driver Driver;
        internal readonly string Title;
        /// <summary>
        /// Decides the ending: Abandon and Drop remove a spawned enemy but hand any other enemy
        /// back to its AI.
        /// </summary>
        internal readonly bool Spawned;

        /// <summary>
        /// Heading kept apart from the transform, so that Follow can ease it toward the rig's yaw
        /// instead of snapping.
        /// </summary>
        float yaw;
        /// <summary>
        /// Counts down to the next position send.
        /// </summary>
        float syncTimer;
        /// <summary>
        /// Where Follow last put the enemy; a later jump away from it means something else moved
        /// the enemy.
        /// </summary>
        Vector3 lastPlaced;
        bool placedOnce;
        /// <summary>
        /// Each success is logged only once per possession.
        /// </summary>
        bool saidMoved;
        bool saidSynced;

        /// An enemy that is being spawned for the host and must not change
        /// owner or leave before it is taken.
        internal static EnemyAI Arriving;

        /// <summary>
        /// Last frame's Lent value, so that Follow reacts only when a player picks the enemy up or
        /// lets it go.
        /// </summary>
        bool wasLent;
        /// <summary>
        /// Snapshot taken by Grab and restored by GiveToAI.
        /// </summary>
        bool hadDestination;
        bool hadChase;
        int stateWhenTaken;
        /// <summary>
        /// Ownership retries so far; ownerCheckAt is the next retry time, and -1 means no check is
        /// pending.
        /// </summary>
        int ownerAsks;
        /// <summary>
        /// Static, so the notice is logged once for the whole session, not once per possession.
        /// </summary>
        static bool saidOwnBody;
        /// <summary>
        /// Stays -1 until the first Grab; GiveToAI restores the threshold only when it is 0 or
        /// more.
        /// </summary>
        float ownThreshold = -1f;
        float ownerCheckAt = -1f;

        /// <summary>
        /// Enemies spawned by this mod this round; only these get their power level refunded on
        /// Despawn.
        /// </summary>
        static readonly HashSet<EnemyAI> made = new HashSet<EnemyAI>();
        /// <summary>
        /// Agents let go while disabled or off the navmesh; Settle restarts them later.
        /// </summary>
        static readonly List<NavMeshAgent> released = new List<NavMeshAgent>();

        Possession(EnemyAI enemy, Driver driver, string title, bool spawned)
        {
            Enemy = enemy;
            Driver = driver;
            Title = title;
            Spawned = spawned;
            yaw = enemy.transform.eulerAngles.y;
        }

        /// Notes an enemy this mod spawned, so removing it gives its power back.
        internal static void Made(EnemyAI e)
        {
            if (e == null) return;
            // A HashSet, so recording the same enemy twice does no harm.
            made.Add(e);
            Compat.LeaveOut(e);
        }

        internal static void ForgetRound()
        {
            // After this, enemies spawned earlier get no power refund when they are despawned.
            made.Clear();
        }

        internal bool OnAI { get; private set; }
        internal static bool Ready { get; private set; }
        internal float Yaw { get { return yaw; } }

        internal bool Alive
        {
            get { return Enemy != null && !Enemy.isEnemyDead; }
        }

        internal static bool Driving(EnemyAI e)
        {
            // False once the enemy is handed to its AI, even though it is still Current.
            return Current != null && Current.Enemy == e && !Current.OnAI;
        }

        /// Inside while it belongs outside, or the other way round.
        internal bool OffSide
        {
            get
            {
                // Compares where the enemy is now with where its type belongs; a missing enemyType
                // counts as on the right side.
                return Enemy != null && Enemy.enemyType != null
                    && Enemy.isOutside != Enemy.enemyType.isOutsideEnemy;
            }
        }

        /// Held by a player, who owns it until they let go.
        internal bool Lent
        {
            get
            {
                if (Enemy == null) return false;
                // An exception from the driver's check counts as not held.
                try { return Driver.InPlayersHands(Enemy); }
                catch (Exception) { return false; }
            }
        }

        static bool Held(EnemyAI e)
        {
            // Ownership stays with the host while it is driven, and also while it is on its AI but
            // on the wrong side; never while a player holds it.
            return Current != null && Current.Enemy == e
                && (!Current.OnAI || Current.OffSide) && !Current.Lent;
        }

        static ulong HostId
        {
            get
            {
                // Without a NetworkManager this falls back to client id 0.
                return NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : 0ul;
            }
        }

        internal static void Start()
        {
            // Each handler below is a bool prefix: returning false skips the game's method.
            Hooks.Patch(Part, typeof(EnemyAI), "ChangeOwnershipOfEnemy", new Type[] { typeof(ulong) },
                Hooks.Method(typeof(Possession), nameof(KeepWithHost)), null);
            Hooks.Patch(Part, typeof(EnemyAI), "ChangeEnemyOwnerServerRpc", new Type[] { typeof(ulong) },
                Hooks.Method(typeof(Possession), nameof(KeepWithHost)), null);
            Hooks.Patch(Part, typeof(NetworkObject), "ChangeOwnership", new Type[] { typeof(ulong) },
                Hooks.Method(typeof(Possession), nameof(KeepObjectWithHost)), null);
            Hooks.Patch(Part, typeof(EnemyAI), "DoAIInterval", Type.EmptyTypes,
                Hooks.Method(typeof(Possession), nameof(SkipAI)), null);
            Hooks.Patch(Part, typeof(EnemyAI), "CheckTimeOfDayToLeave", Type.EmptyTypes,
                Hooks.Method(typeof(Possession), nameof(StayForTheDay)), null);
            Hooks.Patch(Part, typeof(EnemyAI), "MeetsStandardPlayerCollisionConditions",
                new Type[] { typeof(Collider), typeof(bool), typeof(bool) },
                Hooks.Method(typeof(Possession), nameof(NotOwnBody)), null);
            Hooks.Patch(Part, typeof(SandWormAI), "OnCollideWithPlayer", new Type[] { typeof(Collider) },
                Hooks.Method(typeof(Possession), nameof(NoTouch)), null);
            Hooks.Patch(Part, typeof(LassoManAI), "OnCollideWithPlayer", new Type[] { typeof(Collider) },
                Hooks.Method(typeof(Possession), nameof(NoTouch)), null);
            Hooks.Patch(Part, typeof(PlayerControllerB), "HasLineOfSightToPosition",
                new Type[] { typeof(Vector3), typeof(float), typeof(int), typeof(float), typeof(int) },
                Hooks.Method(typeof(Possession), nameof(BodyDoesntWatch)), null);
            // Set only after every patch call has returned.
            Ready = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool KeepWithHost(EnemyAI __instance, ulong __0)
        {
            // A transfer to the host is always allowed; a transfer to anyone else is blocked for
            // the arriving enemy and for a held one.
            if (__0 == HostId) return true;
            if (__instance == Arriving) return false;
            return !Held(__instance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool KeepObjectWithHost(NetworkObject __instance, ulong __0)
        {
            if (Current == null || Current.Enemy == null || __0 == HostId) return true;
            // Blocks other owners only for the network object of the held enemy; every other
            // object changes owner normally.
            return !(Current.Enemy.NetworkObject == __instance && Held(Current.Enemy));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool SkipAI(EnemyAI __instance)
        {
            // AI intervals stop only while the enemy is driven and the driver asks for a pause;
            // with Pause false, the enemy's own AI keeps running under the host's movement.
            return !(Driving(__instance) && Current.Driver.Pause);
        }

        /// Enemies that override DoAIInterval need the pause on their own method.
        static void PausePatchFor(Type type)
        {
            // A prefix on EnemyAI.DoAIInterval does not run when a subclass override skips the
            // base call, so the override gets its own prefix; Hooks.Has stops the same type being
            // patched twice across takes.
            MethodInfo own = AccessTools.Method(type, "DoAIInterval", Type.EmptyTypes);
            MethodInfo skip = AccessTools.Method(typeof(Possession), nameof(SkipAI));
            if (own == null || own.DeclaringType == typeof(EnemyAI) || Hooks.Has(own, skip)) return;
            Hooks.Patch(Part, own, new HarmonyMethod(skip), null);
        }

        internal static Possession Take(EnemyAI enemy, string title, bool spawned)
        {
            Driver driver = Drivers.For(enemy);
            try
            {
                // A failed pause patch is only logged, and the take goes on with the AI still
                // active.
                PausePatchFor(enemy.GetType());
            }
            catch (Exception x)
            {
                Check.Problem(Part, "couldn't pause the AI of " + enemy.GetType().Name
                    + " (it keeps deciding for itself): " + x.Message);
            }
            Possession p = new Possession(enemy, driver, title, spawned);
            // Set before Grab, so the ownership prefixes already protect this enemy when Grab asks
            // for it.
            Current = p;
            try
            {
                p.Grab();
            }
            catch
            {
                // If Grab throws, the possession is cleared and the agent released before the
                // exception reaches the caller.
                Current = null;
                try { p.FreeAgent(); }
                catch (Exception) { }
                throw;
            }
            Check.Info(Part, "took control of " + title + " (" + enemy.GetType().Name
                + ", driver " + driver.GetType().Name + ")");
            return p;
        }

        void Grab()
        {
            OnAI = false;
            placedOnce = false;
            wasLent = false;
            // Saved so that GiveToAI can resume what the AI was doing.
            hadDestination = Enemy.moveTowardsDestination;
            hadChase = Enemy.movingTowardsTargetPlayer;
            stateWhenTaken = Enemy.currentBehaviourStateIndex;
            ownThreshold = Enemy.updatePositionThreshold;
            // Capped at 0.2 while driven: an original 1.0 becomes 0.2, and an original 0.1 stays
            // 0.1; GiveToAI puts the original back.
            Enemy.updatePositionThreshold = Mathf.Min(ownThreshold, 0.2f);
            TakeOwnership();
            HoldAgent();
            try
            {
                // A driver failure is logged, but the take still counts as done.
                Driver.OnTake(Enemy);
            }
            catch (Exception x)
            {
                Check.Problem(Driver.GetType().Name, "taking control: " + x);
            }
            // Read again because OnTake may have turned the enemy.
            yaw = Enemy.transform.eulerAngles.y;
        }

        void TakeOwnership()
        {
            // While a player holds the enemy, nothing is requested and no check is scheduled.
            ownerCheckAt = -1f;
            ownerAsks = 0;
            if (Lent) return;
            ulong host = HostId;
            if (Enemy.NetworkObject != null && Enemy.NetworkObject.OwnerClientId != host)
                Enemy.ChangeEnemyOwnerServerRpc(host);
            // The first check runs one second later, even when the host already owned it.
            ownerCheckAt = Time.time + 1f;
            ownerAsks = 0;
        }

        /// Asks again a few times, a second apart, until the host owns it.
        void CheckOwnership()
        {
            // Called every frame from Follow; returns at once until a check is due.
            if (ownerCheckAt < 0f || Time.time < ownerCheckAt || Enemy.NetworkObject == null) return;
            ulong host = HostId;
            if (Enemy.NetworkObject.OwnerClientId == host)
            {
                ownerCheckAt = -1f;
                Check.Ok(Part, "the host owns the controlled enemy");
                return;
            }
            // Three retries: asked at the take, then at +1, +2 and +3 seconds; at +4 ownerAsks is
            // 3, so it stops and logs the problem.
            if (ownerAsks++ < 3)
            {
                Enemy.ChangeEnemyOwnerServerRpc(host);
                ownerCheckAt = Time.time + 1f;
                return;
            }
            ownerCheckAt = -1f;
            Check.Problem(Part, "couldn't make the host own " + Title + " (owner "
                + Enemy.NetworkObject.OwnerClientId + "): its attacks may not reach the others");
        }

        void HoldAgent()
        {
            NavMeshAgent agent = Enemy.agent;
            // A disabled or missing agent is left as it is.
            if (agent == null || !agent.enabled) return;
            agent.updatePosition = false;
            agent.updateRotation = false;
            // isStopped and ResetPath are only valid while the agent is on a navmesh.
            if (agent.isOnNavMesh)
            {
                agent.isStopped = true;
                agent.ResetPath();
            }
        }

        void FreeAgent()
        {
            NavMeshAgent agent = Enemy.agent;
            if (agent == null) return;
            Vector3 here = Enemy.transform.position;
            agent.updatePosition = true;
            agent.updateRotation = true;
            // A disabled agent cannot be warped, so it is queued for Settle.
            if (!agent.enabled)
            {
                released.Add(agent);
                return;
            }
            RoundManager round = RoundManager.Instance;
            Vector3 to = here;
            if (round != null)
            {
                // Looks for the navmesh within 5 units of the body; failing that, casts down up to
                // 300 units and looks within 10 units of the ground it hits.
                to = round.GetNavMeshPosition(here, default(NavMeshHit), 5f, -1);
                RaycastHit ground;
                if (!round.GotNavMeshPositionResult
                    && Physics.Raycast(here, Vector3.down, out ground, 300f,
                        Game.Mask(new string[] { "Default", "Room", "Colliders", "Terrain", "MiscLevelGeometry" }),
                        QueryTriggerInteraction.Ignore))
                    to = round.GetNavMeshPosition(ground.point, default(NavMeshHit), 10f, -1);
            }
            // If both searches failed but the agent is still on a navmesh, it goes back to its own
            // nextPosition.
            if (round != null && !round.GotNavMeshPositionResult && agent.isOnNavMesh)
                to = agent.nextPosition;
            agent.Warp(to);
            // An agent still off the navmesh after the warp waits in released.
            if (agent.isOnNavMesh)
                agent.isStopped = false;
            else
                released.Add(agent);
        }

        /// Restarts the agents that were let go before they were on a navmesh.
        internal static void Settle()
        {
            // Walks backwards, so RemoveAt does not skip the next entry.
            for (int i = released.Count - 1; i >= 0; i--)
            {
                NavMeshAgent agent = released[i];
                // An agent that is being driven again belongs to the new Grab and is dropped from
                // the queue without being restarted.
                bool drivenAgain = Current != null && !Current.OnAI && Current.Enemy != null
                    && Current.Enemy.agent == agent;
                if (agent == null || drivenAgain)
                {
                    released.RemoveAt(i);
                }
                else
                {
                    // Still disabled or off the navmesh: it stays queued for a later call.
                    if (!agent.enabled || !agent.isOnNavMesh) continue;
                    agent.isStopped = false;
                    released.RemoveAt(i);
                }
            }
        }

        internal void GiveToAI()
        {
            if (OnAI || Enemy == null) return;
            try
            {
                // The driver is told first, then the saved AI flags are restored, then the agent
                // is released.
                Driver.OnGiveBack(Enemy);
            }
            catch (Exception x)
            {
                Check.Problem(Driver.GetType().Name, "handing to the AI: " + x);
            }
            if (hadDestination)
                Enemy.moveTowardsDestination = true;
            Enemy.prevDestination = Vector3.zero;
            PlayerControllerB target = Enemy.targetPlayer;
            // The chase resumes only if the behaviour state has not changed since the take and the
            // target is still a live, controlled player.
            if (hadChase && Enemy.currentBehaviourStateIndex == stateWhenTaken && target != null
                && target.isPlayerControlled && !target.isPlayerDead)
                Enemy.movingTowardsTargetPlayer = true;
            if (ownThreshold >= 0f)
                Enemy.updatePositionThreshold = ownThreshold;
            // Setting this first makes Driving false, so the pause and collision prefixes stop
            // applying.
            OnAI = true;
            FreeAgent();
            // While a player holds it, that player keeps ownership.
            if (!Lent)
                ResetClientsOwnership();
            Check.Info(Part, "handed " + Title + " to its AI");
        }

        internal void TakeBack()
        {
            if (!OnAI || Enemy == null) return;
            // Grab takes a fresh snapshot of what the AI was doing.
            Grab();
            Check.Info(Part, "took " + Title + " back from its AI");
        }

        void ResetClientsOwnership()
        {
            try
            {
                PlayerControllerB local = Game.Local;
                if (local != null && Enemy.IsSpawned)
                    Enemy.ChangeEnemyOwnerClientRpc((int)local.playerClientId);
            }
            catch (Exception x)
            {
                Check.Problem(Part, "resetting the ownership bookkeeping: " + x.Message);
            }
        }

        /// <summary>
        /// Returns true once the possession has ended; it returns false with refused set when the
        /// driver refuses, or with refused null when the driver is not ready yet.
        /// </summary>
        internal bool TryRemove(bool force, bool despawn, out string refused)
        {
            refused = null;
            if (Enemy == null)
            {
                Current = null;
                return true;
            }
            // Without despawn, a live enemy is handed to its AI and stays in the round.
            if (!despawn && Alive)
            {
                if (!OnAI) GiveToAI();
                Check.Info(Part, "left " + Title + " in the round, with its AI");
                Current = null;
                return true;
            }
            // force skips both of the driver's objections.
            if (!force && Alive)
            {
                refused = Driver.RefuseRemove(Enemy);
                if (refused != null) return false;
                if (!Driver.ReadyToRemove(Enemy)) return false;
            }
            try
            {
                if (Alive) Driver.BeforeRemove(Enemy);
            }
            catch (Exception x)
            {
                Check.Problem(Driver.GetType().Name, "before removing: " + x);
            }
            // Only a live, network-spawned enemy is despawned; a dead one, or one that is not
            // spawned, is only marked as on its AI and has its ownership reset.
            if (Alive && Enemy.NetworkObject != null && Enemy.NetworkObject.IsSpawned && RoundManager.Instance != null)
            {
                Despawn(Enemy);
                Check.Info(Part, "removed " + Title + (Spawned ? string.Empty : " (cheat: it wasn't one of ours)"));
            }
            else if (Enemy != null)
            {
                OnAI = true;
                ResetClientsOwnership();
            }
            Current = null;
            return true;
        }

        /// Returns why it can't be set free, or null once it is.
        internal string SetFree()
        {
            if (Enemy == null)
            {
                Current = null;
                return null;
            }
            // Nothing is changed on refusal, so Current stays set.
            if (!Alive) return "It's dead";
            if (OffSide) return "It can't stay on this side";
            if (!OnAI) GiveToAI();
            Check.Info(Part, "set " + Title + " free: it stays in the round with its AI");
            Current = null;
            return null;
        }

        /// Despawns it; one of ours gives its power level back to the round.
        internal static void Despawn(EnemyAI e)
        {
            RoundManager round = RoundManager.Instance;
            // Does nothing unless the round exists and the enemy is spawned on the network.
            if (round == null || e == null || e.NetworkObject == null || !e.NetworkObject.IsSpawned) return;
            bool ours = made.Remove(e);
            if (ours) Compat.LeaveOut(e);
            // The flag as it was before despawning is restored afterwards, but only for our own
            // enemies.
            bool couldNotSpawn = round.cannotSpawnMoreInsideEnemies;
            if (ours && e.enemyType != null)
            {
                // The power goes back to the pool of the enemy's kind: an inside enemy with power
                // 1 lowers the used currentEnemyPower from 6 to 5.
                float power = e.enemyType.PowerLevel;
                if (e.enemyType.isOutsideEnemy)
                    round.currentOutsideEnemyPower -= power;
                else if (e.enemyType.isDaytimeEnemy)
                    round.currentDaytimeEnemyPower -= power;
                else
                    round.currentEnemyPower -= power;
            }
            // Set for every enemy, so an enemy that was not ours has its flag set but gets no
            // refund.
            e.removedPowerLevel = true;
            round.DespawnEnemyOnServer(e.NetworkObject);
            if (ours) round.cannotSpawnMoreInsideEnemies = couldNotSpawn;
        }

        internal static void Abandon()
        {
            Possession p = Current;
            if (p == null) return;
            // An enemy spawned for the host is removed; any other enemy is handed back to its AI.
            if (p.Spawned)
            {
                Drop();
                return;
            }
            try
            {
                p.GiveToAI();
            }
            catch (Exception x)
            {
                Check.Problem(Part, "handing it back after a failed take-over: " + x.Message);
            }
            // Cleared even if the handover failed.
            Current = null;
        }

        internal static void Drop()
        {
            if (Current == null) return;
            try
            {
                string refused;
                // Forced, so the driver cannot refuse; it despawns only enemies that were spawned
                // for the host.
                Current.TryRemove(true, Current.Spawned, out refused);
            }
            catch (Exception x)
            {
                Check.Problem(Part, "letting go at the end of the round: " + x.Message);
            }
            Current = null;
        }

        internal bool MayMove
        {
            get { return !OnAI && Alive && SafeCanMove(); }
        }

        bool SafeCanMove()
        {
            try
            {
                return Driver.CanMove(Enemy);
            }
            catch (Exception x)
            {
                Check.Problem(Driver.GetType().Name, "CanMove: " + x);
                // A failing CanMove counts as able to move.
                return true;
            }
        }

        /// Moves the enemy with the rig (or the rig with the enemy) each frame.
        internal void Follow(Rig rig, bool moving, bool sprinting, bool aiming, bool freeLook)
        {
            if (Enemy == null) return;
            // On its AI or dead, the rig only follows the body.
            if (OnAI || !Alive)
            {
                rig.Track(Enemy.transform.position);
                return;
            }
            bool lent = Lent;
            // Reacts only on the frame when the held state changes.
            if (lent != wasLent)
            {
                wasLent = lent;
                if (lent)
                {
                    Check.Info(Part, Title + " is in a player's hands: theirs until they let go");
                }
                else
                {
                    PlayerControllerB local = Game.Local;
                    // On release, this client's record of the owner is set to the local player
                    // before the host asks for ownership again.
                    if (local != null)
                        Enemy.currentOwnershipOnThisClient = (int)local.playerClientId;
                    TakeOwnership();
                    Check.Info(Part, Title + " was let go: back with the host");
                }
            }
            // While held, the enemy is not moved or turned; the driver still ticks.
            if (lent)
            {
                rig.Track(Enemy.transform.position);
                if (!Enemy.IsOwner)
                    Check.Ok(Part, "a player holding the driven enemy owns it while holding it, as in the game");
                try
                {
                    Driver.Tick(Enemy, moving, sprinting);
                }
                catch (Exception x)
                {
                    Check.Problem(Driver.GetType().Name, "Tick: " + x);
                }
                return;
            }
            // Applied every frame, so the agent does not start moving the body again.
            HoldAgent();
            CheckOwnership();
            bool canMove = SafeCanMove();
            bool canTurn;
            try
            {
                canTurn = Driver.CanTurn(Enemy);
            }
            catch (Exception)
            {
                // If CanTurn throws, turning follows whatever CanMove said.
                canTurn = canMove;
            }
            if (canMove && placedOnce)
            {
                // 9 is 3 units squared: if the body is more than 3 units from where it was last
                // put, 4 units away for example (16 > 9), the rig jumps to the body instead of
                // pulling it back.
                if ((Enemy.transform.position - lastPlaced).sqrMagnitude > 9f)
                    rig.Teleport(Enemy.transform.position);
            }
            if (canMove)
            {
                Enemy.transform.position = rig.Feet;
                NavMeshAgent agent = Enemy.agent;
                // Keeps the agent's own position with the body while it is held.
                if (agent != null && agent.enabled && agent.isOnNavMesh)
                    agent.nextPosition = rig.Feet;
                if (moving && !saidMoved)
                {
                    saidMoved = true;
                    Check.Ok(Part, "moved " + Title + " with the player's keys");
                }
            }
            else
            {
                // A body that cannot move drags the rig with it.
                rig.Track(Enemy.transform.position);
            }
            lastPlaced = Enemy.transform.position;
            placedOnce = true;
            if (canTurn && !freeLook)
            {
                // Eases toward the rig's yaw only while moving or aiming: a TurnSpeed of 180 over
                // a 0.02-second frame turns at most 3.6 degrees.
                if (moving || aiming)
                    yaw = Mathf.MoveTowardsAngle(yaw, rig.Yaw, Driver.TurnSpeed * Time.deltaTime);
            }
            if (canTurn)
                Enemy.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            else
                yaw = Enemy.transform.eulerAngles.y;
            Enemy.enemySwimTimer = 0f;
            try
            {
                Driver.Tick(Enemy, moving, sprinting);
            }
            catch (Exception x)
            {
                Check.Problem(Driver.GetType().Name, "Tick: " + x);
            }
            syncTimer -= Time.deltaTime;
            // Sends at most every 0.1 seconds; during a special animation the timer stays at or
            // below zero, so it sends on the first frame after the animation ends.
            if (syncTimer <= 0f && !Enemy.inSpecialAnimation)
            {
                syncTimer = 0.1f;
                try
                {
                    Driver.SendPosition(Enemy);
                }
                catch (Exception x)
                {
                    Check.Problem(Driver.GetType().Name, "SendPosition: " + x);
                }
                if (moving && !saidSynced)
                {
                    saidSynced = true;
                    Check.Ok(Part, "sent " + Title + "'s position to the other players");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool StayForTheDay(EnemyAI __instance)
        {
            // The driven enemy and the arriving one never run the leave-for-the-day check.
            return !Driving(__instance) && __instance != Arriving;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool NotOwnBody(EnemyAI __instance, Collider __0, ref PlayerControllerB __result)
        {
            // While driven, every collision check returns no player, not only the check against
            // the host's own body.
            if (!Driving(__instance)) return true;
            __result = null;
            if (!saidOwnBody && __0 != null && Game.Local != null && __0.gameObject == Game.Local.gameObject)
            {
                saidOwnBody = true;
                Check.Ok(Part, "the driven enemy touched the host's own body and left it alone");
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool NoTouch(EnemyAI __instance)
        {
            // These two enemies ignore all player collisions while driven.
            return !Driving(__instance);
        }

        /// The host's own body, left behind while driving, doesn't see what
        /// is right at the driven enemy.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool BodyDoesntWatch(PlayerControllerB __instance, Vector3 __0, ref bool __result)
        {
            Possession p = Current;
            // Only the local player's sight is affected, and only within 4 units of the enemy (16
            // is 4 squared).
            if (p == null || p.OnAI || p.Enemy == null || __instance != Game.Local) return true;
            if ((__0 - p.Enemy.transform.position).sqrMagnitude > 16f) return true;
            __result = false;
            return false;
        }

        internal void Face(Vector3 dir)
        {
            // Uses only the horizontal part; a direction shorter than 0.1 leaves the heading
            // unchanged.
            dir.y = 0f;
            if (Enemy == null || dir.sqrMagnitude < 0.01f) return;
            yaw = Quaternion.LookRotation(dir).eulerAngles.y;
            Enemy.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        internal float SpeedNow(bool sprint)
        {
            // If the driver throws, its plain Run or Walk value is used.
            try { return Driver.Speed(Enemy, sprint); }
            catch (Exception) { return sprint ? Driver.Run : Driver.Walk; }
        }

        internal float AccelNow()
        {
            // If the driver throws, the acceleration is 0.
            try { return Driver.Acceleration(Enemy); }
            catch (Exception) { return 0f; }
        }
    }
}
