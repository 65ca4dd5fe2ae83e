/*
 * Does the game's part, and no more, on the stand-in from stubs/Verse: loads the mod's Defs,
 * runs the static constructors marked [StaticConstructorOnStartup], then hits a few things
 * through Thing.TakeDamage and prints their hit points before and after.
 * Usage: dotnet run --project example [-- <mod folder>]
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Verse;

var modFolder = args.Length > 0 ? args[0] : ".";
var modAssembly = Assembly.Load("WallImmune");

// Each child of <Defs> is named by the def's class; its children set the fields of that name.
var defsFolder = Path.Combine(modFolder, "Defs");
var defFiles = Directory.Exists(defsFolder) ? Directory.GetFiles(defsFolder, "*.xml") : new string[0];
foreach (var element in defFiles.SelectMany(file => XDocument.Load(file).Root.Elements()))
{
    var type = modAssembly.GetType(element.Name.LocalName) ?? typeof(Def).Assembly.GetType("Verse." + element.Name.LocalName);
    var def = Activator.CreateInstance(type);
    foreach (var field in element.Elements())
    {
        var info = type.GetField(field.Name.LocalName);
        info.SetValue(def, Convert.ChangeType(field.Value, info.FieldType, CultureInfo.InvariantCulture));
    }
    typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
}

foreach (var type in modAssembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
{
    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
}

ThingDef Stuff(string defName) => new ThingDef { defName = defName };
var steel = Stuff("Steel");
var wood = Stuff("WoodLog");
var plasteel = Stuff("Plasteel");
var component = Stuff("ComponentIndustrial");
var advancedComponent = Stuff("ComponentAdvanced");

Thing Make<T>(string defName, ThingDef stuff, bool isWall = false, params ThingDefCountClass[] costs) where T : Thing, new() =>
    new T { def = new ThingDef { defName = defName, IsWall = isWall, costList = costs.ToList() }, Stuff = stuff, HitPoints = 300 };

var things = new[]
{
    Make<Building>("Wall", steel, true),
    Make<Building>("Wall", Stuff("BlocksGranite"), true),
    Make<Building>("Door", wood),
    Make<Building>("SecurityDoor", plasteel),
    Make<Building>("Autodoor", steel),
    Make<Building>("Column", steel),
    Make<Building>("Fence", wood),
    Make<Building>("TableMachining", null, false, new ThingDefCountClass(steel, 50), new ThingDefCountClass(component, 2)),
    Make<Building>("Ship_Engine", null, false, new ThingDefCountClass(plasteel, 30), new ThingDefCountClass(advancedComponent, 2)),
    Make<Thing>("Human", null),
};

var bullet = new DamageDef { defName = "Bullet", label = "bullet" };
var mining = new DamageDef { defName = "Mining", label = "mining" };
var hits = new[] { new DamageInfo(bullet, 3), new DamageInfo(bullet, 20), new DamageInfo(mining, 20) };

foreach (var thing in things)
{
    foreach (var hit in hits)
    {
        var before = thing.HitPoints;
        thing.TakeDamage(hit);
        Console.WriteLine($"{thing.GetType().Name} {thing.def.defName} ({thing.Stuff?.defName ?? "no stuff"}): {hit.Def.defName} {hit.Amount}, hit points {before} -> {thing.HitPoints}");
    }
}
