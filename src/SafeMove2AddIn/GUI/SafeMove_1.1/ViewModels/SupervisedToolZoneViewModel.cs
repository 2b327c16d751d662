/*
 * Version 1.1 supervised tool zone that adds the include-elbow flag to the 1.0 zone and replaces
 * its activation function. Each constructor ends in the private Initialize, which sets the flag
 * with undo/redo suspended and builds an STZ SignalAndPermanentActivationViewModel for the given
 * input id. GetDataModel writes the flag back into the Zone.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
    using SafeMoveCommon.Math;
    using SafeMoveCommon.UndoRedo;
    using SafeMoveConfigurations.Versions._1;

    /// <summary>
    /// A supervised tool zone (STZ).
    /// </summary>
    internal class SupervisedToolZoneViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SupervisedToolZoneViewModel
    {
        /// <inheritdoc />
        public SupervisedToolZoneViewModel(SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup,
                                           int id, double top, double bottom, IEnumerable<Vector2D> points,
                                           bool includeElbow = false)
            : base(mechanicalUnitGroup, id, top, bottom, points)
        {
            // A new zone keeps the signal id already chosen by the base activation function.
            Initialize(includeElbow, ActivationFunction.Signal.SignalId);
        }

        /// <inheritdoc />
        public SupervisedToolZoneViewModel(SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, Zone zone)
            : base(mechanicalUnitGroup, id, zone)
        {
            // A loaded zone takes both the elbow flag and the input id from the stored Zone.
            Initialize(zone.IncludeElbow, zone.Input_ID);
        }

        /// <inheritdoc />
        public SupervisedToolZoneViewModel(SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, Zone zone)
            : this(mechanicalUnitGroup, zone.ZoneID, zone)
        {

        }

        internal override Zone GetDataModel()
        {
            Zone newZone = base.GetDataModel();
            // An unset flag is saved as false and is always marked as specified, so it is always
            // serialized.
            newZone.IncludeElbow = SafeToolZone.IncludeElbow ?? false;
            newZone.IncludeElbowSpecified = true;

            return newZone;
        }

        private void Initialize(bool includeElbow, int inputId)
        {

            // Here the guard wraps SafeToolZone, the object whose property is being set.
            using (new SuspendUndoRedoGuard(SafeToolZone))
            {
                SafeToolZone.IncludeElbow = includeElbow;
            }

            // Id and Text are read from this zone after the base constructor has run, and are used
            // for the STZ function info.
            ActivationFunction = new SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation.SignalAndPermanentActivationViewModel(this,
                (SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel)MechanicalUnitGroup,
                new SafetyFunctionInfo(SafetyFunctionType.STZ, Id, Text), 
                inputId);
        }
    }
}
