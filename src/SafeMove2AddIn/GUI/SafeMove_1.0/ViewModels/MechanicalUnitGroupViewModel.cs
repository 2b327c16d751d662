/*
 * Holds the SafeMove 1.0 configuration of one drive module and converts it to and from the Seal
 * data model. CreateEmptyMechanicalUnitGroup constructs the group, awaits the controller's CFG
 * values and then initializes it; InitializeInternal creates the child view models that every
 * later call relies on. LoadConfig hands each part of a Seal's user data to its child view model,
 * and GetDataModel asks the same children for their parts, assembles a new Seal and rounds its
 * doubles to 6 decimals. WriteXMLToFile serializes that Seal, with its checksum, to a file.
 */
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.Activation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Collections;
using SafeMoveConfigurations.Versions._1;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    /// <summary>
    /// The SafeMove 1.0 configuration of one drive module: its mechanisms, tool and safety functions.
    /// </summary>
    internal class MechanicalUnitGroupViewModel : SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel
    {
        /// <summary>
        /// Created in the constructor and bound to this group; both factory properties below return
        /// this same instance.
        /// </summary>
        protected ConfigurationFactory safeMoveConfigurationFactory;

        /// <summary>
        /// These two safety functions have no public property; like the public ones, they stay null
        /// until InitializeInternal runs.
        /// </summary>
        private OperationalSafetyRangeViewModel operationalSafetyRange;
        private CyclicBrakeCheckViewModel cyclicBrakeCheck;

        /// <summary>
        /// MIN_VAL has the same value as SafeMove10.
        /// </summary>
        public virtual SafeMoveVersion Version
        {
            get { return SafeMoveVersion.MIN_VAL; }
        }

        public override IConfigurationFactory ConfigurationFactory
        {
            get { return safeMoveConfigurationFactory; }
        }

        public ConfigurationFactory SafeMoveConfigurationFactory
        {
            get { return safeMoveConfigurationFactory; }
        }

        /// <summary>
        /// The SafeMove 1 controller this group belongs to.
        /// </summary>
        public new SafeMove_1.SafetyControllerConfigurationViewModel Controller
        {
            // The as-cast yields null when the base controller is not a SafeMove 1 controller.
            get { return base.Controller as SafeMove_1.SafetyControllerConfigurationViewModel; }
        }

        /// <summary>
        /// PIN code of the report last accepted when writing the configuration to the controller.
        /// </summary>
        public uint ReportPin { get; set; }

        /// <summary>
        /// All these are null until InitializeInternal assigns them, so LoadConfig and GetDataModel
        /// must not run before the group is initialized.
        /// </summary>
        public ActivationSignalsViewModel ActivationSignals { get; protected set; }
        public ViolationSignalsViewModel OutputSignals { get; private set; }
        public SupervisedToolZonesViewModel SupervisedToolZones { get; private set; }
        public MonitoredToolZonesViewModel MonitoredToolZones { get; private set; }
        public SupervisedAxesRangesViewModel SupervisedAxesRanges { get; private set; }
        public MonitoredAxesRangesViewModel MonitoredAxesRanges { get; private set; }
        public SupervisedStandstillsViewModel SupervisedStandstills { get; private set; }
        public MonitoredStandstillsViewModel MonitoredStandstills { get; private set; }
        public GlobalSafeToolSpeedLimitViewModel GlobalSafeToolSpeed { get; private set; }
        public GlobalSafeAxesSpeedViewModel GlobalSafeAxesSpeed { get; private set; }

        /// <summary>
        /// Do not use; use <see cref="CreateEmptyMechanicalUnitGroup"/> instead of this constructor.
        /// </summary>
        protected MechanicalUnitGroupViewModel(SafeMoveBase.ViewModels.SafetyControllerConfigurationViewModel controller, int driveModuleId,
                                               SafeMoveBase.ViewModels.NumberingSystem numberingSystem)
            : base(controller, driveModuleId, numberingSystem)
        {
            safeMoveConfigurationFactory = new ConfigurationFactory(this);
        }

        /// <summary>
        /// Creates an empty SafeMove 1.0 configuration for the drive module from the controller's CFG values.
        /// </summary>
        public static async Task<MechanicalUnitGroupViewModel> CreateEmptyMechanicalUnitGroup(RobControllerConnection connection,
                                                                                              SafeMove_1.SafetyControllerConfigurationViewModel controller, int driveModuleId)
        {
            // The order matters: the CFG values are awaited before Initialize, and the
            // initialization reads Robot.Name for the caption.
            MechanicalUnitGroupViewModel mechanicalUnitGroup = new MechanicalUnitGroupViewModel(controller, driveModuleId, SafeMove_1._0.ViewModels.NumberingSystem.Instance);
            await mechanicalUnitGroup.ReadCFGValues(connection);
            mechanicalUnitGroup.Initialize();
            return mechanicalUnitGroup;
        }

        public string GetSafetyConfigurationFilename()
        {
            // The drive module id goes between base name and extension, e.g. module 2 gives the
            // base name, then "2", then the extension.
            return SafeMove_1.SafetyControllerConfigurationViewModel.configurationFileBaseName + DriveModuleId
                + SafeMove_1.SafetyControllerConfigurationViewModel.configurationFileExtension;
        }

        /// <summary>
        /// Writes the configuration as XML; <paramref name="pin"/> -1 means no report PIN.
        /// </summary>
        public void WriteXMLToFile(string fileName, int pin)
        {
            // A negative pin becomes 0, and ShouldSerializePIN then leaves the PIN element out;
            // e.g. -1 → 0u → no PIN, 1234 → 1234u.
            Seal config = GetDataModel(pin < 0 ? 0u : (uint)pin);
            // FileMode.Create overwrites an existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // Serialize writes a new Seal whose checksum is computed from the user data, so
                // config's own CheckSumReadBack is not used.
                config.Serialize(stream);
            }
        }

        public override void SetAsActiveMechanicalUnitGroup()
        {
            MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup = this;
        }

        internal virtual void LoadConfig(Seal seal)
        {
            // A null seal or a seal without user data leaves the group unchanged.
            SafetyControllerUserData data = seal?.SafetyControllerUserData;
            if (data == null)
            {
                return;
            }

            // When the file had no PIN element, the deserialized PIN keeps its default of 0.
            ReportPin = data.PIN;

            // Without a Robot element the robot view model keeps its current values.
            if (data.Robot != null)
            {
                ((RobotViewModel)Robot).LoadConfig(data.Robot);
            }

            // Each axis is marked unsupervised before loading, so a supervision state from an
            // earlier configuration does not carry over; when Single is null or has no entry of
            // the axis' name, LoadConfig gets null.
            foreach (ExternalAxisViewModel axis in ExternalAxes.OfType<ExternalAxisViewModel>())
            {
                axis.IsSupervised = false;
                axis.LoadConfig(data.Single?.FirstOrDefault(s => s.SingleName == axis.Name));
            }

            // LoadTools is virtual so derived versions can load tools differently.
            LoadTools(data.Flange_Super_Pose);
            ((SynchronizationViewModel)Synchronization).LoadConfig(data.SyncCheck);
            SupervisedToolZones.LoadConfig(data.ToolZone_Supervision);
            MonitoredToolZones.LoadConfig(data.ToolZone_Monitor);
            SupervisedAxesRanges.LoadConfig(data.JointRange_Supervision);
            MonitoredAxesRanges.LoadConfig(data.JointRange_Monitor);
            SupervisedStandstills.LoadConfig(data.Standstill_Supervision);
            MonitoredStandstills.LoadConfig(data.Lowspeed_Monitor);
            // Both speed view models get the same Speed_Supervision; GetDataModel rebuilds it from
            // their two parts.
            GlobalSafeToolSpeed.LoadConfig(data.Speed_Supervision);
            GlobalSafeAxesSpeed.LoadConfig(data.Speed_Supervision);
            operationalSafetyRange.LoadConfig(data.OSR_Definition);
            cyclicBrakeCheck.LoadConfig(data.BrakeCheck);
        }

        internal virtual Seal GetDataModel(uint pin)
        {
            // Only supervised axes are written, and only those of this version's
            // ExternalAxisViewModel type.
            var singles = ExternalAxes.Where(e => e.IsSupervised).OfType<ExternalAxisViewModel>().Select(e => e.GetDataModel()).ToArray();
            var tools = Tools.Items.OfType<ToolViewModel>().Select(t => t.GetDataModel()).ToArray();
            var jointSpeed = GlobalSafeAxesSpeed.GetDataModel();
            var flangeSpeed = GlobalSafeToolSpeed.GetDataModel();

            // Empty parts become null so their elements are left out, except tools: with none, a
            // default Flange_Super_Pose with ToolID "1" and q_1 = 1 is written.
            Seal config = new Seal
            {
                SafetyControllerUserData = new SafetyControllerUserData
                {
                    PSC_ConfigVersion = "1.0.0",
                    PSC_HWVersion = "1.0.0",
                    Robot = ((RobotViewModel)Robot).GetDataModel(),
                    Single = singles.Any() ? singles : null,
                    Flange_Super_Pose = tools.Any() ? tools : new[] { new Flange_Super_Pose { ToolID = "1", q_1 = 1 } },
                    Speed_Supervision = (jointSpeed == null && flangeSpeed == null) ? null
                        : new Speed_Supervision { JointSpeed_Supervision = jointSpeed, Flange_Supervision = flangeSpeed },
                    ToolZone_Supervision = SupervisedToolZones.GetDataModel(),
                    ToolZone_Monitor = MonitoredToolZones.GetDataModel(),
                    JointRange_Supervision = SupervisedAxesRanges.GetDataModel(),
                    JointRange_Monitor = MonitoredAxesRanges.GetDataModel(),
                    Standstill_Supervision = SupervisedStandstills.GetDataModel(),
                    Lowspeed_Monitor = MonitoredStandstills.GetDataModel(),
                    OSR_Definition = operationalSafetyRange.GetDataModel(),
                    SyncCheck = ((SynchronizationViewModel)Synchronization).GetDataModel(),
                    BrakeCheck = cyclicBrakeCheck.GetDataModel(),
                    PIN = pin
                }
            };

            // Rounding happens after the whole model is assembled, so every child's values are
            // covered.
            RoundAllDoubles(config, 6);

            return config;
        }

        /// <summary>
        /// Rounds every floating point value of the configuration to <paramref name="digits"/> decimals.
        /// </summary>
        protected static void RoundAllDoubles(Seal config, int digits)
        {
            RoundDoubles(config, digits);
        }

        /// <summary>
        /// Walks the object graph recursively: collections are entered element by element, and only
        /// objects whose type comes from the configuration assembly have their properties visited.
        /// </summary>
        private static void RoundDoubles(object item, int digits)
        {
            // Arrays and lists are handled here; strings never reach this check, because string
            // properties are skipped below.
            if (item is IEnumerable items)
            {
                foreach (object child in items)
                {
                    RoundDoubles(child, digits);
                }
                return;
            }

            // Null elements and types from other assemblies, such as framework types, are skipped.
            if (item == null || item.GetType().Assembly != typeof(Seal).Assembly)
            {
                return;
            }

            // Only writable properties without index parameters are read and written back.
            foreach (PropertyInfo property in item.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                if (property.PropertyType == typeof(double))
                {
                    // Math.Round with digits 6 turns 1.23456789 into 1.234568; only properties
                    // typed exactly double are rounded, so float and double? values, being other
                    // value types, stay as they are.
                    property.SetValue(item, Math.Round((double)property.GetValue(item), digits));
                }
                else if (!property.PropertyType.IsValueType && property.PropertyType != typeof(string))
                {
                    // Any other reference-type property (a nested element or an array) is
                    // descended into.
                    RoundDoubles(property.GetValue(item), digits);
                }
            }
        }

        /// <summary>
        /// The list is cleared first, so an empty or null array leaves no tools; only the first
        /// entry is loaded, and further entries are ignored.
        /// </summary>
        protected virtual void LoadTools(Flange_Super_Pose[] flange_Super_Pose)
        {
            Tools.Items.Clear();
            if (flange_Super_Pose != null && flange_Super_Pose.Any())
            {
                Tools.Items.Add(new ToolViewModel(this, flange_Super_Pose.First()));
            }
        }

        protected override void InitializeInternal()
        {
            // Synchronization and the tool set come first; the safety function view models follow,
            // and the signals last.
            Synchronization = new SynchronizationViewModel(this);

            // The tool set's size and numbering offset come from the numbering system given to the
            // constructor.
            UndoableSafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel> toolSet
                = new UndoableSafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel>(this,
                    NumberingSystem.ToolNumbering.Count, NumberingSystem.ToolNumbering.Offset, true);
            Tools = new ToolChangeViewModel(this, this, toolSet);

            SupervisedToolZones = new SupervisedToolZonesViewModel(this);
            MonitoredToolZones = new MonitoredToolZonesViewModel(this);
            SupervisedAxesRanges = new SupervisedAxesRangesViewModel(this);
            MonitoredAxesRanges = new MonitoredAxesRangesViewModel(this);
            SupervisedStandstills = new SupervisedStandstillsViewModel(this);
            MonitoredStandstills = new MonitoredStandstillsViewModel(this);
            GlobalSafeToolSpeed = new GlobalSafeToolSpeedLimitViewModel(this);
            GlobalSafeAxesSpeed = new GlobalSafeAxesSpeedViewModel(this);
            operationalSafetyRange = new OperationalSafetyRangeViewModel(this);
            cyclicBrakeCheck = new CyclicBrakeCheckViewModel(this);

            // The signals connect to the safety functions above, so they are created last.
            ActivationSignals = new ActivationSignalsViewModel(this);
            OutputSignals = new ViolationSignalsViewModel(this);

            // The caption needs Robot to exist by now, or this line throws.
            Text = string.Format(TranslatableStrings.Instance.CAPTION_TreeNode_DriveModule_format, Robot.Name, DriveModuleId, "v. 1.0");
        }

        protected override void InitializeChildrenInternal()
        {
            // The children are added in this order; the motor calibration node is a new instance
            // on each call and is not kept in a field.
            Children.Add(Tools);
            Children.Add(GlobalSafeToolSpeed);
            Children.Add(GlobalSafeAxesSpeed);
            Children.Add(SupervisedToolZones);
            Children.Add(SupervisedAxesRanges);
            Children.Add(SupervisedStandstills);
            Children.Add(MonitoredToolZones);
            Children.Add(MonitoredAxesRanges);
            Children.Add(MonitoredStandstills);
            Children.Add(operationalSafetyRange);
            Children.Add(cyclicBrakeCheck);
            Children.Add(new MotorCalibrationViewModel(this));
        }

        /// <summary>
        /// Factory hooks of the base class; both return the SafeMove 1.0 kinds of external axis and
        /// robot.
        /// </summary>
        protected override Task<SafeMoveBase.ViewModels.ExternalAxisViewModel> CreateEmptyExternalAxis(RobControllerConnection connection, string name,
                                                                                                      string mechanicalUnitName, int jointIdStart)
        {
            return ExternalAxisViewModel.CreateEmptyExternalAxis(connection, this, name, mechanicalUnitName, jointIdStart);
        }

        protected override Task<SafeMoveBase.ViewModels.RobotViewModel> CreateEmptyRobot(RobControllerConnection connection, string name, string mechanicalUnitName)
        {
            return RobotViewModel.CreateEmptyRobot(connection, this, name, mechanicalUnitName);
        }
    }
}
