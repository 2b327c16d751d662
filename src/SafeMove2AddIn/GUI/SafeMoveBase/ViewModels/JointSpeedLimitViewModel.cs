/*
 * Holds one joint's enabled flag and speed ceiling as undoable state on a tree node tied to a
 * mechanical unit group. The constructor looks up the joint's mechanism to learn whether the joint
 * rotates. That flag then picks the range MaxSpeed is passed through on every later write. Both
 * setters call Backup before writing the field and then raise a property change, and during
 * construction they run inside a SuspendUndoRedoGuard.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveCommon;
using SafeMoveCommon.Collections;

using System;


using SafeMove2AddIn.GUI.Utilities;
using ABB.Robotics.Controllers;
using RobotStudio.Services.RobApi.FileSystem;
using RobotStudio.Services.RobApi;
using RobotStudio.API.Core;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System.Collections.Concurrent;

using SafeMoveCommon.UndoRedo;
using ABB.Robotics.RobotStudio.Controllers;
using SafeMove2AddIn.OnlineMonitorAddIn.OnlineMonitor.ViewModels;
using System.Windows.Controls;
using SafeMove2AddIn.OnlineMonitorAddIn.OnlineMonitor;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Class that store joint speed limits.
    /// </summary>
    internal abstract class JointSpeedLimitViewModel : MechanicalUnitGroupPartWpfTreeNode, IJointInfo, ISafeFunctionSetItem
    {
        /// <summary>
        /// Upper bound for rotating joints, 20π (about 62.83); non-rotating joints use 10 instead.
        /// </summary>
        private const double maximumRotatingSpeed = Math.PI * 20;

        private readonly int jointId;
        /// <summary>
        /// Assigned only in the constructor and read by the MaxSpeed setter; it must be set before
        /// the first MaxSpeed write, or the initial value would get the non-rotating range because
        /// the field defaults to false.
        /// </summary>
        private bool isRotating;

        [Undoable]
        private double maxSpeed;

        [Undoable]
        private bool isEnabled;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            // Backup and the notification happen on every write, even when the new value equals
            // the stored one.
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_IsEnabled);
                isEnabled = value;

                OnPropertyChanged("IsEnabled");
            }
        }

        public int JointId
        {
            get
            {
                return jointId;
            }
        }

        /// <summary>
        /// Maximum speed - the unit depends on the motion type.
        /// </summary>
        public double MaxSpeed
        {
            get
            {
                return maxSpeed;
            }

            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_MaxSpeed);

                // For example, a value of 100 goes to LimitValue with bounds 0 and 20π for a
                // rotating joint, but with bounds 0 and 10 for any other joint.
                if (isRotating)
                {
                    maxSpeed = SafeMoveCommon.Utilities.LimitValue(0, maximumRotatingSpeed, value);
                }
                else
                {
                    maxSpeed = SafeMoveCommon.Utilities.LimitValue(0, 10, value);
                }

                OnPropertyChanged("MaxSpeed");
            }
        }

        /// <summary>
        /// Returns the same 1-based joint number as JointId.
        /// </summary>
        public int Id
        {
            get
            {
                return jointId;
            }
        }

        public JointSpeedLimitViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, int jointId, double maxSpeed, bool isEnabled = false) : base(mechanicalUnitGroup, mechanicalUnitGroup)
        {
            // Joint numbers are 1-based; zero or negative input throws before any mechanism lookup
            // happens.
            if (jointId <= 0)
            {
                throw new ArgumentException($"JointId starts at 1, was: {jointId}");
            }

            MechanismViewModel mechanism = mechanicalUnitGroup.GetMechanism(jointId);

            isRotating = mechanism.IsRotatingJoint(jointId);

            // The initial values go through the public setters, so they get the same range check;
            // the Backup calls those setters make run inside the guard's scope.
            using (SuspendUndoRedoGuard guard = new SuspendUndoRedoGuard(this))
            {
                this.jointId = jointId;

                IsEnabled = isEnabled;
                MaxSpeed = maxSpeed;
            }
        }
    }
}
