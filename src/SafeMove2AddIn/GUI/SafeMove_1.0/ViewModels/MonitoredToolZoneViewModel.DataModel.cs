using SafeMoveCommon.UndoRedo;
using System.Linq;
using Vector = SafeMoveCommon.Math.Vector2D;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal partial class MonitoredToolZoneViewModel
    {
        /// <summary>
        /// Stored values are in millimetres and converted to metres. Vertices are sorted by PosID,
        /// so the order of MPos in the file does not matter. MinSpeed is taken only when
        /// MinSpeedSpecified is set; otherwise it is null.
        /// </summary>
        public MonitoredToolZoneViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, SafeMoveConfigurations.Versions._1.MZone zone, bool isMinSpeedVisible)
            : this(mechanicalUnitGroup, id, UnitConverter.ConvertMilliMeterToMeter(zone.MDimension_Z.Pos_Z_upper),
                   UnitConverter.ConvertMilliMeterToMeter(zone.MDimension_Z.Pos_Z_lower),
                   zone.MPos.OrderBy(p => p.PosID).Select(p => new Vector(UnitConverter.ConvertMilliMeterToMeter(p.Pos_X), UnitConverter.ConvertMilliMeterToMeter(p.Pos_Y))),
                   zone.MaxSpeed, zone.MinSpeedSpecified ? zone.MinSpeed : (double?)null, isMinSpeedVisible, zone.AllowInside, zone.MRange, zone.MToolOrient)
        {
            // The loaded output signal is applied inside the guard.
            using (new SuspendUndoRedoGuard(ViolationFunction))
            {
                ViolationFunction.TrySetSignal(zone.Output_ID);
            }
        }
    }
}
