/*
 * A power switch run by the clock. On each rare tick it takes the map's local fraction of the day
 * and turns the flick switch on inside a start–stop window, rebuilding the power nets only when
 * the switch changes. Both bounds are day fractions from 0 to 1, set through minute sliders and
 * shown as HH:MM in the inspect panel.
 */
using RimWorld;
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace LogicGatesMod
{
    public class Building_TimeSensor : Building_PowerSwitch
    {
        public float startTime = 0.33f; // 8h
        public float stopTime = 0.75f;  // 18h

        public override Graphic Graphic => base.DefaultGraphic;

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref this.startTime, "startTime", 0.33f);
            Scribe_Values.Look(ref this.stopTime, "stopTime", 0.75f);
        }

        public override void TickRare()
        {
            if (!this.Spawned) return;
            float currentTime = GenLocalDate.DayPercent(this.Map);
            // If start is before stop, the window is inclusive on the inside; otherwise it wraps
            // past midnight, so start 0.75 and stop 0.25 is on from 18:00 to 06:00. Equal bounds
            // fall to the wrap branch and stay on all day.
            bool shouldBeOn = (startTime < stopTime) ? (currentTime >= startTime && currentTime <= stopTime) : (currentTime >= startTime || currentTime <= stopTime);

            CompFlickable flickable = base.GetComp<CompFlickable>();
            if (flickable != null && flickable.SwitchIsOn != shouldBeOn)
            {
                flickable.SwitchIsOn = shouldBeOn;
                Map.powerNetManager.UpdatePowerNetsAndConnections_First();
            }
        }

        /// <summary>
        /// Converts a day fraction to rounded minutes, then splits them into hours and minutes:
        /// 0.75 gives 1080 minutes, shown as 18:00.
        /// </summary>
        private string FloatToTime(float f)
        {
            int totalMinutes = Mathf.RoundToInt(f * 24f * 60f);
            int hours = totalMinutes / 60;
            int minutes = totalMinutes % 60;
            return $"{hours:D2}:{minutes:D2}";
        }

        public override string GetInspectString()
        {
            return base.GetInspectString() +
                   "\n" + "LGM.WorkFrom".Translate() + " " + FloatToTime(startTime) + " " + "LGM.To".Translate() + " " + FloatToTime(stopTime) +
                   "\n" + "LGM.CurrentTime".Translate() + ": " + FloatToTime(GenLocalDate.DayPercent(this.Map));
        }

        private void OpenStartSlider()
        {
            // The slider works in whole minutes from 0 to 1439 and stores the minutes divided by
            // 1440, so 510 saves about 0.354 and shows 08:30. Reopening rounds back to the same
            // minute.
            int initialVal = Mathf.RoundToInt(startTime * 1440f);
            Find.WindowStack.Add(new Dialog_Slider((val) => "LGM.OnTime".Translate() + $": {(val / 60):D2}:{(val % 60):D2}", 0, 1439, (val) => { this.startTime = val / 1440f; }, initialVal, 1f));
        }

        private void OpenStopSlider()
        {
            int initialVal = Mathf.RoundToInt(stopTime * 1440f);
            // Same minute scale as the start slider, writing the stop bound instead.
            Find.WindowStack.Add(new Dialog_Slider((val) => "LGM.OffTime".Translate() + $": {(val / 60):D2}:{(val % 60):D2}", 0, 1439, (val) => { this.stopTime = val / 1440f; }, initialVal, 1f));
        }
        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var g in base.GetGizmos()) yield return g;

            yield return new Command_Action
            {
                defaultLabel = "LGM.ActivationTime".Translate(),
                defaultDesc = "LGM.ActivationDuration".Translate(),
                icon = GateIcons.SensorIcons[0],
                action = this.OpenStartSlider
            };

            // The start and stop buttons use icons 0 and 2 of the set the temperature sensor also
            // draws from.
            yield return new Command_Action
            {
                defaultLabel = "LGM.DeactivationTime".Translate(),
                defaultDesc = "LGM.DeactivationDuration".Translate(),
                icon = GateIcons.SensorIcons[2],
                action = this.OpenStopSlider
            };
        }
    }
}
