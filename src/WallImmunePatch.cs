/*
 * Wraps Thing.TakeDamage so that a weak hit on any Building is reversed after it lands. The prefix
 * records hit points before damage. The postfix sorts the damage as mining or not, picks a limit,
 * and restores the saved hit points when the hit's amount is within it. Walls, doors, columns and
 * fences get a fixed limit by type or material. Other buildings get a score built from their
 * construction cost. All matching is by substring on defName or label, using case-sensitive
 * Contains.
 */
using HarmonyLib;
using Verse;
using System.Collections.Generic;

namespace WallImmune
{
    [HarmonyPatch(typeof(Thing), nameof(Thing.TakeDamage))]
    public static class WallImmunePatch
    {
        /// <summary>
        /// A hit counts as mining when its DamageDef's defName or lowercased label contains one of
        /// the listed fragments; a hit with no Def is treated as ordinary.
        /// </summary>
        public static bool IsMiningDamage(DamageInfo dinfo)
        {
            if (dinfo.Def == null) return false;
            
            string defName = dinfo.Def.defName;
            string label = dinfo.Def.label?.ToLower() ?? "";
            
            if (defName.Contains("Mining") || defName.Contains("Breach") || 
                defName.Contains("Drill") || defName.Contains("Pickaxe") || 
                defName.Contains("Demolish") || label.Contains("挖") || 
                label.Contains("钻") || label.Contains("破墙") || label.Contains("拆除"))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Walls are detected through def.IsWall and the rest by name fragments; any defName
        /// containing "Door" or "Autodoor" counts, so security doors and autodoors fall in here too.
        /// </summary>
        public static bool IsStructuralBuilding(Thing thing)
        {
            string defName = thing.def.defName;
            string label = thing.def.label?.ToLower() ?? "";
            
            if (thing.def.IsWall) return true;
            if (defName.Contains("Door") || defName.Contains("Autodoor")) return true;
            if (defName.Contains("Column") || defName.Contains("Pillar") || 
                label.Contains("柱") || label.Contains("支撑")) return true;
            if (defName.Contains("Fence") || label.Contains("栅栏") || 
                label.Contains("围栏")) return true;
                
            return false;
        }
        
        /// <summary>
        /// The label is not lowercased here and the check is case-sensitive, so "Spaceship" is
        /// tested separately from "Ship".
        /// </summary>
        public static bool IsSpaceshipBuilding(Thing thing)
        {
            string defName = thing.def.defName;
            string label = thing.def.label ?? "";
            
            return defName.Contains("Ship") || defName.Contains("Spaceship") || 
                   defName.Contains("Engine") || defName.Contains("Reactor") || 
                   defName.Contains("舱壁") || label.Contains("逆重") || 
                   label.Contains("飞船") || label.Contains("引擎") || 
                   label.Contains("反应堆") || label.Contains("舱壁");
        }
        
        /// <summary>
        /// The first matching branch wins; a cost item matching none of the names, such as a
        /// component, weighs 0 and adds nothing to the score.
        /// </summary>
        public static float GetMaterialWeight(string stuffName)
        {
            if (stuffName.Contains("Plasteel")) return WallImmuneMain.plasteelWeight;
            if (stuffName.Contains("Uranium")) return WallImmuneMain.uraniumWeight;
            if (stuffName.Contains("Granite") || stuffName.Contains("Sandstone") || 
                stuffName.Contains("Limestone") || stuffName.Contains("Slate") || 
                stuffName.Contains("Marble")) return WallImmuneMain.stoneWeight;
            if (stuffName.Contains("Steel")) return WallImmuneMain.steelWeight;
            if (stuffName.Contains("Wood")) return WallImmuneMain.woodWeight;
            
            return 0f;
        }
        
        /// <summary>
        /// Type checks come before material, so a plasteel security door gets the door limit. A
        /// plain "Door" falls through to its stuff, e.g. steel gives 9, or 25 for mining. A thing
        /// with no stuff gets the "other" limit.
        /// </summary>
        public static int GetStructuralThreshold(Thing thing, bool isMining)
        {
            string stuffName = thing.Stuff?.defName ?? "";
            string defName = thing.def.defName;
            string label = thing.def.label?.ToLower() ?? "";
            
            if (defName.Contains("SecurityDoor")) return isMining ? WallImmuneMain.miningSecurityDoorThreshold : WallImmuneMain.securityDoorThreshold;
            if (defName.Contains("AutoDoor") || defName.Contains("Autodoor")) return isMining ? WallImmuneMain.miningAutodoorThreshold : WallImmuneMain.autodoorThreshold;
            if (defName.Contains("Column") || defName.Contains("Pillar") || label.Contains("柱") || label.Contains("支撑")) return isMining ? WallImmuneMain.miningSupportColumnThreshold : WallImmuneMain.supportColumnThreshold;
            if (defName.Contains("Fence") || label.Contains("栅栏") || label.Contains("围栏")) return isMining ? WallImmuneMain.miningFenceThreshold : WallImmuneMain.fenceThreshold;
            
            if (stuffName.Contains("Plasteel")) return isMining ? WallImmuneMain.miningPlasteelThreshold : WallImmuneMain.plasteelThreshold;
            if (stuffName.Contains("Uranium")) return isMining ? WallImmuneMain.miningUraniumThreshold : WallImmuneMain.uraniumThreshold;
            if (stuffName.Contains("Granite") || stuffName.Contains("Sandstone") || 
                stuffName.Contains("Limestone") || stuffName.Contains("Slate") || 
                stuffName.Contains("Marble")) return isMining ? WallImmuneMain.miningStoneThreshold : WallImmuneMain.stoneThreshold;
            if (stuffName.Contains("Steel")) return isMining ? WallImmuneMain.miningSteelThreshold : WallImmuneMain.steelThreshold;
            if (stuffName.Contains("Wood")) return isMining ? WallImmuneMain.miningWoodThreshold : WallImmuneMain.woodThreshold;
            
            return isMining ? WallImmuneMain.miningOtherThreshold : WallImmuneMain.otherThreshold;
        }
        
        /// <summary>
        /// Builds a new list with the def's fixed costs and, when the thing is made from stuff, the
        /// stuff amount, so the def's own list is never modified.
        /// </summary>
        public static List<ThingDefCountClass> GetCostList(Thing thing)
        {
            var costList = new List<ThingDefCountClass>();
            
            if (thing.def.costList != null)
            {
                foreach (var cost in thing.def.costList)
                {
                    costList.Add(new ThingDefCountClass(cost.thingDef, cost.count));
                }
            }
            
            if (thing.def.costStuffCount > 0 && thing.Stuff != null)
            {
                costList.Add(new ThingDefCountClass(thing.Stuff, thing.def.costStuffCount));
            }
            
            return costList;
        }
        
        /// <summary>
        /// Example: 50 Steel and 2 ComponentIndustrial give 50 × 0.09 = 4.5, minus 2 × 0.5 = 3.5.
        /// The cast makes this 3, which lies within [1, 100]. A mining hit then gives 3 × 2.8 =
        /// 8.4, which becomes 8.
        /// </summary>
        public static int GetProductionThreshold(Thing thing, bool isMining)
        {
            float materialScore = 0f;
            
            var costList = GetCostList(thing);
            
            foreach (var cost in costList)
            {
                materialScore += cost.count * GetMaterialWeight(cost.thingDef.defName);
            }
            
            foreach (var cost in costList)
            {
                string costDefName = cost.thingDef.defName;
                int count = cost.count;
                
                if (costDefName.Contains("Component"))
                {
                    if (costDefName.Contains("Advanced"))
                    {
                        materialScore -= count * WallImmuneMain.advancedComponentPenalty;
                    }
                    else
                    {
                        materialScore -= count * WallImmuneMain.componentPenalty;
                    }
                }
            }
            
            if (IsSpaceshipBuilding(thing))
            {
                materialScore += WallImmuneMain.spaceshipBonus;
            }
            
            // The cast truncates toward zero, so a score of -0.5 becomes 0 and is then raised to
            // minThreshold.
            int threshold = (int)materialScore;
            if (threshold < WallImmuneMain.minThreshold) threshold = WallImmuneMain.minThreshold;
            if (threshold > WallImmuneMain.maxThreshold) threshold = WallImmuneMain.maxThreshold;
            
            // Applied after clamping, so 100 becomes 280 for mining.
            if (isMining) threshold = (int)(threshold * WallImmuneMain.miningMultiplier);
            
            return threshold;
        }
        
        public static int GetThreshold(Thing thing, bool isMining)
        {
            if (IsStructuralBuilding(thing))
            {
                return GetStructuralThreshold(thing, isMining);
            }
            else
            {
                return GetProductionThreshold(thing, isMining);
            }
        }
        
        /// <summary>
        /// Includes every subclass of Building; other things such as pawns and items are never
        /// affected.
        /// </summary>
        public static bool IsProtected(Thing t)
        {
            return t is Building;
        }
        
        /// <summary>
        /// Harmony passes the out __state value from this prefix to the postfix's __state
        /// parameter, carrying the hit points from before TakeDamage ran.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(ref DamageInfo dinfo, Thing __instance, out int __state)
        {
            __state = __instance.HitPoints;
            // A hit within the limit that would take the last hit points is emptied before it
            // lands, since the building would be destroyed before the postfix restores them.
            if (IsProtected(__instance) && dinfo.Amount >= __instance.HitPoints)
            {
                int threshold = GetThreshold(__instance, IsMiningDamage(dinfo));
                if (threshold > 0 && dinfo.Amount <= threshold) dinfo.SetAmount(0);
            }
        }
        
        [HarmonyPostfix]
        public static void Postfix(ref DamageInfo dinfo, Thing __instance, int __state)
        {
            if (!IsProtected(__instance)) return;
            
            bool isMining = IsMiningDamage(dinfo);
            int threshold = GetThreshold(__instance, isMining);
            
            // A limit of zero or less, reachable only through settings, turns protection off.
            // Amount is a float, so with a limit of 9 a hit of 9.0 is undone while 9.1 stands.
            if (threshold > 0 && dinfo.Amount <= threshold)
            {
                // Only HitPoints is restored; anything else TakeDamage did during the call is left
                // as it is.
                __instance.HitPoints = __state;
            }
        }
    }
}
