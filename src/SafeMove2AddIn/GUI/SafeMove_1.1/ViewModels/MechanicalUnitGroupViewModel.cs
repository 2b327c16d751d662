/*
 * Builds the version 1.1 view model for one mechanical unit group and converts it to and from the
 * version 1 Seal configuration. The static factory constructs the group, awaits the controller
 * values, and only then initializes it. InitializeInternal swaps in the 1.1 synchronization,
 * tool-change and activation-signal view models. LoadConfig and GetDataModel later cast Tools back
 * to its 1.1 type. Tools come in through LoadTools and the tool-change selection through
 * LoadConfig; both go out through GetDataModel, which also stamps version strings and rounds the
 * doubles before returning the seal.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System.Xml.Serialization;
using SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels
{
    using System.Linq;
    using RobotStudio.Services.RobApi;
    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.GUI.Translation;
    using SafeMoveCommon.Collections;
    using SafeMoveCommon.UndoRedo;
    using SafeMoveConfigurations.Versions._1;
    using System;
    using System.Threading.Tasks;

    internal class MechanicalUnitGroupViewModel
        : SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel
    {
        /// <inheritdoc />
        public override SafeMoveConfigurations.Versions._1.SafeMoveVersion Version
        {
            // Always reports v1p1, whatever configuration has been loaded.
            get { return SafeMoveConfigurations.Versions._1.SafeMoveVersion.v1p1; }
        }

        /// <summary>
        /// Do not use; use <see cref="CreateEmptyMechanicalUnitGroup"/> instead of this constructor.
        /// </summary>
        /// <param name="driveModuleId">
        /// Drive module of the first mechanical unit; used to get default configuration if this is mechanical unit group is not configured.
        /// </param>
        public MechanicalUnitGroupViewModel(SafetyControllerConfigurationViewModel controller, int driveModuleId)
            : base(controller, driveModuleId, SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.NumberingSystem.Instance)
        {
            // Replaces the factory field with one bound to this instance, before any configuration
            // is read.
            safeMoveConfigurationFactory = new ConfigurationFactory(this);
        }

        /// <summary>
        /// Create a new <see cref="MechanicalUnitGroupViewModel"/> to be used in the GUI.
        /// Loads all configuration values from the robot controller.
        /// Does not sync with robot automatically.
        /// Is responsible for performing any lazy initializations.
        /// </summary>
        /// <param name="driveModuleId">
        /// Drive module of the first mechanical unit; used to get default configuration if this is mechanical unit group is not configured.
        /// </param>
        /// <param name="controller">The safety controller configuration.</param>
        /// <returns>A new <see cref="MechanicalUnitGroupViewModel"/></returns>
        public static async Task<MechanicalUnitGroupViewModel> CreateEmptyMechanicalUnitGroup(RobControllerConnection connection,
                                                                                              SafetyControllerConfigurationViewModel controller, int driveModuleId)
        {
            MechanicalUnitGroupViewModel mechanicalUnitGroup = new MechanicalUnitGroupViewModel(controller, driveModuleId);
            // Initialize runs only after the controller values have been awaited, so whatever it
            // builds sees the loaded configuration.
            await mechanicalUnitGroup.ReadCFGValues(connection);
            mechanicalUnitGroup.Initialize();
            return mechanicalUnitGroup;
        }

        /// <inheritdoc />
        protected override async Task<SafeMoveBase.ViewModels.RobotViewModel> CreateEmptyRobot(RobControllerConnection connection, 
                                                                       string name, 
                                                                       string mechanicalUnitName)
        {
            // Delegates to the 1.1 robot factory, so robots in this group get the elbow offset
            // that class reads and writes.
            return await SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.RobotViewModel.
                                            CreateEmptyRobot(connection, this, name, mechanicalUnitName);
        }

        internal override void LoadConfig(SafeMoveConfigurations.Versions._1.Seal seal)
        {
            // The base seal is loaded first. The tool-change selection is applied only when the
            // seal and its user data exist; otherwise the current selection is kept. The cast
            // relies on InitializeInternal having set Tools to a ToolChangeViewModel.
            base.LoadConfig(seal);
            if (seal != null && seal.SafetyControllerUserData != null)
            {
                ((ToolChangeViewModel)Tools).LoadConfig(seal.SafetyControllerUserData.ToolChange);
            }
        }

        internal override Seal GetDataModel(uint pin)
        {
            SafeMoveConfigurations.Versions._1.Seal config = base.GetDataModel(pin);

            Flange_Super_Pose[] flange_Super_Poses;
            // With no tools configured, a single default pose is still written: ToolID "0", zero
            // offset and the identity orientation (q_1 = 1, q_2 to q_4 = 0). PosCountSpecified =
            // false keeps PosCount out of the XML.
            if (Tools.Items.Any())
            {
                flange_Super_Poses = Tools.Items.Select(t => ((ToolViewModel)t).GetDataModel()).ToArray();
            }
            else
            {
                flange_Super_Poses = new Flange_Super_Pose[1]{new Flange_Super_Pose() {ToolID = "0",
                                                              x_0 = 0, y_0 = 0, z_0 = 0, q_1 = 1, q_2 = 0, q_3 = 0, q_4 = 0, PosCountSpecified = false}};
            }
            // These version strings are written on every save, whatever was loaded.
            config.SafetyControllerUserData.PSC_ConfigVersion = "1.1.0";
            config.SafetyControllerUserData.PSC_HWVersion = "1.0.0";
            config.SafetyControllerUserData.Flange_Super_Pose = flange_Super_Poses;
            // This is null when no tool-change signal pair is selected, so the element is then
            // left unset.
            config.SafetyControllerUserData.ToolChange = ((ToolChangeViewModel)Tools).GetDataModel();
            config.SafetyControllerUserData.Override = new SafeMoveConfigurations.Versions._1.Override { Allowed = true };

            // Runs after every field above is set, so the tool poses and other values filled in
            // here are included in the rounding.
            RoundAllDoubles(config, 6);

            return config;
        }

        protected override void LoadTools(Flange_Super_Pose[] flange_Super_Pose)
        {
            // Clearing first makes a reload replace the tool list rather than append to it. A null
            // array leaves the list empty.
            Tools.Items.Clear();
            if (flange_Super_Pose != null)
            {
                foreach (var f in flange_Super_Pose)
                {
                    Tools.Items.Add(new ToolViewModel(this, f));
                }
            }
        }

        protected override void InitializeInternal()
        {
            base.InitializeInternal();

            // Replaces the synchronization view model with the 1.1 one, which adds the software
            // synchronization option.
            Synchronization = new SynchronizationViewModel(this);

            // The tool set's count and offset come from the 1.1 numbering system passed to the
            // constructor.
            UndoableSafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel> toolSet
                = new UndoableSafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel>(this,
                    NumberingSystem.ToolNumbering.Count, NumberingSystem.ToolNumbering.Offset, true);
            // Tools must be a ToolChangeViewModel, because LoadConfig and GetDataModel cast it
            // without checking.
            Tools = new ToolChangeViewModel(this, this, toolSet);

            ActivationSignals = new SafeMove2AddIn.GUI.SafeMove_1._1.ViewModels.Activation.ActivationSignalsViewModel(this);

            // The tree caption is built from the robot name, the drive module id and the fixed
            // label "v. 1.1"; Robot must not be null at this point.
            Text = string.Format(TranslatableStrings.Instance.CAPTION_TreeNode_DriveModule_format,
                                 Robot.Name, DriveModuleId, "v. 1.1");
        }
    }
}
