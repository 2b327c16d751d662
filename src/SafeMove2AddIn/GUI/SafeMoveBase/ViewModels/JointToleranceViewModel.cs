/*
 * Holds a joint's tolerance and enabled flag as undoable state, with the allowed tolerance range
 * fixed at construction. Tolerance writes pass through LimitValue with those bounds, and a write
 * is recorded and announced only when the result differs from the stored value. IsEnabled writes
 * are always recorded and announced.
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
using SafeMoveCommon.Extensions;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Abstract class that store instances of SY_TUN_DUAL or SY_TUN_TRPL.
    /// </summary>
    internal abstract class JointToleranceViewModel : UndoableViewModelBase, ISafeFunctionSetItem, IJointInfo
    {
        private readonly int jointId;

        [Undoable]
        private double tolerance;

        [Undoable]
        private bool isEnabled;

        private double maxTolerance;

        private double minTolerance;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                Backup(TranslatableStrings.Instance.UNDO_Edit_IsEnabled);
                isEnabled = value;

                RaisePropertyChanged("IsEnabled");
            }
        }

        public int JointId
        {
            get
            {
                return jointId;
            }
        }

        public double Tolerance
        {
            get
            {
                return tolerance;
            }

            set
            {
                // Bounds are passed minimum first here, while the constructor takes maximum before
                // minimum.
                double newTolerance = SafeMoveCommon.Utilities.LimitValue(minTolerance, maxTolerance, value);

                // Because equal results are skipped, setting a value that maps to the current
                // tolerance adds no undo step and raises no notification.
                if (tolerance != newTolerance)
                {
                    Backup(TranslatableStrings.Instance.UNDO_Edit_Tolerance);
                    tolerance = newTolerance;

                    RaisePropertyChanged("Tolerance");
                }
            }
        }

        public int Id
        {
            get
            {
                return jointId;
            }
        }

        /// <summary>
        /// Note the parameter order: maxTolerance comes before minTolerance.
        /// </summary>
        public JointToleranceViewModel(IUndoableObject undoRedoParent, int jointId, double tolerance, double maxTolerance, double minTolerance, bool isEnabled = false) : base(undoRedoParent)
        {
            if (jointId <= 0)
            {
                throw new ArgumentException($"JointId starts at 1, was: {jointId}");
            }

            this.jointId = jointId;
            // Fields are written directly, so the initial tolerance bypasses LimitValue, no Backup
            // is taken and no change is raised. The range fields can come after it because nothing
            // here reads them yet.
            this.tolerance = tolerance;
            this.isEnabled = isEnabled;

            this.maxTolerance = maxTolerance;
            this.minTolerance = minTolerance;
        }
    }
}
