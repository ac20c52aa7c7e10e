/*
 * A power building that, on each rare tick, samples the power nets touching its left and right
 * cells and turns each into an on/off input by comparing it with 0.1. It runs the pair through the
 * selected boolean rule. When the rule holds, it produces power at the larger input level with a
 * 50 W floor; otherwise it produces nothing. It rebuilds the map's power nets only when that
 * on/off result flips. The mode is the only saved state, and a button cycles through the eight
 * rules and re-evaluates at once.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace LogicGatesMod
{
    public class Building_LogicGate : Building
    {
        public GateMode currentMode = GateMode.AND;
        private float powerL = 0f;
        private float powerR = 0f;
        /// <summary>
        /// Not saved, so after a load it starts false and the first true result forces a net
        /// rebuild.
        /// </summary>
        private bool lastState = false;
        private CompPowerTrader powerComp;

        private const float WattDaysPerTickToWatts = 60000f;

        public override Graphic Graphic => base.DefaultGraphic;

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            powerComp = this.TryGetComp<CompPowerTrader>();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref currentMode, "currentMode", GateMode.AND);
        }

        public override void TickRare()
        {
            base.TickRare();
            if (!Spawned) return;

            // Correction directionnelle
            Rot4 rot = Rotation;
            // Gauche : Facing - 1 tour
            IntVec3 posL = base.Position + rot.Rotated(RotationDirection.Counterclockwise).FacingCell;
            // Droite : Facing + 1 tour
            IntVec3 posR = base.Position + rot.Rotated(RotationDirection.Clockwise).FacingCell;

            // Left is the facing cell turned counterclockwise and right is the clockwise one, so a
            // gate facing north reads its west and east cells.
            powerL = GetPowerFlowAt(posL);
            powerR = GetPowerFlowAt(posR);

            // Each side counts as true only above 0.1, so a zero or negative net gain reads as
            // false.
            bool result = EvaluateLogic(powerL > 0.1f, powerR > 0.1f);

            // Example under OR: L = 200 and R = 0 outputs max(200, 0, 50) = 200, while L = 20 and
            // R = 30 outputs 50. Under AND, both of these give 0.
            if (powerComp != null)
            {
                // On force la sortie au niveau d'un nœud (max(L, R, 50W))
                powerComp.PowerOutput = result ? Mathf.Max(powerL, Mathf.Max(powerR, 50f)) : 0f;

                // Nets are rebuilt only on a flip; level changes while the state holds just update
                // PowerOutput.
                if (result != lastState)
                {
                    lastState = result;
                    Map.powerNetManager.NotifyDrawersForWireUpdate(this.Position);
                    Map.powerNetManager.Notify_ConnectorWantsConnect(powerComp);
                    Map.powerNetManager.UpdatePowerNetsAndConnections_First();
                }
            }
        }

        /// <summary>
        /// Uses the first power net found among the things on the cell other than the gate, taking
        /// its gain rate scaled by 60000. An out-of-bounds cell or a cell with no net gives 0.
        /// </summary>
        private float GetPowerFlowAt(IntVec3 cell)
        {
            if (!cell.InBounds(Map)) return 0f;
            var things = cell.GetThingList(Map);
            for (int i = 0; i < things.Count; i++)
            {
                if (things[i] == this) continue;
                var comp = things[i].TryGetComp<CompPower>();
                if (comp?.PowerNet != null) return comp.PowerNet.CurrentEnergyGainRate() * WattDaysPerTickToWatts;
            }
            return 0f;
        }

        private bool EvaluateLogic(bool a, bool b)
        {
            switch (currentMode)
            {
                case GateMode.AND: return a && b;
                case GateMode.OR: return a || b;
                case GateMode.XOR: return a ^ b;
                case GateMode.NAND: return !(a && b);
                case GateMode.NOR: return !(a || b);
                case GateMode.XNOR: return a == b;
                case GateMode.IMPLY: return !a || b;
                case GateMode.NIMPLY: return a && !b;
                default: return false;
            }
        }

        public override string GetInspectString()
        {
            return base.GetInspectString() + "\n" +
                   "LGM.Logic".Translate() + $": {currentMode}" + "\n" +
                   // Format F0 : Arrondit la puissance sans décimale
                   "LGM.InL".Translate() + $": {powerL:F0}W | " + "LGM.InR".Translate() + $": {powerR:F0}W" + "\n" +
                   "LGM.Result".Translate() + $": {(lastState ? "LGM.On".Translate() : "LGM.Off".Translate())} (" + "LGM.Output".Translate() + $": {powerComp.PowerOutput:F0}W)";
        }

        private void CycleMode()
        {
            // Modulo 8 wraps NIMPLY back to AND and keeps the int a valid GateIcons.Icons index,
            // so the enum must keep these eight members in this order.
            this.currentMode = (GateMode)(((int)this.currentMode + 1) % 8);
            SoundDefOf.Click.PlayOneShot(new TargetInfo(this.Position, this.Map));
            // Re-evaluates at once so the new rule applies without waiting for the next rare tick.
            TickRare();
        }

        public override System.Collections.Generic.IEnumerable<Gizmo> GetGizmos()
        {
            foreach (var g in base.GetGizmos()) yield return g;
            var cmd = new Command_Action();
            cmd.defaultLabel = "LGM.ChangeLogicCommand".Translate();
            cmd.defaultDesc = "LGM.ChangeLogicCommand.Desc".Translate();
            cmd.icon = GateIcons.Icons[(int)this.currentMode];
            cmd.action = this.CycleMode;
            yield return cmd;
        }

        public enum GateMode
        {
            AND,
            OR,
            XOR,
            NAND,
            NOR,
            XNOR,
            IMPLY,
            NIMPLY
        }
    }
}
