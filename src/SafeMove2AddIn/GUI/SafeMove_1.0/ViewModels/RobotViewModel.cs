/*
 * Adapts the shared robot, global axis speed, tool speed and tool zone view models to the version
 * 1 SafeMove configuration. CreateEmptyRobot builds a robot and reads its controller
 * configuration. For a robot moved by another unit, the base frame translation is cleared on read
 * and written as zero, so only its orientation reaches the Robot record. Apart from the start
 * speed offset, LoadConfig takes nothing from the record. It compares the serial number, axis
 * count, coordination flag, base frame and joint limits with the controller-read values and
 * records mismatches as warnings. GlobalSafeAxesSpeedViewModel maps JointSpeed_Supervision, with
 * its per-joint speed limits, activation signal and stop mode, in both directions.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations.SafeMove;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.VirtualController;
using RobotStudio.UI.Controller;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMove_1.Utilities;
using SafeMove2AddIn.GUI.SafeMoveBase;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GUI = SafeMove2AddIn.GUI;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    class RobotViewModel : GUI.SafeMoveBase.ViewModels.RobotViewModel
    {
        /// <summary>
        /// When true, Initialize clears ElbowOffset after the base initialization; CreateEmptyRobot
        /// always passes true, which is also the constructor default.
        /// </summary>
        bool overrideElbowOffset;
        //Powered by ISys but should not be exposed to the users.
        internal static async Task<GUI.SafeMoveBase.ViewModels.RobotViewModel> CreateEmptyRobot(
            RobControllerConnection connection, MechanicalUnitGroupViewModel mechanicalUnitGroupViewModel, string name, string mechanicalUnitName)
        {
            var robot = new RobotViewModel(mechanicalUnitGroupViewModel, name, mechanicalUnitName, overrideElbowOffset: true);
            // The robot is returned once the read completes; unlike the external axis factory,
            // this path never returns null.
            await robot.ReadCFGValues(connection);

            return robot;
        }

        protected RobotViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName, bool overrideElbowOffset = true)
            : base(mechanicalUnitGroup, name, mechanicalUnitName)
        {
            this.overrideElbowOffset = overrideElbowOffset;
        }

        public virtual void LoadConfig(Robot robot)
        {
            // The start speed offset is the only value taken over from the record; it is converted
            // from SafeMove speed units to SI.
            StartSpeedOffset = SafeMoveToSIUnitsConverter.ConvertSafeMoveSpeedToSI(robot.StartSpdOffset);
            // robot.Robot_Serial_Number must not be null. Each ValidateParameter call gets the
            // current value and then the loaded one, and assigns neither.
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_RobotSerialNumberHighPart, RobotSerialNumberHighPart, robot.Robot_Serial_Number.Robot_Serial_Number_High_Part);
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_RobotSerialNumberLowPart, RobotSerialNumberLowPart, robot.Robot_Serial_Number.Robot_Serial_Number_Low_Part);
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_NumberOfAxes, this.NumberOfAxes, robot.NoOfAxis);

            // Coordination check: an empty MovedBy with a record Base of true, or a set MovedBy
            // with Base false, adds a warning; both matching combinations add nothing.
            if (string.IsNullOrEmpty(this.MovedBy))
            {
                if (robot.Robot_Baseframe.Base)
                {
                    this.warnings.AddMessage(TranslatableStrings.Instance.Text_CFGParameter_BaseFrameCoordinated, TranslatableStrings.Instance.ERROR_CFGParameterDiffer_CFGNotMovedBy);
                }
            }
            else if (!robot.Robot_Baseframe.Base)
            {
                this.warnings.AddMessage(TranslatableStrings.Instance.Text_CFGParameter_BaseFrameCoordinated, TranslatableStrings.Instance.ERROR_CFGParameterDiffer_CFGMovedBy);
            }

            // The record's frame is converted to metres and a quaternion and then compared with
            // the current BaseFrame matrix; the current frame is left unchanged.
            var baseframe = this.ConvertBaseFrameToSI(robot.Robot_Baseframe);
            this.warnings.ValidateParameter(TranslatableStrings.Instance.Text_CFGParameter_Baseframe, BaseFrame.Matrix4, baseframe);

            // Iterates the controller-read limits, not the record's, so record entries for joints
            // this robot lacks are ignored, while missing entries produce a warning and skip both
            // bound checks for that joint.
            foreach (JointLimitViewModel jointLimitCFG in this.JointLimits)
            {
                var jointLimitDataModel = robot.Joint_Limits.Joint_Limit.FirstOrDefault(j => j.JointID == jointLimitCFG.JointId);

                if (jointLimitDataModel == null)
                {
                    this.warnings.AddMessage(
                        string.Format(TranslatableStrings.Instance.Text_CFGParameter_JointLimit_Format, jointLimitCFG.JointId),
                        string.Format(TranslatableStrings.Instance.ERROR_CFGParameterDiffer_JointLimitNotFound_Format, jointLimitCFG.JointId));
                    continue;
                }

                // The comparison happens in SafeMove units: the current SI bound is converted and
                // compared with the stored bound as is.
                this.warnings.ValidateParameter(
                    string.Format(TranslatableStrings.Instance.Text_CFGParameter_JointLimitLowerBound_Format, jointLimitCFG.JointId),
                    SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(this.MechanicalUnitGroup, jointLimitCFG.JointId, jointLimitCFG.LowerBound, roundOffToFloat: false),
                    jointLimitDataModel.Lower_Bound);
                this.warnings.ValidateParameter(
                    string.Format(TranslatableStrings.Instance.Text_CFGParameter_JointLimitUpperBound_Format, jointLimitCFG.JointId),
                    SafeMoveToSIUnitsConverter.ConvertSIJointValueToSafeMove(this.MechanicalUnitGroup, jointLimitCFG.JointId, jointLimitCFG.UpperBound, roundOffToFloat: false),
                    jointLimitDataModel.Upper_Bound);
            }
        }

        protected async override Task ReadCFGValues(RobControllerConnection connection)
        {
            await base.ReadCFGValues(connection);
            // A robot moved by another mechanical unit keeps only its base frame orientation;
            // GetDataModel likewise writes zero position for it.
            if (!string.IsNullOrWhiteSpace(MovedBy)) BaseFrame.Translation.Vector3 = new ABB.Robotics.Math.Vector3();
        }

        private ABB.Robotics.Math.Matrix4 ConvertBaseFrameToSI(Robot_Baseframe baseframe)
        {
            // Orient_U0 to U3 feed the quaternion in order, matching GetDataModel, which writes q1
            // to q4 into U0 to U3, so orientation survives a save and load.
            return new ABB.Robotics.Math.Matrix4(
                    new ABB.Robotics.Math.Vector3(
                        baseframe.Pos_X.ConvertMilliMeterToMeter(),
                        baseframe.Pos_Y.ConvertMilliMeterToMeter(),
                        baseframe.Pos_Z.ConvertMilliMeterToMeter()),
                    new ABB.Robotics.Math.Quaternion(
                        baseframe.Orient_U0,
                        baseframe.Orient_U1,
                        baseframe.Orient_U2,
                        baseframe.Orient_U3));
        }

        public override void Initialize()
        {
            base.Initialize();

            if (this.overrideElbowOffset)
            {
                // Runs after base.Initialize, so whatever ElbowOffset the base sets is replaced by
                // null.
                this.ElbowOffset = null;
            }
        }

        internal virtual Robot GetDataModel()
        {
            // Base records whether the robot is moved by another unit; the position is first
            // filled from the current translation in millimetres.
            var baseframeDataModel = new Robot_Baseframe
            {
                Base = !string.IsNullOrEmpty(MovedBy),
                Orient_U0 = BaseFrame.Matrix4.Quaternion.q1,
                Orient_U1 = BaseFrame.Matrix4.Quaternion.q2,
                Orient_U2 = BaseFrame.Matrix4.Quaternion.q3,
                Orient_U3 = BaseFrame.Matrix4.Quaternion.q4,

                Pos_X = BaseFrame.Matrix4.Translation.x.ConvertMeterToMilliMeter(),
                Pos_Y = BaseFrame.Matrix4.Translation.y.ConvertMeterToMilliMeter(),
                Pos_Z = BaseFrame.Matrix4.Translation.z.ConvertMeterToMilliMeter()
            };

            // For a moved robot the exported position is zero, which matches the translation
            // cleared in ReadCFGValues.
            if (!string.IsNullOrWhiteSpace(MovedBy))
            {
                baseframeDataModel.Pos_X = 0;
                baseframeDataModel.Pos_Y = 0;
                baseframeDataModel.Pos_Z = 0;
            }

            return new Robot
            {
                NoOfAxis = NumberOfAxes,
                Mechanical_Unit_Name = Name,
                Joint_Limits = new Joint_Limits
                {
                    Joint_Limit = JointLimits.Select(j => new Joint_Limit
                    {
                        JointID = j.JointId,
                        Lower_Bound = MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.LowerBound),
                        Upper_Bound = MechanicalUnitGroup.ConvertSIJointValueToSafeMove(j.JointId, j.UpperBound)
                    }).ToArray()
                },
                Robot_Baseframe = baseframeDataModel,
                Robot_ElbowOffset = null,
                Robot_Serial_Number = new Robot_Serial_Number
                {
                    Robot_Serial_Number_High_Part = RobotSerialNumberHighPart,
                    Robot_Serial_Number_Low_Part = RobotSerialNumberLowPart,
                },
                StartSpdOffset = SafeMoveToSIUnitsConverter.ConvertSISpeedToSafeMove(StartSpeedOffset),
            };
        }
    }

    class GlobalSafeAxesSpeedViewModel : AxesSpeedLimitViewModel
    {
        public ActivationSignalConnectionWithExcludeViewModel ActivationFunction { get; protected set; }

        public StopViolationViewModel ViolationFunction { get; protected set; }

        public GlobalSafeAxesSpeedViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup)
            : base(mechanicalUnitGroup, mechanicalUnitGroup, 0, true, true)
        {
            Header = Headers.SupervisionHeader;
            Text = TranslatableStrings.Instance.CAPTION_Ribbon_GlobalSafeAxesSpeed;
            Tag = this;
            Image = Images.ImageHelper.LoadWPFImage("AxisSpeed_16.png");

            // The activation is tied to the SAS safety function type with index 0.
            this.ActivationFunction = new ActivationSignalConnectionWithExcludeViewModel(this, mechanicalUnitGroup,
                new GUI.SafeMove_1._0.ViewModels.Activation.SafetyFunctionInfo(GUI.SafeMove_1._0.ViewModels.Activation.SafetyFunctionType.SAS, 0, "SAS"));

            // New instances start with Stop1; LoadConfig may replace this.
            this.ViolationFunction = new StopViolationViewModel(this, StopModeType.Stop1);
        }

        internal void LoadConfig(Speed_Supervision speed_Supervision)
        {
            // A missing record or missing JointSpeed_Supervision leaves the joints, signal and
            // stop mode at their current values.
            if (speed_Supervision == null
                || speed_Supervision.JointSpeed_Supervision == null)
            {
                return;
            }

            if (speed_Supervision.JointSpeed_Supervision.JointSpeed != null)
            {
                // Record speeds become version 1 joint limits converted to SI; when JointSpeed is
                // null the existing joints are kept, but the signal and stop mode are still loaded
                // below.
                UpdateJoints(
                    speed_Supervision.JointSpeed_Supervision.JointSpeed.Select(j => new JointSpeedLimitViewModel(this.MechanicalUnitGroup, j)));
            }

            // The Input_ID is looked up among the group's activation signals and handed to
            // TrySetSignal.
            this.ActivationFunction.TrySetSignal(
                ((MechanicalUnitGroupViewModel)this.MechanicalUnitGroup).ActivationSignals.GetSignal(speed_Supervision.JointSpeed_Supervision.Input_ID));

            // Stop0 is passed as the fallback here, not the Stop1 set by the constructor.
            this.ViolationFunction.StopMode = StopViolationViewModel.TryParseStopMode(speed_Supervision.JointSpeed_Supervision.Stop, StopModeType.Stop0);
        }

        internal JointSpeed_Supervision GetDataModel()
        {
            // When activation is excluded, no JointSpeed_Supervision record is produced at all.
            if (ActivationFunction.IsExcluded)
            {
                return null;
            }
            return new JointSpeed_Supervision
            {
                Input_ID = ActivationFunction.Signal.SignalId,
                Stop = ViolationFunction.StopMode.ToString(),

                JointSpeed = JointSpeedLimits.Select(j => ((JointSpeedLimitViewModel)j).GetDataModel()).ToArray()
            };
        }

        /// <summary>
        /// The limit, inside and enabled arguments are not used; each new joint gets a fixed
        /// default maximum speed.
        /// </summary>
        protected override GUI.SafeMoveBase.ViewModels.JointSpeedLimitViewModel CreateJoint(int jointId, double lowerLimit, double upperLimit, bool allowInside, bool isEnabled)
        {
            // Rotating joints default to 20 degrees converted to radians, about 0.349; all other
            // joints get 0.02.
            if (MechanicalUnitGroup.GetMechanism(jointId).IsRotatingJoint(jointId))
            {
                return new JointSpeedLimitViewModel(MechanicalUnitGroup, jointId, 20.0.ConvertDegreesToRadians());
            }

            return new JointSpeedLimitViewModel(MechanicalUnitGroup, jointId, 0.02);
        }
    }

    class SafeToolSpeedViewModel : GUI.SafeMoveBase.ViewModels.ToolSpeedLimitViewModel
    {
        /// <summary>
        /// Ranges handed to the base for the maximum speed (0 to 100) and minimum speed (0 to 2).
        /// </summary>
        protected override double UpperMaxSpeedBound => 100;
        protected override double LowerMaxSpeedBound => 0;

        protected override double UpperMinSpeedBound => 2;
        protected override double LowerMinSpeedBound => 0;

        /// <summary>
        /// The incoming speeds are in SafeMove units and converted to SI before reaching the base,
        /// and the zone is wrapped in a ZoneSpatialConstraint.
        /// </summary>
        public SafeToolSpeedViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, ZoneViewModel zone, double maxSpeed, double? minSpeed = null, bool isMinSpeedVisible = false)
             : base(undoRedoParent, mechanicalUnitGroup, new ZoneSpatialConstraint(zone), SafeMoveToSIUnitsConverter.ConvertSafeMoveSpeedToSI(maxSpeed), SafeMoveToSIUnitsConverter.ConvertSafeMoveSpeedToSI(minSpeed), isMinSpeedVisible)

        { }
    }

    class SafeToolZoneViewModel : GUI.SafeMoveBase.ViewModels.SafeToolZoneViewModel
    {
        public SafeToolZoneViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, ZoneViewModel zone, bool allowInside, bool? includeRobot = null)
            : base(undoRedoParent, mechanicalUnitGroup, zone, allowInside, includeRobot)
        {
        }
    }
}
