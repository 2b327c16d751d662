/*
 * Describes one joint of a mechanism. Servo lag and delay are undoable, range-bound settings,
 * while the com_offset value, transmission and measurement channel are loaded from the controller
 * configuration. Construction only sets defaults and references, so ReadCFGValues must be awaited
 * before Transmission, MeasurementChannel or commOffset hold data. That method reads the offset
 * through the errors validator, then builds the transmission and the measurement channel in turn,
 * handing each the same errors and warnings validators. GetMotorCommOffsetForJoint walks a chain
 * of MOC configuration records from the joint to its motor calibration.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

using SafeMoveCommon;

using System;


using SafeMove2AddIn.GUI.Utilities;
using ABB.Robotics.Controllers;
using RobotStudio.Services.RobApi.FileSystem;
using RobotStudio.Services.RobApi;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System.Collections.Concurrent;

using SafeMoveCommon.UndoRedo;
using ABB.Robotics.RobotStudio.Controllers;
using SafeMove2AddIn.OnlineMonitorAddIn.OnlineMonitor.ViewModels;
using System.Threading.Tasks;
using System.Windows.Controls;
using ABB.Robotics.ObjectStudio;
using SafeMoveCommon.Extensions;
using ParameterValidator = SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities.ParameterValidator;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    /// <summary>
    /// Class that store instances of JointViewModel.
    /// </summary>
    internal class JointViewModel : MechanicalUnitGroupPartWpfTreeNode
    {
        /// <summary>
        /// Taken from the joint limit passed in, so the joint and its limit always share a number.
        /// </summary>
        private readonly int jointId;

        [RobotStudio.API.Core.Undoable]
        private double servoLag;
        [RobotStudio.API.Core.Undoable]
        private double servoDelay;
        /// <summary>
        /// Written only by ReadCFGValues and stays 0 until that method has run.
        /// </summary>
        protected double commOffset;

        /// <summary>
        /// Passed on to the transmission and measurement channel factories, so all three reads use
        /// the same validators.
        /// </summary>
        protected ParameterValidator errors;
        protected ParameterValidator warnings;

        public int JointId
        {
            get
            {
                return jointId;
            }
        }

        public double ServoLag
        {
            get
            {
                return servoLag;
            }

            // Each write calls Backup first and then passes the value to LimitValue with bounds 0
            // and 1000.
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_JointServoLag);
                servoLag = SafeMoveCommon.Utilities.LimitValue(0d, 1000d, value);

                OnPropertyChanged("ServoLag");
            }
        }

        public double ServoDelay
        {
            get
            {
                return servoDelay;
            }

            // Bounds here are 2 and 15, so the constructor's default of 3.0 lies inside them.
            set
            {
                Backup(TranslatableStrings.Instance.UNDO_JointServoDelay);
                servoDelay = SafeMoveCommon.Utilities.LimitValue(2d, 15d, value);

                OnPropertyChanged("ServoDelay");
            }
        }

        /// <summary>
        /// Stores transmission directive.
        /// </summary>
        public TransmissionViewModel Transmission { get; private set; }

        /// <summary>
        /// Stores measurement channel.
        /// </summary>
        public MeasurementChannelViewModel MeasurementChannel { get; private set; }

        /// <summary>
        /// Stores the JointLimitViewModel.
        /// </summary>
        public JointLimitViewModel JointLimit { get; private set; }

        public JointViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism, JointLimitViewModel jointLimit, ParameterValidator errors, ParameterValidator warnings)
            : base(associatedMechanism, mechanicalUnitGroup, associatedMechanism)
        {
            JointLimit = jointLimit;
            jointId = jointLimit.JointId;

            // Defaults go straight into the fields, bypassing Backup and the range checks, so
            // building a joint adds no undo step.
            servoLag = 5.0;
            servoDelay = 3.0;

            this.errors = errors;
            this.warnings = warnings;
        }

        /// <summary>
        /// Resolves the mechanism from the joint limit's number, so callers need only the group and
        /// the limit.
        /// </summary>
        public JointViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, JointLimitViewModel jointLimit, ParameterValidator errors, ParameterValidator warnings) : this(mechanicalUnitGroup, mechanicalUnitGroup.GetMechanism(jointLimit.JointId), jointLimit, errors, warnings)
        {
            
        }

        /// <summary>
        /// Overridable hook with no body at this level.
        /// </summary>
        internal virtual void PostReadCFGValues()
        {

        }

        internal virtual async Task ReadCFGValues()
        {
            // This will call back to the controller
            commOffset = await errors.ReadCFGWithErrorHandling(() => GetMotorCommOffsetForJoint(), 0, TranslatableStrings.Instance.Text_CFGParameter_MotorCommOffset);

            // Runs after the offset read and before the measurement channel is built; each step
            // awaits the one before, so the three controller reads never overlap.
            Transmission = await TransmissionViewModel.CreateTransmission(this, AssociatedMechanism, JointId, errors, warnings);
            MeasurementChannel = await MeasurementChannelViewModel.CreateMeasurementChannel(this, AssociatedMechanism, jointId, errors, warnings);
        }

        private async Task<double> GetMotorCommOffsetForJoint()
        {
            // Without a controller connection the method throws instead of returning a value.
            if (MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out RobControllerConnection connection) == false)
            {
                throw new InvalidOperationException("Could not connect to controller");
            }

            // The group-wide JointId is mapped to the mechanism's own joint number before the
            // joint name is looked up.
            string motJointName = await connection.Configuration.GetJointName(AssociatedMechanism.CFGType, AssociatedMechanism.Name, AssociatedMechanism.GetMechanismJointId(JointId), true);

            // The joint's record names its drive system. That drive system's use_motor entry is
            // then read with TryGetAttributeValue, which is given null as the value to return when
            // the entry is absent.
            string motJointDriveSystem = await connection.Configuration.GetAttributeValue<string>("MOC", "JOINT", motJointName, "use_drive_system");
            string motDriveSystemName = await connection.Configuration.TryGetAttributeValue<string>("MOC", "DRIVE_SYSTEM", motJointDriveSystem, "use_motor", null);

            // When the drive system gives no motor, the Name of the MOTOR record named after the
            // joint is used instead.
            if (motDriveSystemName == null)
            {
                motDriveSystemName = await connection.Configuration.GetAttributeValue<string>("MOC", "MOTOR", motJointName, "Name");
            }
            // The motor's use_motor_calib entry names the MOTOR_CALIB record whose com_offset is
            // returned.
            string motMotorCalib = await connection.Configuration.GetAttributeValue<string>("MOC", "MOTOR", motDriveSystemName, "use_motor_calib");

            return await connection.Configuration.GetAttributeValue<double>("MOC", "MOTOR_CALIB", motMotorCalib, "com_offset");
        }
    }
}
