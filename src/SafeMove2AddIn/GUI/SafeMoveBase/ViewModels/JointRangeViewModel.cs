/*
 * Represents a user-editable range on one joint, with undoable lower and upper limits, an
 * inside/outside flag and an enabled flag. Each setter records an undo backup before it changes
 * its field. The limits are kept within the joint's configured bounds from JointLimitViewModel,
 * and each limit is also bounded by the other one. The constructor finds the joint's mechanism in
 * the group to get those bounds and to learn whether the joint rotates.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using RobotStudio.API.Core;
    using SafeMove2AddIn.GUI.Base;
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.ViewModels;
    using SafeMoveCommon;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Extensions;
    using SafeMoveCommon.Geometries;
    using SafeMoveCommon.UndoRedo;
    using System;
    using System.Linq;
    internal abstract class JointRangeViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode, ISafeFunctionSetItem, IJointInfo
    {
        private readonly int jointId;

        /// <summary>
        /// The Undoable-marked fields are the state that undo/redo captures when Backup is called.
        /// </summary>
        [Undoable]
        private double lowerLimit;
        [Undoable]
        private double upperLimit;
        [Undoable]
        private bool allowInside;
        [Undoable]
        private bool isEnabled;

        /// <summary>
        /// The configured bounds that the two limit setters keep the user's values within.
        /// </summary>
        private JointLimitViewModel jointLimit;

        public int JointId
        {
            get
            {
                return this.jointId;
            }
        }

        public double LowerLimit
        {
            set
            {
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_LowerLimit);
                // LimitValue gets the configured lower bound and the current upper limit as its
                // range, so the lower limit cannot pass the upper one.
                this.lowerLimit = SafeMoveCommon.Utilities.LimitValue(this.jointLimit.LowerBound, this.UpperLimit, value);
                OnPropertyChanged("LowerLimit");
            }

            get
            {
                return this.lowerLimit;
            }
        }

        public double UpperLimit
        {
            get
            {
                return this.upperLimit;
            }
            set
            {
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_UpperLimit);
                // The range here runs from the current lower limit to the configured upper bound,
                // mirroring the lower-limit setter.
                this.upperLimit = SafeMoveCommon.Utilities.LimitValue(this.LowerLimit, this.jointLimit.UpperBound, value);
                OnPropertyChanged("UpperLimit");
            }
        }

        public bool AllowInside
        {
            get
            {
                return this.allowInside;
            }
            set
            {
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_AllowInside);
                this.allowInside = value;
                OnPropertyChanged("AllowInside");
            }
        }

        public bool IsRotating
        {
            get;
            private set;
        }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                this.Backup(TranslatableStrings.Instance.UNDO_Edit_IsEnabled);
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Both Id and JointId return the joint id.
        /// </summary>
        public int Id
        {
            get
            {
                return jointId;
            }
        }

        public JointRangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled = true) :
            base(undoRedoParent, mechanicalUnitGroup, mechanicalUnitGroup.GetMechanism(jointId))
        {
            // The base constructor already looked up the mechanism, so this check runs after that
            // lookup.
            if (jointId <= 0)
            {
                throw new ArgumentException("JointId starts at 1, was: " + jointId);
            }
            var mechanism = mechanicalUnitGroup.GetMechanism(jointId);
            // First throws if the mechanism has no joint limit with this id.
            this.jointLimit = mechanism.JointLimits.First((jl) => jl.JointId == jointId);
            this.IsRotating = mechanism.IsRotatingJoint(jointId);
            this.jointId = jointId;
            this.isEnabled = isEnabled;
            this.allowInside = allowInside;
            // The fields start at the full configured bounds, so the setters below check each
            // requested value against valid neighbours.
            this.lowerLimit = this.jointLimit.LowerBound;
            this.upperLimit = this.jointLimit.UpperBound;

            // The requested limits go through the setters with undo suspended, so they are bounded
            // without making undo steps. Lower is set first, checked against the full upper bound,
            // and then upper is checked against the new lower value.
            using (new SafeMoveCommon.UndoRedo.SuspendUndoRedoGuard(this))
            {
                this.LowerLimit = lowerLimit;
                this.UpperLimit = upperLimit;
            }
        }
    }
}
