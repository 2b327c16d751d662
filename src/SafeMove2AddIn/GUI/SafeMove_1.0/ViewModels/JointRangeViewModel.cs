/*
 * Adapts the base joint range to the version 1 configuration types. Every overload chains into the
 * first constructor, which passes straight to the base class. Each configuration-based overload
 * converts the stored lower and upper limits to SI for its joint through the mechanical unit
 * group, and marks the joint enabled.
 */
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class JointRangeViewModel : SafeMoveBase.ViewModels.JointRangeViewModel
    {
        /// <summary>
        /// isEnabled defaults to false. Joints built here without a stored range start disabled
        /// unless the caller passes true, as CreateJoint in the axes range does with its own flag.
        /// </summary>
        public JointRangeViewModel(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled = false)
            :base(undoRedoParent, mechanicalUnitGroup, jointId, lowerLimit, upperLimit, allowInside, isEnabled)
        {
        }

        /// <summary>
        /// JointRange and MJointRange carry their own AllowInside, which is passed through. Each
        /// limit is converted with its own JointID.
        /// </summary>
        public JointRangeViewModel(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.JointRange jr)
            : this(undoRedoParent, mechanicalUnitGroup, jr.JointID, mechanicalUnitGroup.ConvertJointValueToSI(jr.JointID, jr.LowerLimit), mechanicalUnitGroup.ConvertJointValueToSI(jr.JointID, jr.UpperLimit), jr.AllowInside, true)
        { }

        public JointRangeViewModel(IUndoableObject undoRedoParent, SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeMoveConfigurations.Versions._1.MJointRange jr)
            : this(undoRedoParent, mechanicalUnitGroup, jr.JointID, mechanicalUnitGroup.ConvertJointValueToSI(jr.JointID, jr.LowerLimit), mechanicalUnitGroup.ConvertJointValueToSI(jr.JointID, jr.UpperLimit), jr.AllowInside, true)
        { }

        /// <summary>
        /// For MRange, allowInside is always passed as true, and so is isEnabled.
        /// </summary>
        public JointRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, MRange r)
            : this(undoRedoParent, mechanicalUnitGroup, r.JointID, mechanicalUnitGroup.ConvertJointValueToSI(r.JointID, r.LowerLimit), mechanicalUnitGroup.ConvertJointValueToSI(r.JointID, r.UpperLimit), true, true)
        {

        }

        /// <summary>
        /// Range is handled like MRange: its limits are converted to SI, and allowInside and
        /// isEnabled are both true.
        /// </summary>
        public JointRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, Range r)
            : this(undoRedoParent, mechanicalUnitGroup, r.JointID, mechanicalUnitGroup.ConvertJointValueToSI(r.JointID, r.LowerLimit), mechanicalUnitGroup.ConvertJointValueToSI(r.JointID, r.UpperLimit), true, true)
        {

        }
    }
}
