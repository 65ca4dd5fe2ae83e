/*
 * Stand-in for the game's library (namespace Verse) that lets this mod build and run here. It
 * holds only the members that the mod calls, and destroys a thing whose hit points a hit takes; the
 * game's own library replaces it when the game loads the mod.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class Def
    {
        public string defName;
        public string label;
    }

    public class DamageDef : Def
    {
    }

    public class ThingDef : Def
    {
        public bool IsWall { get; set; }
        public List<ThingDefCountClass> costList;
        public int costStuffCount;
    }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;

        public ThingDefCountClass(ThingDef thingDef, int count)
        {
            this.thingDef = thingDef;
            this.count = count;
        }
    }

    public struct DamageInfo
    {
        public DamageDef Def { get; }
        public float Amount { get; private set; }

        public DamageInfo(DamageDef def, float amount)
        {
            Def = def;
            Amount = amount;
        }

        public void SetAmount(float amount)
        {
            Amount = amount;
        }
    }

    public class Thing
    {
        public ThingDef def;
        public ThingDef Stuff { get; set; }
        public int HitPoints { get; set; }
        public bool Destroyed { get; private set; }

        // Kept out of line so that the Harmony patch on it is seen by every caller. A hit that
        // takes the last hit points destroys the thing.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(DamageInfo dinfo)
        {
            HitPoints -= (int)dinfo.Amount;
            if (HitPoints <= 0) Destroyed = true;
        }
    }

    public class Building : Thing
    {
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defsByName = new Dictionary<string, T>();

        public static void Add(T def)
        {
            defsByName[def.defName] = def;
        }

        public static void Remove(T def)
        {
            defsByName.Remove(def.defName);
        }

        public static T GetNamedSilentFail(string defName)
        {
            return defsByName.TryGetValue(defName, out var def) ? def : null;
        }
    }

    public static class Log
    {
        public static void Message(string text)
        {
            Console.WriteLine(text);
        }

        public static void Warning(string text)
        {
            Console.WriteLine("Warning: " + text);
        }
    }
}
