/*
 * Builds the SafeMove "Tools" ribbon group with an online-monitor button and a violation-report
 * button. Every handler reads the currently selected mechanical unit group from the selection
 * manager. The update handlers use it to enable or disable the buttons. The execute handlers use
 * it to find the controller reference whose SystemId matches the group's controller. The
 * online-monitor handler selects that controller and forwards to an existing command. The report
 * handler copies the configuration to a temp file and shows the report from it.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups;
using SafeMove2AddIn.GUI.Translation;
using System;
using System.IO;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups
{
    /// <summary>
    /// Handles all events from ribbon "Tools" group. The let user Start/Stop online monitor and show report.
    /// </summary>
    class RibbonGroupTools : RibbonGroupBase<MechanicalUnitGroupViewModel>
    {
        #region Private Fields

        /// <summary>
        /// Existing command looked up by the "OnlineMonitor" ID; the wrapper button forwards
        /// execution to it.
        /// </summary>
        private CommandBarButton btnOnlineMonitor;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Creates all ribbon objects in the parameter "Tab". This includes one ribbon group and its buttons.
        /// </summary>
        /// <param name="tab">
        /// The tab in Ribbon where our menu should be displayed. This tab must be created outside this class.
        /// </param>
        public RibbonGroupTools(RibbonTab tab)
        {
            // *************** Tools ******************
            RibbonGroup newGroupTools = new RibbonGroup("VSM1SafeMoveTools", TranslatableStrings.Instance.CAPTION_TreeNode_Tools);


            // -- Online monitor
            btnOnlineMonitor = CommandBarButton.FromID("OnlineMonitor");

            // The wrapper has its own ID but copies the wrapped command's caption and images, so
            // it looks the same while enabling through its own UpdateCommandUI handler.
            CommandBarButton btnOnlineMonitorWrapper = new CommandBarButton("btnSafeMove2OnlineMonitor", btnOnlineMonitor.Caption);
            btnOnlineMonitorWrapper.LargeImage = btnOnlineMonitor.LargeImage;
            btnOnlineMonitorWrapper.Image = btnOnlineMonitor.Image;

            btnOnlineMonitorWrapper.UpdateCommandUI += BtnOnlineMonitorWrapper_UpdateCommandUI;
            btnOnlineMonitorWrapper.ExecuteCommand += BtnOnlineMonitorWrapper_ExecuteCommand;
            newGroupTools.Controls.Add(btnOnlineMonitorWrapper);

            // --- Violation Report
            CommandBarButton btnShowReport = new CommandBarButton("btnSafeMove2ShowReport", TranslatableStrings.Instance.CAPTION_Ribbon_ShowReport);
            btnShowReport.LargeImage = SafeMove2AddIn.Images.ImageHelper.LoadImage("SafetyReport_32.png");
            btnShowReport.Image = SafeMove2AddIn.Images.ImageHelper.LoadImage("SafetyReport_16.png");
            btnShowReport.UpdateCommandUI += BtnShowReport_UpdateCommandUI;
            btnShowReport.ExecuteCommand += btnShowReport_ExecuteCommand;
            btnShowReport.HelpText = TranslatableStrings.Instance.CAPTION_Ribbon_ToolTip_ShowReport;
            newGroupTools.Controls.Add(btnShowReport);

            // The group is added to the tab only after both buttons are in it.
            tab.Groups.Add(newGroupTools);
        }

        private void BtnOnlineMonitorWrapper_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            MechanicalUnitGroupViewModel selectedUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
            if (selectedUnitGroup == null)
                return;


            // If no controller reference has the group's SystemId, the command does nothing.
            ControllerObjectReference controller = ControllerManager.ControllerReferences.FirstOrDefault((c) => c.SystemId == selectedUnitGroup.Controller.SystemId);
            if (controller == null)
                return;

            // The selection is cleared first so that it holds only the matching controller when
            // btnOnlineMonitor.Execute runs.
            Selection.SelectedObjects.Clear();
            Selection.SelectedObjects.Add(controller);
            btnOnlineMonitor.Execute();
        }

        /// <summary>
        /// Every exception in the body is caught and logged, including any thrown by the awaited
        /// file transfer, so none leaves this async void handler.
        /// </summary>
        private async void btnShowReport_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            try
            {
                MechanicalUnitGroupViewModel selectedUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
                if (selectedUnitGroup == null)
                    return;

                var controller = ControllerManager.ControllerReferences.FirstOrDefault((c) => c.SystemId == selectedUnitGroup.Controller.SystemId);
                if (controller == null)
                    return;

                // configurationFilename is the group's configuration file name, while
                // configurationFileName, which differs only in case, is the local temp path that
                // receives the copy.
                var configurationFilename = selectedUnitGroup.GetSafetyConfigurationFilename();
                // Path.GetTempFileName creates an empty file with a unique name, which GetFile
                // then fills.
                string configurationFileName = Path.GetTempFileName();
                await SafetyControllerFileTransfer.GetFile(selectedUnitGroup.Controller, configurationFileName, configurationFilename);
                // The report is opened with the selected group's report pin.
                var usedPin = selectedUnitGroup.ReportPin;
                RibbonGroupConfiguration.ShowReport(configurationFileName, usedPin);
                // The temp copy is removed once ShowReport has returned.
                File.Delete(configurationFileName);
            }
            catch (Exception ex)
            {
                ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
            }
        }

        #endregion Public Constructors

        #region Private Methods

        private void BtnOnlineMonitorWrapper_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            MechanicalUnitGroupViewModel selectedUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
            // The button is disabled when nothing is selected or the selected group's controller
            // is a station virtual controller.
            e.Enabled = selectedUnitGroup != null && !selectedUnitGroup.Controller.IsStationVC;
        }

        private void BtnShowReport_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            MechanicalUnitGroupViewModel selectedUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
            // Unlike online monitoring, the report is available for any selected group, virtual
            // controllers included.
            e.Enabled = selectedUnitGroup != null;

        }

        #endregion Private Methods
    }
}
