/*
 * Builds a ribbon group with a File popup (open, save) and a Controller popup (read, write, reset
 * to factory settings, restore), and routes each button to abstract operations that derived
 * classes carry out on the mechanical unit group currently held by the selection manager. The
 * constructor creates both popups, calls InitializeInternal, adds the base buttons, calls
 * InitializationComplete, adds the group to the tab and only then creates the file dialogs. The
 * enable state of each button comes from UpdateCommandUI handlers. Write, reset and restore also
 * need a valid group, a connected controller and a safety grant. Open, read, reset and restore
 * first offer to save the current configuration through SaveBeforeLoading, and a cancel there
 * stops the action. Write does not offer this. Derived classes can use the restart helpers and
 * SelectMechanicalUnit after their own operations.
 */
using System.Linq;
using System.Threading.Tasks;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMoveCommon.Extensions;
using SafeMoveCommon.GUI;

using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups
{
    /// <summary>
    /// The type parameter decides which view model type the selection manager singleton returns, so
    /// every handler here works on that same typed selection.
    /// </summary>
    internal abstract class RibbonGroupConfiguration<TMechanicalUnitGroup> : RibbonGroupBase<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
    {
        /// <summary>
        /// Both dialogs stay null until the last step of Initialize, so InitializeInternal and
        /// InitializationComplete must not use them. Each use sets the extension, file name and
        /// filter again before the dialog is shown.
        /// </summary>
        protected System.Windows.Forms.SaveFileDialog saveFileDialog;
        protected System.Windows.Forms.OpenFileDialog openFileDialog;

        /// <summary>
        /// Both popups are assigned before InitializeInternal runs, so a derived class can add its
        /// own controls there. Those controls then come before the base buttons in each popup.
        /// </summary>
        protected CommandBarPopup popupFileConfiguration;
        protected CommandBarPopup popupTransfer;
    
        /// <summary>
        /// This is called from the base constructor, so the body of the derived constructor has not
        /// run yet when it executes.
        /// </summary>
        protected abstract void InitializeInternal();
        /// <summary>
        /// Returns whether saving worked. A false result turns a Yes in SaveBeforeLoading into
        /// Cancel, which stops the load that follows.
        /// </summary>
        protected abstract bool SaveConfiguration(TMechanicalUnitGroup mechanicalUnitGroup, string filename);
        protected abstract Task OpenConfiguration(TMechanicalUnitGroup mechanicalUnitGroup, string filename);
        /// <summary>
        /// This receives a connection that the caller has already looked up. Restore and reset run
        /// only after the save prompt was not cancelled.
        /// </summary>
        protected abstract Task RestoreConfiguration(TMechanicalUnitGroup mechanicalUnitGroup, RobotStudio.Services.RobApi.RobControllerConnection connection);
        protected abstract Task ReadConfig(TMechanicalUnitGroup mechanicalUnitGroup);
        /// <summary>
        /// This is reached only when a connection was found and that connection has a safety grant.
        /// </summary>
        protected abstract Task WriteConfig(TMechanicalUnitGroup mechanicalUnitGroup, RobotStudio.Services.RobApi.RobControllerConnection connection);
        protected abstract Task ResetToFactorySettings(TMechanicalUnitGroup mechanicalUnitGroup, RobotStudio.Services.RobApi.RobControllerConnection connection);
        

        public RibbonGroupConfiguration(RibbonTab ribbonTab)
        {
            Initialize(ribbonTab);
        }

        void Initialize(RibbonTab ribbonTab)
        {
            RibbonGroup ribbonGroup = new RibbonGroup("SafeMove_ConfigurationRibbonGroup", TranslatableStrings.Instance.CAPTION_RibbonGroup_Configuration);
            ribbonGroup.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("FileMenu_32.png");

            //File menu
            popupFileConfiguration = new CommandBarPopup("popupNewConfiguration", TranslatableStrings.Instance.CAPTION_Ribbon_File);
            popupFileConfiguration.Enabled = CommandBarPopupEnableMode.Enabled;
            popupFileConfiguration.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("FileMenu_32.png");
            popupFileConfiguration.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("FileMenu_16.png");

            //Controller menu
            popupTransfer = new CommandBarPopup("popupSafeMoveControllerTransfer", TranslatableStrings.Instance.CAPTION_Ribbon_Controller);
            popupTransfer.Enabled = CommandBarPopupEnableMode.Enabled;
            popupTransfer.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("ControllerReadWrite.png");

            // This runs after both popups exist and before any base button is added, which is what
            // lets derived controls come first.
            InitializeInternal();

            //File Menu
            //Open Configuration file
            CommandBarButton btnOpenConfiguration = new CommandBarButton("btnOpenConfiguration", TranslatableStrings.Instance.CAPTION_Ribbon_Open);
            btnOpenConfiguration.DefaultEnabled = true;
            btnOpenConfiguration.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("Open_16.png");
            btnOpenConfiguration.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("Open_32.png");

            // Open and Save use only the base type check for their enable state. They need no
            // controller connection.
            btnOpenConfiguration.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            // The lambda awaits the parameterless private overload, which prompts first and then
            // calls the abstract overload with the chosen file.
            btnOpenConfiguration.ExecuteCommand += async delegate { await OpenConfiguration(); };

            //Save Configuration file
            CommandBarButton btnSaveConfiguration = new CommandBarButton("btnSaveConfiguration", TranslatableStrings.Instance.CAPTION_Ribbon_Save);
            btnSaveConfiguration.DefaultEnabled = true;
            btnSaveConfiguration.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("Save_16.png");
            btnSaveConfiguration.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("Save_32.png");

            btnSaveConfiguration.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            // The bool result of the save is not used here. Only SaveBeforeLoading acts on it.
            btnSaveConfiguration.ExecuteCommand += delegate { SaveConfiguration(); };

            //Add controls to menu
            popupFileConfiguration.Controls.Add(btnOpenConfiguration);
            popupFileConfiguration.Controls.Add(btnSaveConfiguration);

            ribbonGroup.Controls.Add(popupFileConfiguration);

            //Read from controller
            CommandBarButton btnSafeMoveReadFromController = new CommandBarButton("btnSafeMoveReadFromController", TranslatableStrings.Instance.CAPTION_Ribbon_ReadConfig);
            btnSafeMoveReadFromController.DefaultEnabled = true;
            btnSafeMoveReadFromController.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("ReadFromController.png");

            btnSafeMoveReadFromController.UpdateCommandUI += IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI;
            // Read needs only a selection of a valid type to be enabled. Its handler passes just
            // the group, so the derived ReadConfig has to deal with a missing connection itself.
            btnSafeMoveReadFromController.ExecuteCommand += btnReadConfig_ExecuteCommand;

            // Write configuration to controller
            CommandBarButton btnSafeMoveWriteToController = new CommandBarButton("btnSafeMoveWriteToController", TranslatableStrings.Instance.CAPTION_Ribbon_WriteConfig);
            // Unlike the other buttons, this one starts disabled. Its real state comes from the
            // safety-grant update handler below.
            btnSafeMoveWriteToController.DefaultEnabled = false;
            btnSafeMoveWriteToController.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("WriteToController.png");

            btnSafeMoveWriteToController.UpdateCommandUI += HasSafetyAndIsValidMechUnitType_UpdateCommandUI;
            btnSafeMoveWriteToController.ExecuteCommand += btnWriteConfig_ExecuteCommand;

            // Reset controller to factory settings
            CommandBarButton btnSafeMoveResetControllerToFactorySettings = new CommandBarButton("btnSafeMoveResetControllerToFactorySettings", TranslatableStrings.Instance.CAPTION_Ribbon_ResetToFactorySettings);
            btnSafeMoveResetControllerToFactorySettings.DefaultEnabled = true;
            btnSafeMoveResetControllerToFactorySettings.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("ResetToFactorySettings_16.png");
            btnSafeMoveResetControllerToFactorySettings.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("ResetToFactorySettings_32.png");

            btnSafeMoveResetControllerToFactorySettings.UpdateCommandUI += HasSafetyAndIsValidMechUnitType_UpdateCommandUI;
            btnSafeMoveResetControllerToFactorySettings.ExecuteCommand += btnResetControllerToFactorySettings_ExecuteCommand;

            // Restore configuration
            CommandBarButton btnSafeMoveRestoreConfiguration = new CommandBarButton("btnSafeMoveRestoreConfiguration", TranslatableStrings.Instance.CAPTION_Ribbon_RestoreConfiguration);
            btnSafeMoveRestoreConfiguration.DefaultEnabled = true;
            btnSafeMoveRestoreConfiguration.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("RestoreConfiguration_16.png");
            btnSafeMoveRestoreConfiguration.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("RestoreConfiguration_32.png");

            btnSafeMoveRestoreConfiguration.UpdateCommandUI += HasSafetyAndIsValidMechUnitType_UpdateCommandUI;
            btnSafeMoveRestoreConfiguration.ExecuteCommand += btnRestoreConfiguration_ExecuteCommand;


            //Add controls to menu
            popupTransfer.Controls.Add(btnSafeMoveReadFromController);
            popupTransfer.Controls.Add(btnSafeMoveWriteToController);
            // The separator divides reading and writing from the two actions that replace the
            // configuration on the controller.
            popupTransfer.Controls.Add(new CommandBarSeparator());
            popupTransfer.Controls.Add(btnSafeMoveResetControllerToFactorySettings);
            popupTransfer.Controls.Add(btnSafeMoveRestoreConfiguration);

            ribbonGroup.Controls.Add(popupTransfer);

            // Any additional initialization
            InitializationComplete();

            ribbonTab.Groups.Add(ribbonGroup);

            // The dialogs are created once and reused by every later open or save.
            saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            openFileDialog = new System.Windows.Forms.OpenFileDialog();
        }

        protected virtual void InitializationComplete()
        {

        }

        /// <summary>
        /// Yes saves first, No goes on without saving, and Cancel stops the caller. For example, if
        /// the user picks Yes and then closes the save dialog, SaveConfiguration returns false, the
        /// result becomes Cancel and the load is skipped.
        /// </summary>
        protected System.Windows.MessageBoxResult SaveBeforeLoading()
        {
            System.Windows.MessageBoxResult result =
                MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_SaveBeforeLoading,
                TranslatableStrings.Instance.MESSAGE_CAPTION_SaveBeforeLoading,
                System.Windows.MessageBoxButton.YesNoCancel);

            if (result == System.Windows.MessageBoxResult.Yes && !SaveConfiguration())
            {
                result = System.Windows.MessageBoxResult.Cancel;
            }

            return result;
        }

        /// <summary>
        /// This enables the button only when the selection has a valid type, is itself valid, its
        /// controller is connected and the connection has a safety grant. The help text tells the
        /// user which check failed.
        /// </summary>
        private void HasSafetyAndIsValidMechUnitType_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            // Starting disabled means any early exit, including a missing selection, leaves the
            // button off.
            e.Enabled = false;
            if (IsActiveMechanicalUnitGroupOfValidType())
            {
                TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

                if (mechUnitGroup != null)
                {
                    string reason;
                    // When the group is invalid, the reason from the view model becomes the
                    // tooltip help text.
                    if (!mechUnitGroup.IsValid(out reason))
                    {
                        ((CommandBarButton)sender).HelpText = reason;
                        return;
                    }

                    if (!mechUnitGroup.Controller.IsControllerConnected)
                    {
                        e.Enabled = false;
                        ((CommandBarButton)sender).HelpText = TranslatableStrings.Instance.HELPTEXT_ControllerNotConnected;
                        return;
                    }

                    RobotStudio.Services.RobApi.RobControllerConnection robControllerConnection;
                    // If no connection can be obtained, the button stays disabled and the help
                    // text keeps whatever it held before.
                    if (mechUnitGroup.Controller.TryGetRobControllerConnection(out robControllerConnection))
                    {
                        if (robControllerConnection.HasSafetyGrant())
                        {
                            // Clearing the help text removes a reason that an earlier failed
                            // update may have left.
                            e.Enabled = true;
                            ((CommandBarButton)sender).HelpText = "";
                        }
                        else
                        {
                            e.Enabled = false;
                            ((CommandBarButton)sender).HelpText = TranslatableStrings.Instance.HELPTEXT_InsufficientRights;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when nothing is selected or the dialog is not confirmed with OK. Otherwise
        /// it returns the result of the abstract save for the chosen path.
        /// </summary>
        private bool SaveConfiguration()
        {
            TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

            if (mechUnitGroup != null)
            {
                saveFileDialog.DefaultExt = "*.xml";
                // The default name is set again on every call, so the file picked last time is not
                // offered again.
                saveFileDialog.FileName = "SafeMove_configuration.xml";
                saveFileDialog.Filter = "XML files(*.xml)|*.xml";

                System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    return SaveConfiguration(mechUnitGroup, saveFileDialog.FileName);
                }
            }
            return false;
        }

        private async Task OpenConfiguration()
        {
            // The save prompt comes before the selection is read, so a save made here uses the
            // same selected group that is then loaded into.
            if(SaveBeforeLoading() != System.Windows.MessageBoxResult.Cancel)
            {
                TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

                if (mechUnitGroup != null)
                {
                    openFileDialog.DefaultExt = "*.xml";
                    openFileDialog.FileName = "SafeMove_configuration.xml";
                    // One filter entry accepts both .xml and .sxml files.
                    openFileDialog.Filter = "XML files(*.xml, *.sxml)|*.xml;*.sxml";

                    System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();

                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        await OpenConfiguration(mechUnitGroup, openFileDialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Restore offers to save, looks up the connection and shows an error if none is found. It
        /// does not check the safety grant again here; it relies on the update handler having
        /// enabled the button.
        /// </summary>
        private async void btnRestoreConfiguration_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (SaveBeforeLoading() != System.Windows.MessageBoxResult.Cancel)
            {
                TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

                if (mechUnitGroup != null)
                {
                    RobotStudio.Services.RobApi.RobControllerConnection robControllerConnection;
                    if (!mechUnitGroup.Controller.TryGetRobControllerConnection(out robControllerConnection))
                    {
                        MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_CouldNotFindController,
                            TranslatableStrings.Instance.CAPTION_ERROR,
                            System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        await RestoreConfiguration(mechUnitGroup, robControllerConnection);
                    }
                }
            }    
        }

        /// <summary>
        /// Read passes only the group, with no connection lookup, after the save prompt.
        /// </summary>
        private async void btnReadConfig_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (SaveBeforeLoading() != System.Windows.MessageBoxResult.Cancel)
            {
                TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

                if (mechUnitGroup != null)
                {
                    await ReadConfig(mechUnitGroup);
                }
            }   
        }

        /// <summary>
        /// Write skips the save prompt. It checks the safety grant again even though the update
        /// handler already requires it, so a grant that has changed since the last UI update gives
        /// an error instead of a write.
        /// </summary>
        private async void btnWriteConfig_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

            if (mechUnitGroup != null)
            {
                RobotStudio.Services.RobApi.RobControllerConnection robControllerConnection;
                if (!mechUnitGroup.Controller.TryGetRobControllerConnection(out robControllerConnection))
                {
                    MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_CouldNotFindController,
                        TranslatableStrings.Instance.CAPTION_ERROR,
                        System.Windows.MessageBoxButton.OK);
                }
                else if (!robControllerConnection.HasSafetyGrant())
                {
                    MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_SafetyUserRequired,
                        TranslatableStrings.Instance.CAPTION_ERROR,
                        System.Windows.MessageBoxButton.OK);
                }
                else
                {
                    await WriteConfig(mechUnitGroup, robControllerConnection);
                }
            }
        }

        /// <summary>
        /// Reset asks twice: first the save prompt, then, once a connection is found, an explicit
        /// reset confirmation.
        /// </summary>
        private async void btnResetControllerToFactorySettings_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            if (SaveBeforeLoading() != System.Windows.MessageBoxResult.Cancel)
            {
                TMechanicalUnitGroup mechUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

                if (mechUnitGroup != null)
                {
                    RobotStudio.Services.RobApi.RobControllerConnection robControllerConnection;
                    if (!mechUnitGroup.Controller.TryGetRobControllerConnection(out robControllerConnection))
                    {
                        MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_CouldNotFindController,
                            TranslatableStrings.Instance.CAPTION_ERROR,
                            System.Windows.MessageBoxButton.OK);
                    }
                    else
                    {
                        // Only an explicit No stops the reset here. Any other result of the Yes/No
                        // question goes on to the reset.
                        if (MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_ResetToFactorySettings,
                            TranslatableStrings.Instance.MESSAGE_Caption_ResetToFactorySettings, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                        {
                            return;
                        }

                        await ResetToFactorySettings(mechUnitGroup, robControllerConnection);
                    }
                }
            }
        }

        /// <summary>
        /// This restarts only when the user answers Yes. Any other answer leaves the controller
        /// running.
        /// </summary>
        protected async Task RestartControllerWithQuestion(RobotStudio.Services.RobApi.RobControllerConnection connection)
        {
            if (MockableMessageBox.ShowQuestion(TranslatableStrings.Instance.MESSAGE_Question_RestartController,
                TranslatableStrings.Instance.MESSAGE_Question_RestartController_Caption, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                await RestartController(connection);
            }
        }

        /// <summary>
        /// A virtual controller in the active station is started through the station. Otherwise a
        /// connected real controller is warm-started if the remote warm start check passes. Any
        /// exception from either path is turned into an error box and is not passed on.
        /// </summary>
        protected async Task RestartController(RobotStudio.Services.RobApi.RobControllerConnection conn)
        {
            try
            {
                //Check if virtual controller
                if (Station.ActiveStation != null)
                {
                    // The station's controllers are matched to the connection by system id. A
                    // match means the controller is virtual and is started instead of being
                    // restarted over the connection.
                    RsIrc5Controller virt = Station.ActiveStation.Irc5Controllers.FirstOrDefault(c => c.SystemId.Equals(conn.ControllerInfo.SystemId));

                    if (virt != null)
                    {
                        await virt.StartAsync();
                        return;
                    }
                }

                // When the connection is not connected, the method ends without a restart and
                // without a message.
                if (conn.IsConnected)
                {
                    string reason;
                    // The availability check for the remote warm start fills in reason when it
                    // fails, and that text is shown to the user.
                    if (RobotStudio.UI.Controller.ControllerCommandHelper.CheckCtrlAvailability(conn,
                            "UAS_REMOTE_WARMSTART", true, false, false, out reason))
                    {
                        await conn.Restart();
                        return;
                    }

                    // Here the reason is the message and the failure text is the caption. This is
                    // the reverse of the catch block below.
                    SafeMoveCommon.GUI.MockableMessageBox.ShowError(reason, 
                        TranslatableStrings.Instance.ERROR_FailedRestartController,
                        System.Windows.MessageBoxButton.OK);
                }
            }
            catch
            {
                // Any exception, including one from StartAsync or Restart, ends in this generic
                // message. The exception details are not shown.
                SafeMoveCommon.GUI.MockableMessageBox.ShowError(TranslatableStrings.Instance.ERROR_FailedRestartController, 
                    TranslatableStrings.Instance.ERROR_FailedRestartController_Caption, System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// This selects the group that belongs to the given drive module id, if the controller has
        /// one, and then clears the station selection.
        /// </summary>
        protected void SelectMechanicalUnit(SafetyControllerConfigurationViewModel controller, int driveModuleId)
        {
            TMechanicalUnitGroup mechUnitGroup;
            if(controller.TryGetMechanicalUnitGroup(driveModuleId, out mechUnitGroup))
            {
                MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup = mechUnitGroup;
            }
            // The selection is cleared even when the lookup failed, and in that case the previous
            // group stays selected.
            SafeMoveSelection.ClearSelection(SelectionReason.Unknown);
        }
    }
}
