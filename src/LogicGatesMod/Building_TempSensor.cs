/*
 * A power switch that flips itself on a room-temperature threshold. On each rare tick it compares
 * the ambient temperature with the saved target in the saved direction and sets the flick switch
 * to match. It rebuilds the power nets only when the switch actually changes. Two buttons set the
 * target with a slider and swap the direction.
 */
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace LogicGatesMod
{
    public class Building_TempSensor : Building_PowerSwitch
    {
        public float targetTemp = 21f;
        public bool triggerIfHigher = true;

        public override Graphic Graphic => base.DefaultGraphic;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref this.targetTemp, "targetTemp", 21f);
            Scribe_Values.Look(ref this.triggerIfHigher, "triggerIfHigher", true);
        }

        public override void TickRare()
        {
            if (!this.Spawned) return;

            float ambientTemp = base.AmbientTemperature;
            // Comparisons are strict, so at exactly the target the switch is off in either
            // direction: with a target of 21 and higher mode, 22 turns it on and 21 does not.
            bool shouldBeOn = this.triggerIfHigher ? (ambientTemp > this.targetTemp) : (ambientTemp < this.targetTemp);

            CompFlickable flickable = base.GetComp<CompFlickable>();
            if (flickable != null && flickable.SwitchIsOn != shouldBeOn)
            {
                flickable.SwitchIsOn = shouldBeOn;
                Map.powerNetManager.UpdatePowerNetsAndConnections_First();
            }
        }

        public override string GetInspectString()
        {
            string modeDisplay = this.triggerIfHigher ? "LGM.Higher".Translate() : "LGM.Lower".Translate();

            return base.GetInspectString() +
                   "\n" + "LGM.Threshold".Translate() + ": " + targetTemp.ToStringTemperature("F1") + $" ({modeDisplay})" +
                   "\n" + "LGM.CurrentTemp".Translate() + ": " + base.AmbientTemperature.ToStringTemperature("F1");
        }

        private void OpenTempSlider()
        {
            // The slider runs from -50 to 100 in whole steps and starts at the target cast to int,
            // so 21.7 opens at 21. Each change writes the target directly.
            Find.WindowStack.Add(new Dialog_Slider(
                (val) => "LGM.Set".Translate() + ": " + ((float)val).ToStringTemperature("F1"),
                -50, 100, (val) => { this.targetTemp = val; }, (int)this.targetTemp, 1f));
        }

        /// <summary>
        /// Only flips the direction; the switch follows on the next rare tick.
        /// </summary>
        private void ToggleMode() => this.triggerIfHigher = !this.triggerIfHigher;

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var g in base.GetGizmos()) yield return g;

            // Setup Texture
            var setupCmd = new Command_Action();
            setupCmd.defaultLabel = "LGM.SetThreshold".Translate();
            setupCmd.defaultDesc = "LGM.SetThreshold.Desc".Translate();
            setupCmd.icon = ContentFinder<UnityEngine.Texture2D>.Get("UI/Commands/TempSetup", true);
            setupCmd.action = this.OpenTempSlider;
            yield return setupCmd;

            var modeCmd = new Command_Action();
            modeCmd.defaultLabel = "LGM.ActivationMode".Translate();
            modeCmd.defaultDesc = "LGM.ActivationMode.Desc".Translate();
            // Index 1 shows the higher-than icon and 0 the lower-than one, reflecting the current
            // direction.
            modeCmd.icon = GateIcons.SensorIcons[this.triggerIfHigher ? 1 : 0];
            modeCmd.action = this.ToggleMode;
            yield return modeCmd;
        }
    }
}
