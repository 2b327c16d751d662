/*
 * Models the operational safety range of a mechanical unit group as per-joint ranges with an
 * on/off switch, and maps it to and from OSR_Definition. Loading a definition switches the range
 * on and fills the joints with limits and tolerance converted to SI units. Writing it back
 * converts them again, and yields null when the range is off. A disabled range and an absent
 * definition therefore round-trip to each other.
 */
using System.Linq;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using RobotStudio.API.Internal;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.Images;
using SafeMoveConfigurations.Versions._1;
using RobotStudio.API.Core;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class OperationalSafetyRangeViewModel : AxesViewModelBase<OSRRangeViewModel>
    {
        public override int Id => 0;

        [Undoable]
        bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_IsEnabled);
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public JointSeparator<OSRRangeViewModel> SeparatedOSR => separatedJoints;

        public OperationalSafetyRangeViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup, mechanicalUnitGroup, true, true, QuantityEx.Angle, QuantityEx.Length)
        {
            Text = TranslatableStrings.Instance.CAPTION_TreeNode_OperationalSafetyRange;
            Tag = this;
            Image = ImageHelper.LoadWPFImage("OperationalSafetyRange.png");
            isEnabled = false;
        }

        /// <summary>
        /// Joints created through the base class are built from only the id and the two limits.
        /// </summary>
        protected override OSRRangeViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new OSRRangeViewModel(this, MechanicalUnitGroup, jointId, lowerLimit, upperLimit);
        }

        internal void LoadConfig(OSR_Definition osr)
        {
            // A missing definition, or one with no OSR array, turns the range off through the
            // field. Neither an undo step nor a change notification follows.
            if (osr == null || osr.OSR == null)
            {
                isEnabled = false;
                return;
            }

            isEnabled = true;

            // UpdateJoints receives one entry per OSR element. Each limit and the tolerance go
            // through ConvertJointValueToSI for that element's JointID.
            UpdateJoints(osr.OSR.Select(o => new OSRRangeViewModel(this, MechanicalUnitGroup, o.JointID,
                SafeMoveToSIUnitsConverter.ConvertJointValueToSI(MechanicalUnitGroup, o.JointID, o.LowerLimit),
                SafeMoveToSIUnitsConverter.ConvertJointValueToSI(MechanicalUnitGroup, o.JointID, o.UpperLimit),
                SafeMoveToSIUnitsConverter.ConvertJointValueToSI(MechanicalUnitGroup, o.JointID, o.Tolerance))));
        }

        internal OSR_Definition GetDataModel()
        {
            if (!IsEnabled)
            {
                return null;
            }

            return new OSR_Definition()
            {
                OSR = joints.Select(o => new OSR()
                {
                    JointID = o.JointId,
                    LowerLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, o.JointId, o.LowerLimit, true),
                    UpperLimit = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, o.JointId, o.UpperLimit, true),
                    Tolerance = SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(MechanicalUnitGroup, o.JointId, o.Tolerance, true)
                }).ToArray()
            };
        }
    }
}
