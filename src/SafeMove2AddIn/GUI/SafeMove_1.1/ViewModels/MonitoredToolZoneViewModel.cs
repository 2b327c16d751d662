/*
 * Version 1.1 monitored tool zone that adds an include-elbow flag and a minimum tool speed to the
 * 1.0 zone. The constructors set both with undo/redo suspended, and GetDataModel writes them back
 * into the MZone data model.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Collections.Generic;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
    using SafeMoveCommon.Math;
    using SafeMoveCommon.UndoRedo;
    using SafeMoveConfigurations.Versions._1;

    /// <summary>
    /// A MonitoredToolZone.
    /// </summary>
    internal class MonitoredToolZoneViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MonitoredToolZoneViewModel
    {
        /// <inheritdoc />
        public MonitoredToolZoneViewModel(
            SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id,
            double top, double bottom, IEnumerable<Vector2D> points, bool includeElbow = false)
            : base(mechanicalUnitGroup, id, top, bottom, points, true)
        {
            // A fresh zone starts with MinSpeed 0 and the given elbow flag. Both are set inside
            // SuspendUndoRedoGuard so these starting values are not recorded as edits.
            using (new SuspendUndoRedoGuard(this))
            {
                SafeToolZone.IncludeElbow = includeElbow;
                SafeToolSpeed.MinSpeed = 0;
            }
        }

        /// <inheritdoc />
        public MonitoredToolZoneViewModel(
            SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, MZone zone)
            : base(mechanicalUnitGroup, id, zone, true)
        {
            using (new SuspendUndoRedoGuard(this))
            {
                SafeToolZone.IncludeElbow = zone.IncludeElbow;
                // A MinSpeed already loaded from the zone is kept; only a missing one defaults to
                // 0.
                if (!SafeToolSpeed.MinSpeed.HasValue)
                {
                    SafeToolSpeed.MinSpeed = 0;
                }
            }
        }

        /// <inheritdoc />
        public MonitoredToolZoneViewModel(
            SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, MZone zone)
            : this(mechanicalUnitGroup, zone.ZoneID, zone)
        {
        }

        internal override MZone GetDataModel()
        {
            MZone newZone = base.GetDataModel();
            // An unset elbow flag is saved as false. IncludeElbowSpecified is always true, so the
            // flag is always serialized.
            newZone.IncludeElbow = SafeToolZone.IncludeElbow ?? false;
            newZone.IncludeElbowSpecified = true;
            // MinSpeed is converted from SI units to SafeMove units only when present. Otherwise 0
            // is stored but MinSpeedSpecified is false, so no value is serialized.
            newZone.MinSpeedSpecified = SafeToolSpeed.MinSpeed.HasValue;
            newZone.MinSpeed = SafeToolSpeed.MinSpeed.HasValue
                                   ? SafeMoveToSIUnitsConverter.ConvertSISpeedToSafeMove(SafeToolSpeed.MinSpeed.Value)
                                   : 0;

            return newZone;
        }
    }
}
