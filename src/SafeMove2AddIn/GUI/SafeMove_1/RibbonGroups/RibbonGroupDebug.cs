/*
 * Adds a Debug ribbon group whose popup buttons inject synthetic event-log debug messages for the
 * mechanical unit group currently selected in MechanicalUnitGroupSelectionManager. The constructor
 * builds the buttons and wires each one to one of three async helpers, passing either the current
 * time or a time 30 minutes earlier. Each helper reads the selected group and randomly picks
 * codes, zones, tools or joints from it. It then asks the group's controller ElogProvider to build
 * a message and passes that message to AddDebugMessages. Nothing is kept between clicks, since all
 * input comes from the selection at click time, and exceptions are logged rather than rethrown.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;
using SafeMove2AddIn.ELog;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using MechanicalUnitGroupViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.MechanicalUnitGroupViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SafeMove2AddIn.GUI.SafeMove_1.RibbonGroups
{
    /// <summary>
    /// Typed with the SafeMove 1.0 MechanicalUnitGroupViewModel, which is the same type the helpers
    /// request from the selection manager.
    /// </summary>
    class RibbonGroupDebug : SafeMoveBase.RibbonGroups.RibbonGroupBase<MechanicalUnitGroupViewModel>
    {
        #region Constructor
        /// <summary>
        /// Registers the group on the given tab as a side effect; the object keeps no reference to
        /// its buttons, so the event handlers are the only link to the helper methods.
        /// </summary>
        public RibbonGroupDebug(RibbonTab ribbonTab)
        {
            RibbonGroup ribbonGroup = new RibbonGroup("SafeMove_DebugRibbonGroup_SM1", "Debug");

            CommandBarButton buttonDebugSTZViolation = new CommandBarButton("btnDebugAddSTZViolation", "STZ violation");
            buttonDebugSTZViolation.DefaultEnabled = true;
            // The handler is an async lambda on an event, so nothing awaits it from outside; each
            // helper catches its own exceptions so none escape through the handler.
            buttonDebugSTZViolation.ExecuteCommand += async (o, a) => { await AddNewSTZViolation(DateTime.Now); };

            CommandBarButton buttonDebugSTZViolationOld = new CommandBarButton("btnDebugAddOldSTZViolation", "OLD STZ violation");
            buttonDebugSTZViolationOld.DefaultEnabled = true;
            // Differs from the plain STZ button only in the timestamp: a click at 10:45 yields a
            // message stamped 10:15.
            buttonDebugSTZViolationOld.ExecuteCommand += async (o, a) => { await AddNewSTZViolation(DateTime.Now - TimeSpan.FromMinutes(30)); };

            CommandBarButton buttonDebugSARViolation = new CommandBarButton("btnDebugAddSARViolation", "SAR violation");
            buttonDebugSARViolation.DefaultEnabled = true;
            buttonDebugSARViolation.ExecuteCommand += async (o, a) => { await AddNewSARViolation(DateTime.Now); };

            CommandBarButton buttonDebugSARViolationOld = new CommandBarButton("btnDebugAddSOldARViolation", "OLD SAR violation");
            buttonDebugSARViolationOld.DefaultEnabled = true;
            buttonDebugSARViolationOld.ExecuteCommand += async (o, a) => { await AddNewSARViolation(DateTime.Now - TimeSpan.FromMinutes(30)); };

            CommandBarButton buttonDebugViolation = new CommandBarButton("btnAddRandomViolation", "Random violation");
            buttonDebugViolation.DefaultEnabled = true;
            buttonDebugViolation.ExecuteCommand += async (o, a) => { await AddRandomViolation(DateTime.Now); };

            CommandBarPopup buttonDebugViolationGroup = new CommandBarPopup("popupDebugAddViolation", "Add Violation");
            // Forced to always enabled, so the popup stays usable even with no group selected; in
            // that case the helpers simply do nothing.
            buttonDebugViolationGroup.Enabled = CommandBarPopupEnableMode.Always;
            buttonDebugViolationGroup.Controls.Add(buttonDebugSTZViolation);
            buttonDebugViolationGroup.Controls.Add(buttonDebugSTZViolationOld);
            buttonDebugViolationGroup.Controls.Add(buttonDebugSARViolation);
            buttonDebugViolationGroup.Controls.Add(buttonDebugSARViolationOld);
            buttonDebugViolationGroup.Controls.Add(buttonDebugViolation);

            ribbonGroup.Controls.Add(buttonDebugViolationGroup);

            ribbonTab.Groups.Add(ribbonGroup);
        }

        private async Task AddRandomViolation(DateTime timeStamp)
        {
            // Pool for the random pick; each code has a matching case in the switch below that
            // builds its argument array, and a code without a case would be sent with null args.
            List<int> validDebugMessagesCodes = new List<int> { 450, 455, 458, 456, 465, 467, 480 };

            try
            {
                Random random = new Random();

                MechanicalUnitGroupViewModel selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
                if (selectedMechanicalUnitGroup != null)
                {
                    // Next excludes its upper bound, so the index runs 0 to 6 and each of the
                    // seven codes can be drawn.
                    int randomViolationCode = validDebugMessagesCodes[random.Next(0, validDebugMessagesCodes.Count)];

                    ElogProvider elogProvider = selectedMechanicalUnitGroup.Controller.ElogProvider;
                    if (elogProvider != null)
                    {
                        string[] args = null;
                        // Every argument list starts with the drive module id; depending on the
                        // code it adds the robot name and fixed literal values.
                        switch (randomViolationCode)
                        {
                            case 450:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), selectedMechanicalUnitGroup.Robot.Name };
                                break;
                            case 455:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), "1" };
                                break;
                            case 458:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), "34" };
                                break;
                            case 456:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString() };
                                break;
                            case 465:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), selectedMechanicalUnitGroup.Robot.Name, "1" };
                                break;
                            case 467:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), selectedMechanicalUnitGroup.Robot.Name, "3" };
                                break;
                            case 480:
                                args = new string[] { selectedMechanicalUnitGroup.DriveModuleId.ToString(), selectedMechanicalUnitGroup.Robot.Name, "1", "1" };
                                break;
                        }

                        // The message carries the chosen code, its args and the caller's
                        // timestamp, and is submitted as a one-element array.
                        RobEventLogMessage message = elogProvider.CreateGeneralDebugMessage(randomViolationCode, args, timeStamp);
                        await elogProvider.AddDebugMessages(new RobEventLogMessage[] { message });
                    }
                }
            }
            catch (Exception ex) { ApplicationLogger.LogException(ex); }
        }

        private async Task AddNewSARViolation(DateTime timestamp)
        {
            try
            {
                Random random = new Random();

                MechanicalUnitGroupViewModel selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
                // The Any check ensures the index drawn below is within range, so
                // Skip(...).First() always finds an element.
                if (selectedMechanicalUnitGroup != null && selectedMechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Any())
                {
                    int zoneNumber = random.Next(0, selectedMechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Count);
                    SupervisedAxesRangeViewModel zone = selectedMechanicalUnitGroup.SupervisedAxesRanges.AxesRanges.Skip(zoneNumber).First();

                    ElogProvider elogProvider = selectedMechanicalUnitGroup.Controller.ElogProvider;
                    if (elogProvider != null)
                    {
                        // The joint is drawn from 1 up to the highest joint id inclusive, e.g. a
                        // Max of 6 gives 1..6; an empty JointIds makes Max throw, which the catch
                        // logs.
                        RobEventLogMessage message = elogProvider.CreateSARDebugMessage(zone.Id, random.Next(1, selectedMechanicalUnitGroup.JointIds.Max() + 1), timestamp);
                        await elogProvider.AddDebugMessages(new RobEventLogMessage[] { message });
                    }
                }
            }
            catch (Exception ex) { ApplicationLogger.LogException(ex); }

        }

        private async Task AddNewSTZViolation(DateTime timestamp)
        {
            try
            {
                Random random = new Random();

                MechanicalUnitGroupViewModel selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<MechanicalUnitGroupViewModel>.Instance.SelectedMechanicalUnitGroup;
                // Both zones and tools must be non-empty, because each is indexed by a random draw
                // below.
                if (selectedMechanicalUnitGroup != null && selectedMechanicalUnitGroup.SupervisedToolZones.Zones.Any() && selectedMechanicalUnitGroup.Tools.Items.Any())
                {
                    int zoneNumber = random.Next(0, selectedMechanicalUnitGroup.SupervisedToolZones.Zones.Count);
                    SupervisedToolZoneViewModel zone = selectedMechanicalUnitGroup.SupervisedToolZones.Zones.Skip(zoneNumber).First();

                    int toolNumber = random.Next(0, selectedMechanicalUnitGroup.Tools.Items.Count);
                    SafeMove_1._0.ViewModels.ToolViewModel tool = selectedMechanicalUnitGroup.Tools.Items.Skip(toolNumber).First() as SafeMove_1._0.ViewModels.ToolViewModel;

                    ElogProvider elogProvider = selectedMechanicalUnitGroup.Controller.ElogProvider;
                    if (elogProvider != null)
                    {
                        // Encodes the tool id as two binary digits: 0 becomes "00", 1 becomes
                        // "01", 2 becomes "10", and any other id becomes "11".
                        string supervisedToolBinary = tool.Id == 0 ? "00" : tool.Id == 1 ? "01" : tool.Id == 2 ? "10" : "11";
                        // Draws 1..12 and then shifts values above 4 up by 6, so the geometry id
                        // lands in 1..4 or 11..18; for example a draw of 5 becomes 11 and 12
                        // becomes 18.
                        int supervisedToolGeometryId = random.Next(1, 13);
                        if (supervisedToolGeometryId > 4) supervisedToolGeometryId += 6;

                        RobEventLogMessage message = elogProvider.CreateSTZDebugMessage(zone.Id, supervisedToolBinary, supervisedToolGeometryId, timestamp);
                        await elogProvider.AddDebugMessages(new RobEventLogMessage[] { message });
                    }
                }
            }
            catch (Exception ex) { ApplicationLogger.LogException(ex); }
        }
        #endregion
    }
}
