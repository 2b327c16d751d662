/*
 * Maps a version 1 joint tolerance to and from both the supervised Standstill record and the
 * monitored MLowspeed record. The base class receives the tolerance together with the fixed values
 * 0.5 and 0.01 and an enabled flag.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class JointToleranceViewModel : SafeMoveBase.ViewModels.JointToleranceViewModel
    {
        public JointToleranceViewModel(IUndoableObject undoRedoParent, int jointId, double tolerance, bool isEnabled = false) 
            : base(undoRedoParent, jointId, tolerance, 0.5, 0.01, isEnabled)
        { }

        /// <summary>
        /// The Supervision text is compared with "enabled" ignoring case, so "ENABLED" gives true
        /// and any other text gives false. A null Supervision throws before the base is reached.
        /// </summary>
        public JointToleranceViewModel(IUndoableObject undoRedoParent, Standstill standstill)
            : this(undoRedoParent, standstill.JointID, standstill.Tolerance, standstill.Supervision.Equals("enabled", System.StringComparison.InvariantCultureIgnoreCase))
        { }

        public JointToleranceViewModel(IUndoableObject undoRedoParent, MLowspeed standstill)
            : this(undoRedoParent, standstill.JointID, standstill.Tolerance, standstill.Supervision.Equals("enabled", System.StringComparison.InvariantCultureIgnoreCase))
        { }

        /// <summary>
        /// Writes "enabled" or "disabled" in lower case, so a loaded "Enabled" is saved as
        /// "enabled".
        /// </summary>
        internal Standstill GetSupervisedDataModel()
        {
            return new Standstill() { JointID = this.JointId, Tolerance = Tolerance, Supervision = IsEnabled ? "enabled" : "disabled" };
        }

        internal MLowspeed GetMonitoredDataModel()
        {
            return new MLowspeed() { JointID = this.JointId, Tolerance = Tolerance, Supervision = IsEnabled ? "enabled" : "disabled" };
        }
    }
}
