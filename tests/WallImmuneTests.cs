/*
 * Tests the wall-immunity patch through Thing.TakeDamage on the stub library and through
 * WallImmunePatch's static helpers. Start reruns WallImmuneMain's static constructor, so a test
 * can load limits from a WallSettingsDef and then return to the defaults. The other tests rely on
 * those defaults, such as a steel-wall limit of 9 and a general limit of 2. Def and Building build
 * bare defs and buildings with 300 hit points. Hit reports how many hit points a hit took, so a
 * result of 0 means the patch undid the hit.
 */
using System;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Verse;
using WallImmune;
using Xunit;

// The tests share WallImmuneMain's static fields and DefDatabase, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WallImmuneTests
{
    static WallImmuneTests()
    {
        // Runs once before any test, so the limit fields hold their defaults even in tests that
        // never call Start.
        RuntimeHelpers.RunClassConstructor(typeof(WallImmuneMain).TypeHandle);
    }

    // Runs WallImmuneMain's static constructor again, as the game does at startup, with the
    // settings def present or absent; the fields start again from their initializers. Reflection
    // will not run a type initializer twice, so a dynamic method calls it.
    private static void Start(WallSettingsDef settings)
    {
        // The def sits in DefDatabase only while the constructor runs, and is removed even if the
        // constructor throws, so no later test finds it.
        if (settings != null) DefDatabase<WallSettingsDef>.Add(settings);
        try
        {
            // The last argument skips visibility checks, which this direct call to the private
            // type initializer needs.
            var method = new DynamicMethod("Start", null, null, typeof(WallImmuneTests).Module, true);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(WallImmuneMain).TypeInitializer);
            il.Emit(OpCodes.Ret);
            method.CreateDelegate<Action>()();
        }
        finally
        {
            if (settings != null) DefDatabase<WallSettingsDef>.Remove(settings);
        }
    }

    /// <summary>
    /// Each cost entry gets its own fresh ThingDef that carries only a defName, so a cost item has
    /// no label or costs of its own.
    /// </summary>
    private static ThingDef Def(string defName, string label = null, params (string defName, int count)[] costs) =>
        new ThingDef { defName = defName, label = label, costList = costs.Select(c => new ThingDefCountClass(Def(c.defName), c.count)).ToList() };

    private static Building Building(string defName, string stuff = null, string label = null, bool isWall = false)
    {
        var def = Def(defName, label);
        def.IsWall = isWall;
        return new Building { def = def, Stuff = stuff == null ? null : Def(stuff), HitPoints = 300 };
    }

    // Deals the hit through Thing.TakeDamage and returns the hit points it took.
    private static int Hit(Thing thing, float amount, string damage = "Bullet")
    {
        var before = thing.HitPoints;
        thing.TakeDamage(new DamageInfo(new DamageDef { defName = damage }, amount));
        // The stub truncates the amount to an int, so a hit of 9.1 takes 9 hit points.
        return before - thing.HitPoints;
    }

    [Fact]
    public void Startup_TakesTheDefsValues_DerivesMiningLimits_AndKeepsDefaultsWithoutIt()
    {
        try
        {
            // Worked example: a multiplier of 2.55 on the steel limit of 12 gives 30.6, and the
            // test expects a mining limit of 30.
            Start(new WallSettingsDef { defName = "WallSettings", steelThreshold = 12, miningMultiplier = 2.55f, miningWoodThreshold = 7 });
            Assert.Equal(12, WallImmuneMain.steelThreshold);
            Assert.Equal(30, WallImmuneMain.miningSteelThreshold);
            Assert.Equal(7, WallImmuneMain.miningWoodThreshold);
            var wall = Building("Wall", "Steel", isWall: true);
            Assert.Equal(0, Hit(wall, 12));
            Assert.Equal(13, Hit(wall, 13));
            Assert.Equal(0, Hit(wall, 30, "Mining"));
            Assert.Equal(31, Hit(wall, 31, "Mining"));
        }
        finally
        {
            // Restores the defaults for the other tests. The asserts after it show that, without
            // the def, the steel limit falls back to 9.
            Start(null);
        }
        Assert.Equal(9, WallImmuneMain.steelThreshold);
        Assert.Equal(6, WallImmuneMain.miningOtherThreshold);
        Assert.Equal(0, Hit(Building("Wall", "Steel", isWall: true), 9));
    }

    [Fact]
    public void WeakHitOnAWall_IsUndone_UpToAndIncludingTheLimit()
    {
        var wall = Building("Wall", "Steel", isWall: true);
        Assert.Equal(0, Hit(wall, 9));
        // A hit just above the limit lands in full, not only the part past the limit.
        Assert.Equal(9, Hit(wall, 9.1f));
        var damagedWall = Building("Wall", "Steel", isWall: true);
        damagedWall.HitPoints = 5;
        // A hit within the limit is undone even when it would take the last 5 hit points, so the
        // wall is never marked destroyed.
        Assert.Equal(0, Hit(damagedWall, 9));
        Assert.False(damagedWall.Destroyed);
    }

    [Fact]
    public void WeakHitOnAnotherBuilding_IsUndoneByItsCostScore()
    {
        var table = new Building { def = Def("TableMachining", null, ("Steel", 50), ("ComponentIndustrial", 2)), HitPoints = 300 };
        Assert.Equal(0, Hit(table, 3));
        Assert.Equal(4, Hit(table, 4));
    }

    [Fact]
    public void ThingThatIsNotABuilding_AlwaysTakesTheHit_AndALimitOfZeroTurnsProtectionOff()
    {
        Assert.Equal(1, Hit(new Thing { def = Def("Human"), HitPoints = 300 }, 1));
        try
        {
            // With the limit at 0, even a 1-point hit on a wall with no stuff lands. The finally
            // block puts back the value 2 that the other tests expect.
            WallImmuneMain.otherThreshold = 0;
            Assert.Equal(1, Hit(Building("Wall", isWall: true), 1));
        }
        finally
        {
            WallImmuneMain.otherThreshold = 2;
        }
    }

    [Theory]
    [InlineData("SecurityDoor", null, "Plasteel", 50, 140)]
    [InlineData("Autodoor", null, "Plasteel", 25, 70)]
    [InlineData("Column", null, "Plasteel", 15, 42)]
    [InlineData("Pillar", "石柱", "Plasteel", 15, 42)]
    [InlineData("Barrier", "支撑", "Plasteel", 15, 42)]
    [InlineData("Fence", null, "Plasteel", 5, 14)]
    [InlineData("Barrier", "木栅栏", "Plasteel", 5, 14)]
    [InlineData("Wall", null, "Plasteel", 30, 84)]
    [InlineData("Wall", null, "Uranium", 19, 53)]
    [InlineData("Wall", null, "BlocksGranite", 14, 39)]
    [InlineData("Door", null, "Steel", 9, 25)]
    [InlineData("Wall", null, "WoodLog", 3, 8)]
    [InlineData("Wall", null, null, 2, 6)]
    public void StructuralLimit_ForWallsAndNamedTypes_ByTypeBeforeMaterial(string defName, string label, string stuff, int limit, int miningLimit)
    {
        // Only defName "Wall" sets IsWall. The Pillar and Barrier rows show that a label alone can
        // give a building a named type's limit. A named type's limit holds whatever the stuff is,
        // as the plasteel doors and columns show.
        var thing = Building(defName, stuff, label, isWall: defName == "Wall");
        Assert.Equal(limit, WallImmunePatch.GetThreshold(thing, false));
        Assert.Equal(miningLimit, WallImmunePatch.GetThreshold(thing, true));
    }

    [Fact]
    public void MiningDamage_ByDefNameOrLabel_AndNeverWithoutADef()
    {
        Assert.True(WallImmunePatch.IsMiningDamage(new DamageInfo(new DamageDef { defName = "DrillHead" }, 1)));
        Assert.True(WallImmunePatch.IsMiningDamage(new DamageInfo(new DamageDef { defName = "Blunt", label = "破墙" }, 1)));
        Assert.False(WallImmunePatch.IsMiningDamage(new DamageInfo(new DamageDef { defName = "Blunt", label = "blunt" }, 1)));
        Assert.False(WallImmunePatch.IsMiningDamage(new DamageInfo(null, 1)));
    }

    [Fact]
    public void ProductionLimit_FromCostWeightsPenaltiesAndShipBonus_ClampedBeforeTheMiningMultiplier()
    {
        int Limit(ThingDef def, bool isMining = false, string stuff = null) =>
            WallImmunePatch.GetProductionThreshold(new Building { def = def, Stuff = stuff == null ? null : Def(stuff) }, isMining);

        var stuffed = Def("Table", null, ("Plasteel", 10));
        stuffed.costStuffCount = 100;
        // Worked example: 10 plasteel in the cost list plus 100 wood as stuff gives a limit of 6.
        Assert.Equal(6, Limit(stuffed, stuff: "WoodLog"));
        Assert.Equal(3, Limit(Def("Table", null, ("Steel", 50), ("ComponentIndustrial", 2))));
        Assert.Equal(7, Limit(Def("Table", null, ("Plasteel", 30), ("ComponentAdvanced", 2))));
        // The cost is the same as on the line above, but the Ship_ defName raises the limit from 7
        // to 17.
        Assert.Equal(17, Limit(Def("Ship_Engine", null, ("Plasteel", 30), ("ComponentAdvanced", 2))));
        Assert.Equal(1, Limit(Def("Table", null, ("ComponentIndustrial", 1))));
        Assert.Equal(2, Limit(Def("Table"), isMining: true));
        // A cost of 1000 plasteel is clamped to a limit of 100. The mining multiplier applies
        // after the clamp, giving 280.
        Assert.Equal(100, Limit(Def("Table", null, ("Plasteel", 1000))));
        Assert.Equal(280, Limit(Def("Table", null, ("Plasteel", 1000)), isMining: true));
    }
}
