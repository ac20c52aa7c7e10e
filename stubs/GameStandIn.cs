// Stand-in for the game (RimWorld) and Unity, which are not here: the members the mod calls, plus what
// the host does around them. A power net is the power comps on one cell. No rendering, no sound.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    public class Texture2D { public string name; }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        /// <summary>
        /// Only counts plays, where the game plays the sound at the target.
        /// </summary>
        public static void PlayOneShot(this SoundDef def, TargetInfo info) => def.timesPlayed++;
    }
}

namespace Verse
{
    public class StaticConstructorOnStartup : Attribute { }
    public enum TickerType { Never, Normal, Rare, Long }
    public enum RotationDirection { Clockwise, Counterclockwise }
    public class SoundDef { public int timesPlayed; }
    public struct TargetInfo { public TargetInfo(IntVec3 cell, Map map) { } }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.size && z < map.size;
        public List<Thing> GetThingList(Map map) { var cell = this; return map.things.Where(t => t.Position.Equals(cell)).ToList(); }
    }

    public struct Rot4
    {
        public int AsInt;
        public Rot4(int i) { AsInt = (i % 4 + 4) % 4; }
        public IntVec3 FacingCell => new IntVec3(AsInt == 1 ? 1 : AsInt == 3 ? -1 : 0, 0, AsInt == 0 ? 1 : AsInt == 2 ? -1 : 0);
        public Rot4 Rotated(RotationDirection d) => new Rot4(AsInt + (d == RotationDirection.Clockwise ? 1 : 3));
    }

    public class GraphicData { public string texPath; }
    public class Graphic { public Texture2D texture; }
    public class CompProperties { public Type compClass = typeof(ThingComp); }
    public class ThingComp { public Thing parent; public virtual void PostSpawnSetup(bool respawningAfterLoad) { } }

    public class ThingDef
    {
        public string defName, label;
        public Type thingClass = typeof(Thing);
        public TickerType tickerType;
        public GraphicData graphicData = new GraphicData();
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class Thing
    {
        public ThingDef def;
        public IntVec3 Position;
        public Rot4 Rotation;
        public Map Map;
        public bool Spawned;
        public List<ThingComp> comps = new List<ThingComp>();

        public virtual Graphic Graphic => DefaultGraphic;
        public Graphic DefaultGraphic => new Graphic { texture = ContentFinder<Texture2D>.Get(def.graphicData.texPath, true) };
        /// <summary>
        /// Uses the map's single temperature, where the game reads the temperature of the room or
        /// outdoor cell at the thing's position.
        /// </summary>
        public float AmbientTemperature => Map.temperature;
        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
        public T TryGetComp<T>() where T : ThingComp => GetComp<T>();
        public virtual void ExposeData() { }
        public virtual void TickRare() { }
        public virtual string GetInspectString() => "";
        public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            Map = map;
            Spawned = true;
            map.things.Add(this);
            foreach (var c in comps) c.PostSpawnSetup(respawningAfterLoad);
        }
    }

    public class Building : Thing { }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            foreach (var p in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(p.compClass);
                comp.parent = thing;
                thing.comps.Add(comp);
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map, Rot4 rot)
        {
            thing.Position = loc;
            thing.Rotation = rot;
            thing.SpawnSetup(map, false);
            return thing;
        }
    }

    public class Map
    {
        public int size, ticksGame;
        public float temperature = 21f;
        public List<Thing> things = new List<Thing>();
        public PowerNetManager powerNetManager = new PowerNetManager();
        public Map(int size) { this.size = size; }

        public void DoSingleTick()
        {
            if (++ticksGame % 250 != 0) return;
            foreach (var t in things.ToList())
                if (t.def.tickerType == TickerType.Rare) t.TickRare();
        }
    }

    public static class Log
    {
        public static List<string> errors = new List<string>();
        public static void Error(string text) { errors.Add(text); Console.Error.WriteLine(text); }
    }

    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();
        public static string Translate(this string key) => keyed.TryGetValue(key, out var s) ? s : key;
    }

    public static class GenText
    {
        /// <summary>
        /// Always Celsius with the given format, where the game first converts to the player's
        /// chosen temperature unit.
        /// </summary>
        public static string ToStringTemperature(this float celsius, string format) => celsius.ToString(format, CultureInfo.InvariantCulture) + "°C";
    }

    public static class ContentFinder<T> where T : class
    {
        public static T Get(string itemPath, bool reportFailure = true)
        {
            // Only checks that the .png exists under the mod's Textures folder and returns a
            // Texture2D named by the path, where the game returns the image it loaded.
            if (File.Exists(Path.Combine(LoadedModManager.root, "Textures", itemPath + ".png"))) return new Texture2D { name = itemPath } as T;
            if (reportFailure) Log.Error("Could not load texture at " + itemPath);
            return null;
        }
    }

    public class Gizmo { }
    public class Command : Gizmo { public string defaultLabel, defaultDesc; public Texture2D icon; }
    public class Command_Action : Command { public Action action; }
    public class Window { }
    public class WindowStack { public List<Window> Windows = new List<Window>(); public void Add(Window window) => Windows.Add(window); }
    public static class Find { public static WindowStack WindowStack = new WindowStack(); }

    public class Dialog_Slider : Window
    {
        public Func<int, string> textGetter;
        public int from, to, curValue;
        public Action<int> confirmAction;

        public Dialog_Slider(Func<int, string> textGetter, int from, int to, Action<int> confirmAction, int startingValue, float roundTo)
        {
            this.textGetter = textGetter; this.from = from; this.to = to; this.confirmAction = confirmAction; curValue = startingValue;
        }

        public void Confirm(int value)
        {
            curValue = Math.Min(Math.Max(value, from), to);
            confirmAction(curValue);
            Find.WindowStack.Windows.Remove(this);
        }
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static XElement node;

        public static XElement Save(Thing thing) { Expose(thing, new XElement("thing"), LoadSaveMode.Saving); return node; }
        public static void Load(Thing thing, XElement saved) => Expose(thing, saved, LoadSaveMode.LoadingVars);
        static void Expose(Thing thing, XElement n, LoadSaveMode m) { node = n; mode = m; thing.ExposeData(); mode = LoadSaveMode.Inactive; }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.node.Add(new XElement(label, value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture)));
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var x = Scribe.node.Element(label);
                value = x == null ? defaultValue : typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), x.Value) : (T)Convert.ChangeType(x.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public static class LoadedModManager
    {
        public static string root, modName;
        public static List<ThingDef> defs = new List<ThingDef>();
        public static ThingDef Def(string defName) => defs.First(d => d.defName == defName);

        public static void LoadMod(string folder = null)
        {
            for (folder = folder ?? AppDomain.CurrentDomain.BaseDirectory; !File.Exists(Path.Combine(folder, "About/About.xml"));) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            root = folder;
            modName = (string)XDocument.Load(Path.Combine(folder, "About/About.xml")).Root.Element("name");
            var assemblies = Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll").Select(Assembly.LoadFrom).ToList();
            assemblies.Add(typeof(Thing).Assembly);
            var types = assemblies.SelectMany(a => a.GetTypes()).ToList();
            Func<string, Type> find = n => types.First(t => t.FullName == n || t.Name == n);
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Languages/English/Keyed"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements()) Translator.keyed[e.Name.LocalName] = e.Value;
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
                foreach (var x in XDocument.Load(file).Root.Elements("ThingDef"))
                {
                    var def = new ThingDef { defName = (string)x.Element("defName"), label = (string)x.Element("label"), thingClass = find((string)x.Element("thingClass") ?? "Thing") };
                    def.graphicData.texPath = (string)x.Element("graphicData")?.Element("texPath");
                    Enum.TryParse((string)x.Element("tickerType"), out def.tickerType);
                    foreach (var li in x.Element("comps")?.Elements("li") ?? Enumerable.Empty<XElement>())
                    {
                        var props = (CompProperties)Activator.CreateInstance(find((string)li.Attribute("Class") ?? "CompProperties"));
                        if (li.Element("compClass") != null) props.compClass = find((string)li.Element("compClass"));
                        def.comps.Add(props);
                    }
                    defs.Add(def);
                }
            foreach (var t in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Building_PowerSwitch : Building { }
    public static class SoundDefOf { public static SoundDef Click = new SoundDef(); }
    public class CompProperties_Power : CompProperties { }
    public class CompProperties_Flickable : CompProperties { public CompProperties_Flickable() { compClass = typeof(CompFlickable); } }
    public class CompFlickable : ThingComp { public bool SwitchIsOn = true; }
    public class CompPowerTrader : CompPower { public float PowerOutput; }
    public class CompPowerTransmitter : CompPower { }

    public class CompPower : ThingComp
    {
        public PowerNet PowerNet;
        public override void PostSpawnSetup(bool respawningAfterLoad) => (PowerNet = parent.Map.powerNetManager.NetAt(parent.Position)).comps.Add(this);
    }

    public class PowerNet
    {
        public List<CompPower> comps = new List<CompPower>();
        public float CurrentEnergyGainRate() => comps.OfType<CompPowerTrader>().Sum(c => c.PowerOutput) / 60000f;
    }

    public class PowerNetManager
    {
        public int rebuilds;
        Dictionary<IntVec3, PowerNet> nets = new Dictionary<IntVec3, PowerNet>();
        public PowerNet NetAt(IntVec3 cell) => nets.TryGetValue(cell, out var net) ? net : nets[cell] = new PowerNet();
        /// <summary>
        /// These three do nothing but count rebuild requests, where the game redraws wires,
        /// connects the connector and rebuilds the power nets.
        /// </summary>
        public void NotifyDrawersForWireUpdate(IntVec3 cell) { }
        public void Notify_ConnectorWantsConnect(CompPower connector) { }
        public void UpdatePowerNetsAndConnections_First() => rebuilds++;
    }

    public static class GenLocalDate
    {
        /// <summary>
        /// Tick 0 is midnight, with no offset for the map's longitude, which the game's local day
        /// applies.
        /// </summary>
        public static float DayPercent(Map map) => map.ticksGame % 60000 / 60000f;
    }
}
