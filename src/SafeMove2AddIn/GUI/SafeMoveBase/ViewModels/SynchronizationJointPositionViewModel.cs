/*
 * Holds one joint's synchronization position as an undoable value that a user edit always keeps
 * within the joint's lower and upper limits. The item's Id is the joint ID, so it can be stored in
 * ID-keyed joint sets.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.UI;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMoveBase.Services;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.Collections;
using SafeMoveCommon.Configuration;
using SafeMoveCommon.ConflictDetection;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    class SynchronizationJointPositionViewModel : UndoableViewModelBase, ISafeFunctionSetItem, IJointInfo
    {
        readonly int jointId;
        /// <summary>
        /// The Undoable attribute marks this field for the undo snapshot that Backup takes in the
        /// setter.
        /// </summary>
        [RobotStudio.API.Core.Undoable]
        double jointPosition;
        
        /// <summary>
        /// The clamping range for JointPosition. It is fixed at construction.
        /// </summary>
        double lowerJointLimit;
        double upperJointLimit;
        
        public int JointId
        {
            get
            {
                return jointId;
            }
        }

        public double JointPosition
        {
            get
            {
                return jointPosition;
            }
            // Backup runs before the assignment so that undo restores the old position. A value
            // outside the range is clamped to the nearest limit before it is stored.
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_SynchronizationJointPositionValue);
                jointPosition = SafeMoveCommon.Utilities.LimitValue(lowerJointLimit, upperJointLimit, value);
                RaisePropertyChanged("JointPosition");
            }
        }

        /// <summary>
        /// Same value as JointId; this property satisfies ISafeFunctionSetItem.
        /// </summary>
        public int Id
        {
            get
            {
                return jointId;
            }
        }

        public SynchronizationJointPositionViewModel(IUndoableObject undoRedoParent,
            int jointId,
            double jointValue,
            double lowerJointLimit,
            double upperJointLimit) : base(undoRedoParent)
        {
            this.lowerJointLimit = lowerJointLimit;
            this.upperJointLimit = upperJointLimit;
            this.jointId = jointId;
            // The initial value is stored as given, without clamping; only later assignments
            // through JointPosition are limited.
            this.jointPosition = jointValue;
        }
    }
}
