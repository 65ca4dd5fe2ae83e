/*
 * Settings def looked up by the name "WallSettings", whose fields are copied one for one into
 * WallImmuneMain. Its defaults match the built-in ones, so a def that sets only a few fields
 * changes only those.
 */
using Verse;

namespace WallImmune
{
    public class WallSettingsDef : Def
    {
        public int woodThreshold = 3;
        public int steelThreshold = 9;
        public int stoneThreshold = 14;
        public int uraniumThreshold = 19;
        public int plasteelThreshold = 30;
        public int securityDoorThreshold = 50;
        public int autodoorThreshold = 25;
        public int supportColumnThreshold = 15;
        public int fenceThreshold = 5;
        public int otherThreshold = 2;
        
        public float woodWeight = 0.03f;
        public float steelWeight = 0.09f;
        public float stoneWeight = 0.14f;
        public float uraniumWeight = 0.19f;
        public float plasteelWeight = 0.30f;
        public float componentPenalty = 0.5f;
        public float advancedComponentPenalty = 1.0f;
        public int spaceshipBonus = 10;
        
        public int minThreshold = 1;
        public int maxThreshold = 100;
        
        public float miningMultiplier = 2.8f;
        
        /// <summary>
        /// Zero means "not set": LoadSettings replaces any value of zero or below with the base
        /// limit times miningMultiplier, so only positive values here are used as given.
        /// </summary>
        public int miningWoodThreshold = 0;
        public int miningSteelThreshold = 0;
        public int miningStoneThreshold = 0;
        public int miningUraniumThreshold = 0;
        public int miningPlasteelThreshold = 0;
        public int miningSecurityDoorThreshold = 0;
        public int miningAutodoorThreshold = 0;
        public int miningSupportColumnThreshold = 0;
        public int miningFenceThreshold = 0;
        public int miningOtherThreshold = 0;
    }
}
