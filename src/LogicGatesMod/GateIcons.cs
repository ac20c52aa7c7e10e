/*
 * The button icons, loaded once at startup: one per gate mode, in GateMode order, and the sensors'
 * set (0 lower-than and start, 1 higher-than, 2 stop).
 */
using System;
using System.Linq;
using UnityEngine;
using Verse;

namespace LogicGatesMod
{
    [StaticConstructorOnStartup]
    public static class GateIcons
    {
        public static readonly Texture2D[] Icons = Enum.GetNames(typeof(Building_LogicGate.GateMode))
            .Select(mode => ContentFinder<Texture2D>.Get("UI/Gates/" + mode, true)).ToArray();

        public static readonly Texture2D[] SensorIcons = Enumerable.Range(0, 3)
            .Select(i => ContentFinder<Texture2D>.Get("UI/Commands/Sensor" + i, true)).ToArray();
    }
}
