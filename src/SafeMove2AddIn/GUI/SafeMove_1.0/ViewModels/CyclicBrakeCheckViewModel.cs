/*
 * Holds the cyclic brake check settings for one mechanical unit group, plus a per-joint enable
 * flag. Each numeric setter records an undo step, bounds its value with LimitValue and raises a
 * change notification. The constructor sets defaults while undo/redo is suspended. GetDataModel
 * turns the settings into a BrakeCheck, and LoadConfig reads one back. A disabled check and a null
 * BrakeCheck map to each other, so a disabled check round-trips as an absent section. MaxSpeed is
 * kept in SI units here and converted at both edges.
 */
using System.Linq;
using ABB.Robotics.Controllers;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMoveCommon;
using RobotStudio.API.Core;
using RobotStudio.API.Internal;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// Per-joint brake check entry. Id returns JointId, so the joint number is its set key.
    /// IsEnabled has no Backup call, so toggling it alone records no undo step here.
    /// </summary>
    internal class BrakeCheckJoint: SafeMoveCommon.GUI.ViewModels.ViewModelBase, ISafeFunctionSetItem, IJointInfo
    {
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; RaisePropertyChanged("IsEnabled"); }
        }
        private bool isEnabled;

        public int Id
        {
            get { return this.JointId; }
        }

        public int JointId { get; private set; }

        public BrakeCheckJoint(int jointId, bool isEnabled)
        {
            this.JointId = jointId;
            this.IsEnabled = isEnabled;
        }
    }

    internal class CyclicBrakeCheckViewModel: AxesViewModelBase<BrakeCheckJoint>
    {
        /// <summary>
        /// Every field below is marked Undoable, and every matching setter calls Backup with its
        /// own undo caption before it writes.
        /// </summary>
        [Undoable]
        private double cycle;
        [Undoable]
        private bool warningOnly;
        [Undoable]
        private double preWarning;
        [Undoable]
        private double maxSpeed;
        [Undoable]
        private double minExpectedControlError;
        [Undoable]
        private double maxAllowedTestTime;
        [Undoable]
        private double standstillTolerance;
        [Undoable]
        private bool isEnabled;

        public double Cycle
        {
            get { return this.cycle; }
            // Cycle passes through LimitValue with bounds 12 and 720. The constructor default of
            // 200 lies inside them.
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_Cycle); this.cycle = SafeMoveCommon.Utilities.LimitValue(12d, 720d, value); OnPropertyChanged("Cycle"); }
        }

        public bool WarningOnly
        {
            get { return this.warningOnly; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_WarningOnly); this.warningOnly = value; OnPropertyChanged("WarningOnly"); }
        }

        public double PreWarning
        {
            get { return this.preWarning; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_PreWarning); this.preWarning = SafeMoveCommon.Utilities.LimitValue(1d, 11d, value); OnPropertyChanged("PreWarning"); }
        }

        public double MaxSpeed
        {
            get { return this.maxSpeed; }
            // The bounds 0.1 and 0.25 apply to the SI value. The conversion to controller units
            // happens only in GetDataModel and LoadConfig.
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_MaxSpeed); this.maxSpeed = SafeMoveCommon.Utilities.LimitValue(0.1, 0.25, value); OnPropertyChanged("MaxSpeed"); }
        }

        public double MinExpectedControlError
        {
            get { return this.minExpectedControlError; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_MinExpectedControlError); this.minExpectedControlError = SafeMoveCommon.Utilities.LimitValue(0.01, 1.0, value); OnPropertyChanged("MinExpectedControlError"); }
        }

        public double MaxAllowedTestTime
        {
            get { return this.maxAllowedTestTime; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_MaxAllowedTestTime); this.maxAllowedTestTime = SafeMoveCommon.Utilities.LimitValue(1d, 100d, value); OnPropertyChanged("MaxAllowedTestTime"); }
        }

        public double StandstillTolerance
        {
            get { return this.standstillTolerance; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_StandstillTolerance); this.standstillTolerance = SafeMoveCommon.Utilities.LimitValue(0d, 100d, value); OnPropertyChanged("StandstillTolerance"); }
        }

        /// <summary>
        /// The brake check is a single item per group, so its Id is fixed at 0.
        /// </summary>
        public override int Id
        {
            get { return 0; }
        }

        public JointSeparator<BrakeCheckJoint> SeparatedJoints
        {
            get { return this.separatedJoints; }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { Backup(TranslatableStrings.Instance.UNDO_BrakeCheck_IsEnabled); this.isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public CyclicBrakeCheckViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup, mechanicalUnitGroup, true, true, QuantityEx.None, QuantityEx.None)
        {
            Text = TranslatableStrings.Instance.CAPTION_TreeNode_CyclicBrakeCheck;
            Image = ImageHelper.LoadWPFImage("CyclicBrakeCheck.png");
            Tag = this;
            // The defaults are assigned under the guard so that building the node adds no undo
            // history. Each one is inside its setter's bounds: PreWarning 6 lies in 1..11,
            // MaxSpeed 0.25 sits at its upper bound and MinExpectedControlError 0.02 lies in
            // 0.01..1.0.
            using (new SuspendUndoRedoGuard(this))
            {
                this.Cycle = 200;
                this.WarningOnly = false;
                this.PreWarning = 6;
                this.MaxAllowedTestTime = 100;
                this.MinExpectedControlError = 0.02;
                this.MaxSpeed = 0.25;
                this.StandstillTolerance = 2;
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The limits, allowInside and isEnabled arguments are ignored, so every joint the base
        /// creates starts enabled.
        /// </summary>
        protected override BrakeCheckJoint CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            return new BrakeCheckJoint(jointId, true);
        }

        internal BrakeCheck GetDataModel()
        {
            // Returning null when disabled matches LoadConfig, which treats a null BrakeCheck as
            // disabled.
            if (!this.IsEnabled)
            {
                return null;
            }

            BrakeCheck bc = new BrakeCheck();
            bc.Cycle = this.Cycle;
            // Each joint maps to one data-model entry, and Deactivate is the inverse of IsEnabled.
            // For example, a joint with IsEnabled false is written as Deactivate true.
            bc.Joint = (from j in joints
                        select new SafeMoveConfigurations.Versions._1.BrakeCheckJoint
                        {
                            JointID = j.JointId,
                            Deactivate = !j.IsEnabled
                        }).ToArray();
            bc.MaxAllowedTestTime = this.MaxAllowedTestTime;
            // The SI value is converted to controller units here. LoadConfig applies the inverse
            // conversion on the way in.
            bc.MaxSpeed = SafeMoveToSIUnitsConverter.ConvertSISpeedToSafeMove(this.MaxSpeed);
            bc.MinExpectedControlError = this.MinExpectedControlError;
            bc.PreWarning = this.PreWarning;
            bc.Standstill_Tol_CBC = this.StandstillTolerance;
            bc.WarningOnly = this.WarningOnly;

            return bc;
        }

        internal void LoadConfig(BrakeCheck brakeCheck)
        {
            // This assignment is outside any guard, so the IsEnabled setter's Backup runs normally
            // on this path.
            if (brakeCheck == null)
            {
                IsEnabled = false;
                return;
            }

            using (new SuspendUndoRedoGuard(this))
            {
                // IsEnabled is set first, and then each value goes through its setter, so loaded
                // values are bounded the same way as edited ones.
                this.IsEnabled = true;
                this.Cycle = brakeCheck.Cycle;
                this.MaxAllowedTestTime = brakeCheck.MaxAllowedTestTime;
                this.MaxSpeed = SafeMoveToSIUnitsConverter.ConvertSafeMoveSpeedToSI(brakeCheck.MaxSpeed);
                this.MinExpectedControlError = brakeCheck.MinExpectedControlError;
                this.PreWarning = brakeCheck.PreWarning;
                this.StandstillTolerance = brakeCheck.Standstill_Tol_CBC;
                this.WarningOnly = brakeCheck.WarningOnly;
                // When the loaded config has no joint array, the existing joint list is left
                // untouched.
                if (brakeCheck.Joint != null)
                {
                    // Deactivate is inverted back into IsEnabled, mirroring GetDataModel.
                    this.UpdateJoints((from j in brakeCheck.Joint
                                       select new BrakeCheckJoint(j.JointID, !j.Deactivate)));
                }
            }
        }
    }
}
