// Plays the game's part for the mod, with the stand-in in stubs/ (see README).
using System;
using System.Globalization;
using System.Linq;
using LogicGatesMod;
using RimWorld;
using Verse;

/// <summary>
/// Loads the mod into the stub game and runs it from the command line: a logic gate fed by up to
/// two generators, a temperature sensor and a time sensor on a 9×9 map. Host spawns, ticks and
/// clicks, and the tests reuse it. Main prints the buildings after one rare tick, changes their
/// settings through buttons and sliders, ticks the same minute again and round-trips each building
/// through Scribe.
/// </summary>
public static class Host
{
    /// <summary>
    /// Built here rather than read from the mod's Defs; its CompPowerTrader joins the net of the
    /// side cell it is spawned on.
    /// </summary>
    static readonly ThingDef generator = new ThingDef { defName = "Generator", comps = { new CompProperties_Power { compClass = typeof(CompPowerTrader) } } };

    public static Thing Spawn(Map map, string defName, IntVec3 cell, Rot4 rot = default(Rot4)) => GenSpawn.Spawn(ThingMaker.MakeThing(LoadedModManager.Def(defName)), cell, map, rot);

    /// <summary>The gate at a cell, with a generator of the given watts on each side ("" for none).</summary>
    public static Building_LogicGate SpawnGate(Map map, IntVec3 cell, Rot4 rot, string left, string right)
    {
        var gate = (Building_LogicGate)Spawn(map, "LGM_LogicGate", cell, rot);
        // Left is the facing turned counterclockwise: facing north (Rot4 0), left is one cell west
        // and right one cell east.
        foreach (var (watts, side) in new[] { (left, RotationDirection.Counterclockwise), (right, RotationDirection.Clockwise) })
            if (watts != "")
                GenSpawn.Spawn(ThingMaker.MakeThing(generator), cell + rot.Rotated(side).FacingCell, map, rot).GetComp<CompPowerTrader>().PowerOutput = float.Parse(watts, CultureInfo.InvariantCulture);
        return gate;
    }

    /// <summary>Runs the 250 ticks up to the given minute of the day: one rare tick.</summary>
    public static void RareTickAt(Map map, int minute)
    {
        // Starting 250 ticks early puts exactly one multiple of 250 in the loop. That tick is the
        // target only for minutes divisible by 6 (minute 720 ends at tick 90000, half a day). Each
        // call rewinds the clock.
        map.ticksGame = 60000 + minute * 60000 / 1440 - 250;
        for (int i = 0; i < 250; i++) map.DoSingleTick();
    }

    /// <summary>
    /// GetGizmos runs anew on each call, so fetch the button again after an action to see its new
    /// label or icon.
    /// </summary>
    public static Command_Action Button(Thing thing, int index) => (Command_Action)thing.GetGizmos().ElementAt(index);

    public static Dialog_Slider OpenSlider(Thing thing, int button)
    {
        Button(thing, button).action();
        // The cast throws unless the action pushed a Dialog_Slider last.
        return (Dialog_Slider)Find.WindowStack.Windows.Last();
    }
}

static class Program
{
    static void Main(string[] args)
    {
        if (args.Length != 8)
        {
            Console.WriteLine("usage: Example.exe LEFT_W RIGHT_W ROTATION ROOM_C HH:MM THRESHOLD_C START_MIN STOP_MIN");
            return;
        }
        LoadedModManager.LoadMod();
        Console.WriteLine("Loaded " + LoadedModManager.modName);
        var map = new Map(9) { temperature = float.Parse(args[3], CultureInfo.InvariantCulture) };
        int minute = (int)TimeSpan.Parse(args[4], CultureInfo.InvariantCulture).TotalMinutes;
        var gate = Host.SpawnGate(map, new IntVec3(4, 0, 4), new Rot4(int.Parse(args[2])), args[0], args[1]);
        var temp = Host.Spawn(map, "LGM_TempSensor", new IntVec3(1, 0, 1));
        var time = Host.Spawn(map, "LGM_TimeSensor", new IntVec3(7, 0, 1));
        var buildings = new[] { gate, temp, time };
        Host.RareTickAt(map, minute);
        Print(buildings);

        for (int i = 0; i < 8; i++)
        {
            var button = Host.Button(gate, 0);
            button.action();
            // The label and icon come from the button fetched before the click, and the inspect
            // text from after it.
            Console.WriteLine($"clicked '{button.defaultLabel}' (icon {button.icon.name}):" + gate.GetInspectString().Replace("\n", " "));
        }

        foreach (var (thing, button, value) in new[] { (temp, 0, args[5]), (time, 0, args[6]), (time, 1, args[7]) })
        {
            var slider = Host.OpenSlider(thing, button);
            // Confirm clamps the value into the slider's range first.
            slider.Confirm(int.Parse(value));
            Console.WriteLine($"moved '{Host.Button(thing, button).defaultLabel}' slider ({slider.from}..{slider.to}): {slider.textGetter(slider.curValue)}");
        }
        Host.Button(temp, 1).action();
        Console.WriteLine($"clicked '{Host.Button(temp, 1).defaultLabel}', icon now {Host.Button(temp, 1).icon.name}");
        Host.RareTickAt(map, minute);
        Print(buildings);

        foreach (var b in buildings)
        {
            var saved = Scribe.Save(b);
            var loaded = ThingMaker.MakeThing(b.def);
            Scribe.Load(loaded, saved);
            // The copy is never spawned. The Replace calls drop newlines and double spaces from
            // the XML text.
            Console.WriteLine($"{b.def.label}: saved {saved}, a new one loaded from it holds {Scribe.Save(loaded)}".Replace("\n", "").Replace("  ", ""));
        }
    }

    static void Print(Thing[] buildings)
    {
        foreach (var b in buildings)
        {
            var flick = b.GetComp<CompFlickable>();
            Console.WriteLine($"== {b.def.label}{(flick == null ? "" : flick.SwitchIsOn ? " (switch on)" : " (switch off)")}{b.GetInspectString()}");
        }
    }
}
