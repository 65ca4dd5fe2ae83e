/*
 * Undoes weak hits on buildings by deciding, for each building and each kind of damage, a maximum
 * hit size that leaves hit points unchanged. The static fields hold those limits and the values
 * used to compute them, and the Harmony patch reads them each time damage is applied. At startup
 * the constructor fills the fields from an optional settings def, then installs the patches.
 * Mining-type limits are either set directly in the def or derived from the base limits and the
 * mining multiplier.
 */
using HarmonyLib;
using Verse;

namespace WallImmune
{
    /// <summary>
    /// RimWorld runs this static constructor once at startup, after defs are loaded, so the
    /// DefDatabase lookup in LoadSettings can find the settings def.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class WallImmuneMain
    {
        /// <summary>
        /// Built-in limits for ordinary damage, chosen by building type or material; a hit whose
        /// Amount is at or below the matched limit is undone.
        /// </summary>
        public static int woodThreshold = 3;
        public static int steelThreshold = 9;
        public static int stoneThreshold = 14;
        public static int uraniumThreshold = 19;
        public static int plasteelThreshold = 30;
        public static int securityDoorThreshold = 50;
        public static int autodoorThreshold = 25;
        public static int supportColumnThreshold = 15;
        public static int fenceThreshold = 5;
        public static int otherThreshold = 2;
        
        /// <summary>
        /// Used only for buildings that are not walls, doors, columns or fences: each cost item
        /// adds count times its material weight, each component subtracts its penalty, and ship
        /// parts add a flat bonus.
        /// </summary>
        public static float woodWeight = 0.03f;
        public static float steelWeight = 0.09f;
        public static float stoneWeight = 0.14f;
        public static float uraniumWeight = 0.19f;
        public static float plasteelWeight = 0.30f;
        public static float componentPenalty = 0.5f;
        public static float advancedComponentPenalty = 1.0f;
        public static int spaceshipBonus = 10;
        
        /// <summary>
        /// Clamp range for the computed score, applied before the mining multiplier, so a mining
        /// limit can exceed maxThreshold.
        /// </summary>
        public static int minThreshold = 1;
        public static int maxThreshold = 100;
        
        /// <summary>
        /// Mining defaults below are close to the base limits times this multiplier, truncated,
        /// e.g. wood 3 × 2.8 = 8.4 gives 8.
        /// </summary>
        public static float miningMultiplier = 2.8f;
        
        public static int miningWoodThreshold = 8;
        public static int miningSteelThreshold = 25;
        public static int miningStoneThreshold = 39;
        public static int miningUraniumThreshold = 53;
        public static int miningPlasteelThreshold = 84;
        public static int miningSecurityDoorThreshold = 140;
        public static int miningAutodoorThreshold = 70;
        public static int miningSupportColumnThreshold = 42;
        public static int miningFenceThreshold = 14;
        public static int miningOtherThreshold = 6;

        static WallImmuneMain()
        {
            LoadSettings();
            // Runs after LoadSettings, so the patched damage path already sees any overridden
            // values.
            new Harmony("YourName.WallImmune").PatchAll();
        }
        
        private static void LoadSettings()
        {
            // GetNamedSilentFail returns null without logging an error when no def has this name,
            // which sends control to the warning branch.
            var settings = DefDatabase<WallSettingsDef>.GetNamedSilentFail("WallSettings");
            if (settings != null)
            {
                // Every field is replaced, so any field left out of the def's XML takes the def
                // class's own initializer rather than the value already held here.
                woodThreshold = settings.woodThreshold;
                steelThreshold = settings.steelThreshold;
                stoneThreshold = settings.stoneThreshold;
                uraniumThreshold = settings.uraniumThreshold;
                plasteelThreshold = settings.plasteelThreshold;
                securityDoorThreshold = settings.securityDoorThreshold;
                autodoorThreshold = settings.autodoorThreshold;
                supportColumnThreshold = settings.supportColumnThreshold;
                fenceThreshold = settings.fenceThreshold;
                otherThreshold = settings.otherThreshold;
                
                woodWeight = settings.woodWeight;
                steelWeight = settings.steelWeight;
                stoneWeight = settings.stoneWeight;
                uraniumWeight = settings.uraniumWeight;
                plasteelWeight = settings.plasteelWeight;
                componentPenalty = settings.componentPenalty;
                advancedComponentPenalty = settings.advancedComponentPenalty;
                spaceshipBonus = settings.spaceshipBonus;
                
                minThreshold = settings.minThreshold;
                maxThreshold = settings.maxThreshold;
                
                miningMultiplier = settings.miningMultiplier;
                
                // A non-positive def value means "derive": base limit times multiplier, truncated
                // toward zero. This uses the base limits and multiplier assigned just above, so
                // these lines must stay after them; e.g. stone 14 × 2.8 = 39.2 gives 39.
                miningWoodThreshold = settings.miningWoodThreshold > 0 ? settings.miningWoodThreshold : (int)(woodThreshold * miningMultiplier);
                miningSteelThreshold = settings.miningSteelThreshold > 0 ? settings.miningSteelThreshold : (int)(steelThreshold * miningMultiplier);
                miningStoneThreshold = settings.miningStoneThreshold > 0 ? settings.miningStoneThreshold : (int)(stoneThreshold * miningMultiplier);
                miningUraniumThreshold = settings.miningUraniumThreshold > 0 ? settings.miningUraniumThreshold : (int)(uraniumThreshold * miningMultiplier);
                miningPlasteelThreshold = settings.miningPlasteelThreshold > 0 ? settings.miningPlasteelThreshold : (int)(plasteelThreshold * miningMultiplier);
                miningSecurityDoorThreshold = settings.miningSecurityDoorThreshold > 0 ? settings.miningSecurityDoorThreshold : (int)(securityDoorThreshold * miningMultiplier);
                miningAutodoorThreshold = settings.miningAutodoorThreshold > 0 ? settings.miningAutodoorThreshold : (int)(autodoorThreshold * miningMultiplier);
                miningSupportColumnThreshold = settings.miningSupportColumnThreshold > 0 ? settings.miningSupportColumnThreshold : (int)(supportColumnThreshold * miningMultiplier);
                miningFenceThreshold = settings.miningFenceThreshold > 0 ? settings.miningFenceThreshold : (int)(fenceThreshold * miningMultiplier);
                miningOtherThreshold = settings.miningOtherThreshold > 0 ? settings.miningOtherThreshold : (int)(otherThreshold * miningMultiplier);
                
                Log.Message("[WallImmune] 设置加载成功");
            }
            else
            {
                // Without the def, all fields keep their initializer values.
                Log.Warning("[WallImmune] 未找到设置，用默认值");
            }
        }
    }
}
