/*
 * Keeps one driver per enemy class, built once in the static constructor, and picks the most
 * specific one for an enemy by walking its class chain up to EnemyAI, with the generic driver as
 * fallback. Start applies each registered driver's extra patches, and undoes a driver's patches if
 * any of them fail. The WhyNot methods tell whether a type can be spawned now or an enemy can be
 * taken; a driver's exception is logged and then answered as null.
 */
using System;
using System.Collections.Generic;
using DunGen;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ControlCompanyReloaded
{
    /// One [Driver] per kind of enemy, the [GenericDriver] for everything without its own.
    internal static class Drivers
    {
        internal const string Part = "Enemies";

        private static readonly Driver[] all;
        private static readonly Dictionary<Type, Driver> byType;
        private static readonly GenericDriver generic = new GenericDriver();

        static Drivers()
        {
            all = new Driver[]
            {
                new BrackenDriver(), new ThumperDriver(), new CoilHeadDriver(), new JesterDriver(), new NutcrackerDriver(),
                new HoardingBugDriver(), new SnareFleaDriver(), new HygrodereDriver(), new EyelessDogDriver(),
                new ForestKeeperDriver(), new OldBirdDriver(), new EarthLeviathanDriver(), new BaboonHawkDriver(),
                new ManticoilDriver(), new CircuitBeesDriver(), new RoamingLocustsDriver(), new MaskedDriver(),
                new ButlerDriver(), new MaskHornetsDriver(), new ManeaterDriver(), new BarberDriver(), new TulipSnakeDriver(),
                new SporeLizardDriver(), new BunkerSpiderDriver(), new KidnapperFoxDriver(), new GiantSapsuckerDriver(), new PumaDriver(),
                new StingrayDriver(), new CadaverBloomDriver(), new LassoManDriver(), new GhostGirlDriver(), new CadaverGrowthDriver()
            };

            byType = new Dictionary<Type, Driver>();
            foreach (var d in all)
            {
                // Reading Target can throw when the enemy class can't be loaded; that driver is
                // then left out of byType, so it is never chosen or patched. With two drivers for
                // one class, the later one replaces the earlier.
                try { byType[d.Target] = d; }
                catch (Exception ex) { Check.Problem(d.Part, "its enemy class isn't in this game version, left out: " + ex.Message); }
            }
        }

        internal static void Start()
        {
            int withPatches = 0;
            foreach (var d in all)
            {
                // Skips drivers left out by the constructor.
                if (!byType.ContainsValue(d)) continue;
                // Counts only drivers whose Patch finished without an exception.
                try { d.Patch(); withPatches++; }
                catch (Exception ex)
                {
                    // Removes the patches this driver had already made before it failed.
                    int undone = Hooks.Undo(d.Part);
                    Check.Problem(d.Part, "its extra patches failed (" + undone + " taken out), so its own AI may fight the player at times: " + ex.Message);
                }
            }
            // The total includes drivers left out by the constructor.
            Check.Info(Part, all.Length + " enemy drivers, " + withPatches + " with all their patches");
        }

        internal static Driver For(EnemyAI enemy)
        {
            // Walks from the enemy's own class up through its base classes, stopping before
            // EnemyAI, so the driver for the most specific class wins.
            for (var t = enemy.GetType(); t != null && t != typeof(EnemyAI); t = t.BaseType)
                if (byType.TryGetValue(t, out var d)) return d;
            return generic;
        }

        private static Driver For(EnemyType type)
        {
            if (type == null || type.enemyPrefab == null) return generic;
            // Searches the prefab's children as well, inactive ones included.
            var e = type.enemyPrefab.GetComponentInChildren<EnemyAI>(true);
            return e != null ? For(e) : generic;
        }

        /// Why this enemy type can't be driven at all, or null.
        internal static string WhyNotSpawn(EnemyType type)
        {
            if (type == null || type.enemyPrefab == null) return "has no prefab";
            return For(type).WhyNotSpawn;
        }

        /// Why this enemy type isn't here now, or null.
        internal static string WhyNotSpawnNow(EnemyType type)
        {
            if (type == null) return null;
            // Daytime enemies leave with the day.
            var t = TimeOfDay.Instance;
            // A daytime outside enemy is gone once the day passes its leaving point, for example
            // 0.6 of the day against a leaving time of 0.5.
            if (type.isDaytimeEnemy && type.isOutsideEnemy && t != null && t.timeHasStarted && t.normalizedTimeOfDay > type.normalizedTimeInDayToLeave)
                return "gone for the day";
            // A failing driver is logged and counts as no reason.
            try { return For(type).WhyNotSpawnNow(); }
            catch (Exception ex) { Check.Problem(For(type).Part, "WhyNotSpawnNow: " + ex.Message); return null; }
        }

        /// Why this enemy can't be driven right now, or null.
        internal static string WhyNotTake(EnemyAI enemy)
        {
            if (enemy == null || enemy.isEnemyDead) return "dead";
            // Only one enemy can be controlled at a time.
            if (Possession.Current != null) return "already controlling one";
            try
            {
                // Exceptions from the driver are logged and treated as no reason.
                return For(enemy).WhyNotTake(enemy);
            }
            catch (Exception ex) { Check.Problem(For(enemy).Part, "WhyNotTake: " + ex.Message); return null; }
        }
    }
}
