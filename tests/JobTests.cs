/*
 * Tests the mod's gate and two sensors in the stub game through the example's Host helpers. The
 * tests read the gate's CompPowerTrader output, the sensors' CompFlickable switch, the inspect
 * strings and the map's count of power-net rebuilds. The mod loads once per class, and the defs,
 * translations, logged errors, the click sound's play count and the window stack are statics that
 * all tests share. xUnit makes a new instance per test, so each test starts on a fresh map.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LogicGatesMod;
using RimWorld;
using Verse;
using Xunit;
using static LogicGatesMod.Building_LogicGate;

public class JobTests
{
    /// <summary>
    /// Runs once per class, since LoadMod adds to the shared defs and translations each time it
    /// runs.
    /// </summary>
    static JobTests() => LoadedModManager.LoadMod();
    Map map = new Map(9);
    static readonly IntVec3 center = new IntVec3(4, 0, 4);

    Building_LogicGate Gate(GateMode mode, string left, string right, int rot = 0)
    {
        // A fresh map per call. On one map, later generators would join the earlier ones'
        // single-cell nets and sum their watts.
        var gate = Host.SpawnGate(map = new Map(9), center, new Rot4(rot), left, right);
        gate.currentMode = mode;
        Host.RareTickAt(map, 0);
        return gate;
    }

    static float Output(Thing gate) => gate.GetComp<CompPowerTrader>().PowerOutput;
    T Spawn<T>(string defName) where T : Thing => (T)Host.Spawn(map, defName, center);

    [Fact]
    public void GateOutputsOnRareTick()
    {
        var gate = Host.SpawnGate(map, center, new Rot4(0), "200", "");
        gate.currentMode = GateMode.OR;
        // No tick has run yet: the map field is used directly, not through Gate.
        Assert.Equal(0f, Output(gate));
        Host.RareTickAt(map, 0);
        Assert.Equal(200f, Output(gate));
    }

    [Fact]
    public void GateRulesOnAllInputPairs()
    {
        // One string per GateMode in enum order and one character per pair: pair 2 (binary 10)
        // means left 100W and right 0W. A 0W side still gets a generator.
        string[] table = { "0001", "0111", "0110", "1110", "1000", "1001", "1101", "0010" }; // (L,R) = 00 01 10 11
        for (int mode = 0; mode < 8; mode++)
            for (int pair = 0; pair < 4; pair++)
                Assert.True(Output(Gate((GateMode)mode, pair >= 2 ? "100" : "0", pair % 2 == 1 ? "100" : "0")) > 0 == (table[mode][pair] == '1'), $"{(GateMode)mode} {pair}");
    }

    [Fact]
    public void GateThresholdAndLevelUnderOr()
    {
        // These fit a threshold near 0.1W and an output of the larger input, at least 50W: 20W and
        // 30W give 50W, while 80W and 120W give 120W.
        foreach (var (left, right, output) in new[] { ("0.09", "", 0f), ("0.11", "", 50f), ("20", "30", 50f), ("80", "120", 120f) })
            Assert.Equal(output, Output(Gate(GateMode.OR, left, right)), 3);
    }

    [Fact]
    public void GateRebuildsNetsOnlyOnFlip()
    {
        var gate = Gate(GateMode.OR, "100", "");
        // things[1] is the left generator. Raising it from 100W to 300W changes the level but not
        // on/off, and rebuilds stays at 1. The change to NOR turns the gate off and makes it 2.
        map.things[1].GetComp<CompPowerTrader>().PowerOutput = 300f;
        Host.RareTickAt(map, 0);
        Assert.Equal(new[] { 300f, 1 }, new[] { Output(gate), map.powerNetManager.rebuilds });
        gate.currentMode = GateMode.NOR;
        Host.RareTickAt(map, 0);
        Assert.Equal(2, map.powerNetManager.rebuilds);
    }

    [Fact]
    public void GateSidesFollowRotationAndOffMapReadsZero()
    {
        // Facing east, left is north.
        Assert.Equal(100f, Output(Gate(GateMode.NIMPLY, "100", "", 1)));
        // Rot4 1 turned counterclockwise is Rot4 0, which faces +z, so the left generator is at
        // (4,0,5).
        Assert.Equal(new IntVec3(4, 0, 5), map.things[1].Position);
        Assert.Equal(0f, Output(Gate(GateMode.NIMPLY, "", "100", 1)));
        // Facing north at the corner, the left cell (-1,0,0) is off the map and the right cell
        // (1,0,0) is empty. Both read 0W.
        var edge = Host.SpawnGate(map, new IntVec3(0, 0, 0), new Rot4(0), "", "");
        edge.TickRare();
        Assert.Contains("Left input: 0W | Right input: 0W", edge.GetInspectString());
    }

    [Fact]
    public void GateButtonCyclesModesWithIconsAndReevaluatesAtOnce()
    {
        var gate = Gate(GateMode.AND, "100", "");
        int clicks = SoundDefOf.Click.timesPlayed;
        Host.Button(gate, 0).action();
        Assert.Equal(new[] { 100f, clicks + 1 }, new[] { Output(gate), SoundDefOf.Click.timesPlayed }); // OR holds at once
        Assert.Same(GateIcons.Icons[(int)GateMode.OR], Host.Button(gate, 0).icon);
        // Eight clicks in all bring the mode back to AND.
        for (int i = 2; i <= 8; i++) Host.Button(gate, 0).action();
        Assert.Equal(GateMode.AND, gate.currentMode);
    }

    [Fact]
    public void GateInspectPanel() =>
        Assert.Equal("\nLogic: OR\nLeft input: 200W | Right input: 0W\nResult: On (Output: 200W)", Gate(GateMode.OR, "200", "0").GetInspectString());

    [Fact]
    public void TempSensorFollowsThresholdStrictly()
    {
        // The default threshold is 21°C, so equality is off in both directions. The switch starts
        // on, so only a turn to off rebuilds, and the unchanged second tick adds none.
        foreach (var (higher, room, on) in new[] { (true, 21.5f, true), (true, 21f, false), (false, 21f, false), (false, 20.5f, true) })
        {
            map = new Map(9);
            var sensor = Spawn<Building_TempSensor>("LGM_TempSensor");
            sensor.triggerIfHigher = higher;
            map.temperature = room;
            Host.RareTickAt(map, 0);
            Host.RareTickAt(map, 0);
            Assert.Equal(on, sensor.GetComp<CompFlickable>().SwitchIsOn);
            Assert.Equal(on ? 0 : 1, map.powerNetManager.rebuilds);
        }
    }

    [Fact]
    public void TempSensorButtons()
    {
        var sensor = Spawn<Building_TempSensor>("LGM_TempSensor");
        sensor.targetTemp = 21.7f;
        var slider = Host.OpenSlider(sensor, 0);
        // A threshold of 21.7 starts the slider at 21: the value is cut down, not rounded.
        Assert.Equal(new[] { -50, 100, 21 }, new[] { slider.from, slider.to, slider.curValue });
        slider.Confirm(-10);
        Assert.Equal("Set: -10.0°C", slider.textGetter(-10));
        Assert.Equal(-10f, sensor.targetTemp);
        Assert.Same(GateIcons.SensorIcons[1], Host.Button(sensor, 1).icon);
        Host.Button(sensor, 1).action();
        Assert.False(sensor.triggerIfHigher);
        Assert.Same(GateIcons.SensorIcons[0], Host.Button(sensor, 1).icon);
    }

    [Fact]
    public void TempSensorInspectPanel()
    {
        map.temperature = 25f;
        Assert.Equal("\nThreshold: 21.0°C (on above)\nCurrent temperature: 25.0°C", Spawn<Building_TempSensor>("LGM_TempSensor").GetInspectString());
    }

    [Fact]
    public void TimeSensorWindowInsideAtBoundsWrappedAndEqual()
    {
        var sensor = Spawn<Building_TimeSensor>("LGM_TimeSensor");
        // Each case is (start, stop, now, on) in minutes. Both ends count as inside, a stop before
        // the start wraps past midnight, and equal start and stop is on at 00:00. All minutes are
        // multiples of 6, so the rare tick lands exactly on them.
        foreach (var (start, stop, now, on) in new[] { (480, 1080, 720, true), (480, 1080, 480, true), (480, 1080, 1080, true), (480, 1080, 1110, false),
            (1080, 360, 120, true), (1080, 360, 720, false), (600, 600, 0, true) })
        {
            sensor.startTime = start / 1440f;
            sensor.stopTime = stop / 1440f;
            Host.RareTickAt(map, now);
            Assert.True(on == sensor.GetComp<CompFlickable>().SwitchIsOn, $"{start}-{stop} at {now}");
        }
    }

    [Fact]
    public void TimeSensorSlidersInWholeMinutes()
    {
        var sensor = Spawn<Building_TimeSensor>("LGM_TimeSensor");
        var slider = Host.OpenSlider(sensor, 1);
        // The stop slider spans one day's minutes and starts at its default 1080 (18:00). The
        // value 2000 is clamped to 1439.
        Assert.Equal(new[] { 0, 1439, 1080 }, new[] { slider.from, slider.to, slider.curValue });
        slider.Confirm(2000);
        Assert.Equal(1439 / 1440f, sensor.stopTime);
        Host.OpenSlider(sensor, 0).Confirm(510);
        Assert.Equal(510 / 1440f, sensor.startTime);
        Assert.Equal("On at: 08:30", Host.OpenSlider(sensor, 0).textGetter(510));
        Assert.Same(GateIcons.SensorIcons[2], Host.Button(sensor, 1).icon);
    }

    [Fact]
    public void TimeSensorInspectPanelRoundsToMinutes()
    {
        var sensor = Spawn<Building_TimeSensor>("LGM_TimeSensor");
        sensor.startTime = 0.3541f; // 509.9 minutes
        Host.RareTickAt(map, 1110);
        // 509.9 minutes shows as 08:30, so the panel rounds to the nearest minute. The stop keeps
        // its default 18:00.
        Assert.Equal("\nWorks from 08:30 to 18:00\nCurrent time: 18:30", sensor.GetInspectString());
    }

    [Fact]
    public void SaveAndLoadKeepSettings()
    {
        var gate = Gate(GateMode.XNOR, "", "");
        var temp = Spawn<Building_TempSensor>("LGM_TempSensor");
        var time = Spawn<Building_TimeSensor>("LGM_TimeSensor");
        temp.targetTemp = -12.5f; temp.triggerIfHigher = false;
        time.startTime = 510 / 1440f; time.stopTime = 0.1f;
        var loaded = new Thing[] { gate, temp, time }.Select(b => { var t = ThingMaker.MakeThing(b.def); Scribe.Load(t, Scribe.Save(b)); return t; }).ToArray();
        Assert.Equal(GateMode.XNOR, ((Building_LogicGate)loaded[0]).currentMode);
        var (t2, s2) = ((Building_TempSensor)loaded[1], (Building_TimeSensor)loaded[2]);
        // Floats match exactly because Scribe_Values writes them in round-trip ("R") format.
        Assert.Equal(new object[] { -12.5f, false, 510 / 1440f, 0.1f }, new object[] { t2.targetTemp, t2.triggerIfHigher, s2.startTime, s2.stopTime });
    }

    [Fact]
    public void ModLoadsDefsStringsAndTextures()
    {
        foreach (var def in LoadedModManager.defs)
        {
            Assert.Equal(TickerType.Rare, def.tickerType);
            Assert.Equal(def.defName.Replace("LGM_", "Building_"), def.thingClass.Name);
            Assert.NotNull(Host.Spawn(new Map(3), def.defName, new IntVec3(1, 0, 1)).Graphic.texture);
        }
        Assert.Equal(new[] { typeof(CompPowerTransmitter), typeof(CompFlickable) }, LoadedModManager.Def("LGM_TimeSensor").comps.Select(c => c.compClass));
        Assert.All(GateIcons.Icons.Concat(GateIcons.SensorIcons), Assert.NotNull);
        Assert.NotNull(Host.Button(Spawn<Thing>("LGM_TempSensor"), 0).icon);
        // ContentFinder logs each missing texture, so this check also covers the lookups above and
        // the icons loaded at startup.
        Assert.Empty(Log.errors);
        var code = string.Concat(Directory.GetFiles(Path.Combine(LoadedModManager.root, "src/LogicGatesMod")).Select(File.ReadAllText));
        // Each quoted string starting "LGM." in the mod's source must be a key in the Keyed
        // translations.
        Assert.All(Regex.Matches(code, "\"(LGM\\.[\\w.]+)\"").Cast<Match>(), m => Assert.Contains(m.Groups[1].Value, Translator.keyed.Keys));
    }
}
