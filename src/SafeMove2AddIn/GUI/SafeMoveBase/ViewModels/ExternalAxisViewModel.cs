/*
 * Models an external axis mechanism and fills it from a robot controller's configuration. A
 * command gets a controller connection and calls ReadCFGValues, which reads the unit type, checks
 * the axis is supported, then loads base frame, coordination, joint count, joint limits and
 * joints. After a successful read each joint runs PostReadCFGValues, and the class-level
 * PostReadCFGValues also works out whether the group's robot is moved by this axis. The tree icon
 * follows the error and warning collections, with errors taking precedence over warnings. Most
 * reads run with undo/redo suspended, so loading configuration does not create undo steps.
 */
namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    using ABB.Robotics.Math;
    using ABB.Robotics.RobotStudio;
    using RobotStudio.Services.RobApi;
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.ViewModels.Math;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.Extensions;
    using SafeMoveCommon.GUI;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    internal abstract class ExternalAxisViewModel : MechanismViewModel
    {
        private MatrixViewModel baseFrame;
        private int noOfAxes;
        private string movedBy;
        private ExternalAxisType type;
        private NotificationList<JointViewModel> joints;

        /// <summary>
        /// The three icons are static and shared by all instances. They are loaded once, by the
        /// first constructor call.
        /// </summary>
        private static System.Windows.Media.ImageSource imageNormal;
        private static System.Windows.Media.ImageSource imageWarning;
        private static System.Windows.Media.ImageSource imageError;

        public MatrixViewModel BaseFrame
        {
            get
            {
                return this.baseFrame;
            }

            private set
            {
                this.baseFrame = value;
                this.OnPropertyChanged("BaseFrame");
            }
        }

        public int NoOfAxes
        {
            get
            {
                return this.noOfAxes;
            }

            private set
            {
                this.noOfAxes = value;
                this.OnPropertyChanged("NoOfAxes");
            }
        }

        public string MovedBy
        {
            get
            {
                return this.movedBy;
            }

            private set
            {
                this.movedBy = value;
                this.OnPropertyChanged("MovedBy");
            }
        }

        internal ExternalAxisType Type
        {
            get
            {
                return this.type;
            }

            private set
            {
                this.type = value;
                this.OnPropertyChanged("Type");
            }
        }

        public NotificationEnumerable<JointViewModel> Joints
        {
            get
            {
                return this.joints;
            }
        }

        /// <summary>
        /// With 0 or 1 axes it returns "SINGLE", and with 2 or more it returns "ROBOT".
        /// MechanismType below uses the same threshold.
        /// </summary>
        public override string CFGType
        {
            get
            {
                if (this.NoOfAxes <= 1)
                {
                    return "SINGLE";
                }
                else
                {
                    return "ROBOT";
                }
            }
        }

        public override RobMechUnitType MechanismType
        {
            get
            {
                if (this.NoOfAxes <= 1)
                {
                    return RobMechUnitType.SINGLE;
                }
                else
                {
                    return RobMechUnitType.ROBOT;
                }
            }
        }

        /// <summary>
        /// Set only in PostReadCFGValues and also copied into IsSupervised there.
        /// </summary>
        public bool IsCoordinatedWithRobot { get; private set; }

        public Command ReadCFGValuesCommand
        {
            get; private set;
        }

        protected ExternalAxisViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, string name, string mechanicalUnitName)
            : base(mechanicalUnitGroup, name, mechanicalUnitName)
        {
            // The null check on imageNormal guards all three icons, since they are always assigned
            // together.
            if (imageNormal == null)
            {
                imageError = Images.ImageHelper.LoadWPFImage("AddtionalAxis_16.png", ValleTia.GUISupport.TreeImageOverlay.Error8);
                imageWarning = Images.ImageHelper.LoadWPFImage("AddtionalAxis_16.png", ValleTia.GUISupport.TreeImageOverlay.Warning8);
                imageNormal = Images.ImageHelper.LoadWPFImage("AddtionalAxis_16.png");
            }

            this.Text = name;
            this.Image = imageNormal;
            this.Tag = this;

            this.joints = new NotificationList<JointViewModel>();
            this.jointLimits = new NotificationList<JointLimitViewModel>();
            this.ReadCFGValuesCommand = new Command(this.ReadCFGValuesCommand_Execute);

            // Each change to the error or warning collection recomputes the icon, so the tree node
            // shows the most severe state.
            this.errors.PropertyChanged += (o, a) =>
            {
                this.OnInfoMessagesUpdated();
            };

            this.warnings.PropertyChanged += (o, a) =>
            {
                this.OnInfoMessagesUpdated();
            };
        }

        /// <summary>
        /// The data values are written to the fields, not through the property setters, so no
        /// change notifications go out during construction. BaseFrame is the only one set through
        /// its property.
        /// </summary>
        protected ExternalAxisViewModel(MechanicalUnitGroupViewModel mechanicalUnitGroup, Matrix4 baseFrame, string name, string mechanicalUnitName, int noOfAxes, string movedBy, ExternalAxisType type, IEnumerable<JointViewModel> joints, IEnumerable<JointLimitViewModel> jointLimits)
            : this(mechanicalUnitGroup, name, mechanicalUnitName)
        {
            this.BaseFrame = new MatrixViewModel(this, baseFrame, mechanicalUnitGroup.TaskFrameRefCoordSys, new SafeMoveRefCoordSysEx(mechanicalUnitGroup));
            this.noOfAxes = noOfAxes;
            this.movedBy = movedBy;
            this.type = type;
            this.joints.AddRange(joints);
            this.jointLimits.AddRange(jointLimits);
        }

        /// <summary>
        /// Returns false when no joint has this id or the joint has no transmission. Otherwise the
        /// answer comes from the transmission's RotatingMove flag.
        /// </summary>
        public override bool IsRotatingJoint(int jointId)
        {
            var joint = this.Joints.FirstOrDefault((j) => j.JointId == jointId);
            if (joint == null)
            {
                return false;
            }
            if (joint.Transmission == null)
            {
                return false;
            }

            return joint.Transmission.RotatingMove;
        }

        protected abstract Task<JointViewModel> CreateJoint(JointLimitViewModel jointLimit);

        /// <summary>
        /// True only when the group has a robot with a non-empty MovedBy that equals this axis's
        /// Name exactly (case-sensitive). Supervision then follows that result, and each joint is
        /// then given its own post-read step.
        /// </summary>
        internal virtual void PostReadCFGValues()
        {
            this.IsCoordinatedWithRobot = this.MechanicalUnitGroup.Robot != null &&
                                          !string.IsNullOrEmpty(MechanicalUnitGroup.Robot.MovedBy) &&
                                          this.MechanicalUnitGroup.Robot.MovedBy.Equals(this.Name);

            this.IsSupervised = this.IsCoordinatedWithRobot;

            foreach (var joint in this.Joints)
            {
                joint.PostReadCFGValues();
            }
        }

        /// <summary>
        /// Builds joints numbered upward from jointIdStart. A false result means the axis was
        /// rejected, and then the existing joint limits and joints are left as they were because
        /// every rejection happens before they are cleared.
        /// </summary>
        protected virtual async Task<bool> ReadCFGValues(RobControllerConnection connection, int jointIdStart)
        {
            using (new SafeMoveCommon.UndoRedo.SuspendUndoRedoGuard(this))
            {
                await base.ReadCFGValues(connection);
                
                var mechUnitType = await connection.Motion.GetMechUnitType(this.MechanicalUnitName);
                string cfgType = mechUnitType == RobMechUnitType.SINGLE ? "SINGLE" : "ROBOT";
                // Every unit type other than SINGLE is stored as the Robot type. IsAxisSupported
                // later rejects those.
                this.Type = (mechUnitType == RobMechUnitType.SINGLE) ? ExternalAxisType.Single : ExternalAxisType.Robot;

                bool axisSupported = await IsAxisSupported(connection, mechUnitType, cfgType);
                if (!axisSupported)
                {
                    return false;
                }

                // If reading the base frame fails, the error handler falls back to the identity
                // matrix and records the problem under the base-frame parameter text.
                var transformation = await this.errors.ReadCFGWithErrorHandling<Matrix4>(() =>
                    connection.Configuration.GetMatrix4(cfgType,
                                                         this.Name),
                    Matrix4.Identity,
                    TranslatableStrings.Instance.Text_CFGParameter_Baseframe);
                
                this.BaseFrame = new MatrixViewModel(this, transformation, this.MechanicalUnitGroup.TaskFrameRefCoordSys, new SafeMoveRefCoordSysEx(this.MechanicalUnitGroup));

                // A missing base_frame_coordinated attribute gives null, so MovedBy becomes null
                // rather than failing the read.
                var baseFrameCoordinated = await this.errors.TryGetAttributeValueWithErrorHandling<string>(connection, "MOC", cfgType, this.Name, "base_frame_coordinated", null, TranslatableStrings.Instance.Text_CFGParameter_BaseFrameCoordinated);
                
                this.MovedBy = baseFrameCoordinated;

                // If the joint names cannot be read, the fallback is an empty list, which sets
                // NoOfAxes to 0.
                var jointNames = await this.errors.ReadCFGWithErrorHandling<IEnumerable<string>>(() => connection.Configuration.GetJointNames(this.Name), new string[] { }, TranslatableStrings.Instance.Text_CFGParameter_JointInfo);
                this.NoOfAxes = jointNames.Count();
                
                // The last joint id must stay below Count plus Offset. Example: Count 12 and
                // Offset 1 give 13, so a start of 7 with 6 axes (ids 7 to 12) gives 13, which is
                // allowed, while 7 axes give 14 and the axis is rejected.
                if (this.NoOfAxes + jointIdStart > this.MechanicalUnitGroup.NumberingSystem.JointNumbering.Count + this.MechanicalUnitGroup.NumberingSystem.JointNumbering.Offset)
                {
                    Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.WARNING_ExternalAxisNotSupported_JointIdOutOfRange_Format, this.Name), LogMessageSeverity.Warning));
                    return false;
                }

                this.jointLimits.Clear();
                foreach (var jointName in jointNames)
                {
                    var limit = await connection.Configuration.GetJointLimit(jointName);
                    // Joint ids are handed out in the order the names were read, starting at
                    // jointIdStart. The second and third items of the limit tuple become the
                    // bounds.
                    this.jointLimits.Add(this.MechanicalUnitGroup.ConfigurationFactory.CreateJointLimit(jointIdStart++, limit.Item2, limit.Item3));
                }

                this.jointLimits.OrderBy((j) => j.JointId);

                this.joints.Clear();
                try
                {
                    // Joints are rebuilt one per joint limit, and each one is awaited before the
                    // next.
                    foreach (var jointLimit in this.jointLimits)
                    {
                        this.joints.Add(await this.CreateJoint(jointLimit));
                    }
                }
                catch (NotImplementedException) { }
            }
            return true;
        }

        /// <summary>
        /// Returns true only for a SINGLE unit whose single-type mechanics are anything other than
        /// SG_LIN. Every rejection logs a warning that names this axis.
        /// </summary>
        private async Task<bool> IsAxisSupported(RobControllerConnection connection, RobMechUnitType mechUnitType, string cfgType)
        {
            try
            {
                // The boolean attribute read under the name deactivation_forbidden must be true,
                // or the axis is rejected with the motor-deactivation warning.
                bool deactivationSupported = await connection.Configuration.GetAttributeValue<bool>("MOC", "MECHANICAL_UNIT", this.MechanicalUnitName, "deactivation_forbidden");
                if (!deactivationSupported)
                {
                    Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.WARNING_ExternalAxisNotSupported_MotorDeactivateNotSupported_Format, this.Name), LogMessageSeverity.Warning));
                    return false;
                }

                if (mechUnitType == RobMechUnitType.SINGLE)
                {
                    // First gets the single type that this unit uses, then reads the mechanics of
                    // that type.
                    var singleType = await connection.Configuration.GetAttributeValue(
                        "MOC", cfgType, this.Name, "use_single_type");

                    var mechanism = await connection.Configuration.GetAttributeValue(
                        "MOC", "SINGLE_TYPE",
                        singleType, "mechanics");

                    // The mechanics name is upper-cased before the match, so "sg_lin" is rejected
                    // as well.
                    switch (mechanism.ToUpper())
                    {
                        case "SG_LIN":
                            Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.WARNING_ExternalAxisNotSupported_SingleMechanicsNotSupported_Format, mechanism, this.Name), LogMessageSeverity.Warning));
                            return false;
                    }
                    return true;
                }
                else
                {
                    Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.WARNING_ExternalAxisNotSupported_MultiAxisNotSupported_Format, this.Name), LogMessageSeverity.Warning));
                    return false;
                }
            }
            catch (RobApiException e)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(e);
                Logger.AddMessage(new LogMessage(string.Format(TranslatableStrings.Instance.WARNING_ExternalAxisNotSupported_UnableToReadCFG_Format, this.Name), LogMessageSeverity.Warning));
                return false;
            }
        }

        private void OnInfoMessagesUpdated()
        {
            if (this.errors.Any)
            {
                this.Image = imageError;
            }
            else if (this.warnings.Any)
            {
                this.Image = imageWarning;
            }
            else
            {
                this.Image = imageNormal;
            }
        }

        /// <summary>
        /// This method is async void, so every failure must be handled here. The catch shows an
        /// error box and logs the exception instead of letting it escape.
        /// </summary>
        private async void ReadCFGValuesCommand_Execute(object obj)
        {
            RobControllerConnection connection;
            if (!MechanicalUnitGroup.Controller.TryGetRobControllerConnection(out connection))
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_CouldNotFindController, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                return;
            }

            try
            {
                // Numbering restarts at the smallest existing joint id, so the axis keeps its
                // place. With no joint limits, Min throws and the catch below reports a failed
                // read.
                if (await this.ReadCFGValues(connection, this.JointLimits.Min((j) => j.JointId)))
                {
                    // As after the first read: the rebuilt joints get their CFG values in SI units, not as a user change.
                    using (new SafeMoveCommon.UndoRedo.SuspendUndoRedoGuard(this))
                    {
                        foreach (var joint in this.Joints)
                        {
                            joint.PostReadCFGValues();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_UnableToReadCFGValues, TranslatableStrings.Instance.CAPTION_ERROR, MessageBoxButton.OK);
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
        }
    }
}
