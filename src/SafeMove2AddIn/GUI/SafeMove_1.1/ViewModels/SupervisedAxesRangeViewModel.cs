/*
 * Version 1.1 supervised axes range that replaces the activation function built by the 1.0 base
 * with a SignalAndPermanentActivationViewModel for a SAR safety function. Each constructor first
 * lets the base build the range and then swaps the activation function. The signal is carried over
 * from the base's activation function or from the stored Input_ID.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Xml.Serialization;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
    using SafeMoveCommon.UndoRedo;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
    using SafeMoveConfigurations.Versions._1;

    /// <summary>
    /// A Supervised Axes Range (SAR).
    /// </summary>
    internal class SupervisedAxesRangeViewModel : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.SupervisedAxesRangeViewModel
    {
        /// <inheritdoc />
        public SupervisedAxesRangeViewModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, bool allowInside = true)
            : base((SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel)mechanicalUnitGroup, id, allowInside)
        {
            // The right-hand side is evaluated before the assignment, so the base's
            // ActivationFunction.Signal is read and handed to the new function. The group cast
            // throws InvalidCastException unless the group is a 1.0 group or derives from one.
            ActivationFunction = new SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation.SignalAndPermanentActivationViewModel(this,
                (SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel)MechanicalUnitGroup, 
                new SafetyFunctionInfo(SafetyFunctionType.SAR, id, Text), 
                ActivationFunction.Signal);
        }

        /// <inheritdoc />
        public SupervisedAxesRangeViewModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int id, ToolZoneValueSet axesRange)
            : base((SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel)mechanicalUnitGroup, id, axesRange)
        {
            // For a range loaded from configuration, the signal comes from the stored Input_ID.
            ActivationFunction = new SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation.SignalAndPermanentActivationViewModel(this,
                (SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel)MechanicalUnitGroup,
                new SafetyFunctionInfo(SafetyFunctionType.SAR, Id, Text),
                axesRange.Input_ID);
        }

        /// <inheritdoc />
        public SupervisedAxesRangeViewModel(SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, ToolZoneValueSet axesRange)
            : this(mechanicalUnitGroup, axesRange.ValueSetID, axesRange)
        {
        }
    }
}
