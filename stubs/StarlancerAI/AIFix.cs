// Stand-in for the AI-fix mod: it keeps its own lists of the enemies the game spawns, one per side
// (inside, outside, daytime, weeds), which it counts toward the moon's power. A Harmony postfix on
// RoundManager.SpawnEnemyGameObject puts each spawned enemy into the list for its side as it arrives.
// The host loads it as a plug-in (Plugin), or calls AIFix.Install().
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Unity.Netcode;
namespace StarlancerAIFix.Patches
{
    public static class AIFix
    {
        public static List<EnemyAI> insideSpawnedEnemies = new List<EnemyAI>();
        public static List<EnemyAI> outsideSpawnedEnemies = new List<EnemyAI>();
        public static List<EnemyAI> daytimeSpawnedEnemies = new List<EnemyAI>();
        public static List<EnemyAI> weedSpawnedEnemies = new List<EnemyAI>();
        static Harmony harmony;

        public static void Install()
        {
            if (harmony != null) return;
            harmony = new Harmony("StarlancerAIFix");
            harmony.Patch(AccessTools.Method(typeof(RoundManager), nameof(RoundManager.SpawnEnemyGameObject)),
                postfix: new HarmonyMethod(typeof(AIFix), nameof(AfterSpawn)));
        }

        static void AfterSpawn(RoundManager __instance, NetworkObjectReference __result, EnemyType enemyType)
        {
            NetworkObject no;
            if (!__result.TryGet(out no) || no == null) return;
            var e = no.GetComponentInChildren<EnemyAI>();
            if (e == null) return;
            var type = e.enemyType != null ? e.enemyType : enemyType;
            List<EnemyAI> list = insideSpawnedEnemies;
            if (IsWeed(__instance, type)) list = weedSpawnedEnemies;
            else if (type != null && type.isDaytimeEnemy) list = daytimeSpawnedEnemies;
            else if (type != null && type.isOutsideEnemy) list = outsideSpawnedEnemies;
            // Enemies of an earlier moon are gone (destroyed ones compare equal to null).
            list.RemoveAll(x => x == null);
            list.Add(e);
        }

        static bool IsWeed(RoundManager rm, EnemyType type)
        {
            if (type == null || rm.WeedEnemies == null) return false;
            foreach (var w in rm.WeedEnemies) if (w != null && w.enemyType == type) return true;
            return false;
        }
    }
}
namespace StarlancerAIFix
{
    [BepInPlugin("StarlancerAIFix", "Starlancer AI Fix", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        void Awake() { Patches.AIFix.Install(); }
    }
}
