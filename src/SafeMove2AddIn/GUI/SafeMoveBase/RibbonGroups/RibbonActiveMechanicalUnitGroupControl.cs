/*
 * Builds a ribbon header and a combo box that lists the mechanical unit groups held by the shared
 * selection manager, and keeps the combo box and the manager's selection in step both ways. The
 * constructor adds the controls, subscribes to the manager's add, remove and selection events, and
 * then fills the list once. The list is rebuilt whenever a group is added or removed and each time
 * the drop-down opens. Choosing an item writes its tagged group to the manager, and a change made
 * through the manager reselects the item holding that same object.
 */
using ABB.Robotics.RobotStudio.Environment;
using System;
using System.Linq;
using SafeMoveCommon.Events;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups
{
  class RibbonActiveMechanicalUnitGroupControl<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
  {
    CommandBarComboBox cmbRobot;
    /// <summary>
    /// Ribbon group Id, appended to each item button id so that the same group shown in several
    /// ribbon groups gets a distinct button id.
    /// </summary>
    string btnPostfix;

    public RibbonActiveMechanicalUnitGroupControl(RibbonGroup ribbonGroup)
    {
      // Set first because CreateRobotComboBoxItem reads it when the list is filled below.
      btnPostfix = ribbonGroup.Id;
      AddLabel(ribbonGroup);
      AddRobotSelection(ribbonGroup);
      RegisterEventHandlers();
      // Runs after AddRobotSelection, because filling the list clears and adds to cmbRobot.
      UpdateMechanicalUnitGroups();
    }

    private void RegisterEventHandlers()
    {
      MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.MechanicalUnitGroups.Added += (o,a) => UpdateMechanicalUnitGroups();
      MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.MechanicalUnitGroups.Removed += (o,a) => UpdateMechanicalUnitGroups();
      MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroupChanged += SelectedMechanicalUnitGroupChanged;
    }

    void SelectedMechanicalUnitGroupChanged(object sender, EventArgs e)
    {
      var selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;
      // Matches by object reference on Tag; if no item holds that exact object, for example after
      // a null selection, FirstOrDefault yields null and the combo box selection is cleared.
      cmbRobot.SelectedItem = cmbRobot.Items.FirstOrDefault(c => c.Tag == selectedMechanicalUnitGroup);
    }

    private void AddLabel(RibbonGroup ribbonGroup)
    {
      var lblRobot = new CommandBarHeader(TranslatableStrings.Instance.CAPTION_ActiveRobot);
      ribbonGroup.Controls.Add(lblRobot);
      ribbonGroup.SetControlLayout(lblRobot, RibbonControlLayout.Small,
                                     RibbonControlLayout.Left);
    }

    private void AddRobotSelection(RibbonGroup ribbonGroup)
    {
      cmbRobot = new CommandBarComboBox("cmbSafeMoveCommonRobot" + ribbonGroup.Id);
      cmbRobot.Width = 150;
      cmbRobot.DropDown += (o,a) => UpdateMechanicalUnitGroups();
      cmbRobot.SelectionChanged += cmbRobot_SelectionChanged;
      ribbonGroup.Controls.Add(cmbRobot);
      ribbonGroup.SetControlLayout(cmbRobot, RibbonControlLayout.Small,
                                     RibbonControlLayout.Center);
    }

    void cmbRobot_SelectionChanged(object sender, EventArgs e)
    {
      // A null selection is not passed on, so the manager keeps its group while the combo box
      // shows nothing.
      if (cmbRobot.SelectedItem != null)
        MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup =
          cmbRobot.SelectedItem.Tag as TMechanicalUnitGroup;
    }

    private void UpdateMechanicalUnitGroups()
    {
      var selectedMechanicalUnitGroup = MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup;

      CommandBarComboBoxItem defaultRobotCmb = null;

      cmbRobot.Items.Clear();

      foreach(TMechanicalUnitGroup mu in MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.MechanicalUnitGroups)
      {
        CommandBarComboBoxItem robotCmdItem = CreateRobotComboBoxItem(mu);
        if (selectedMechanicalUnitGroup != null)
        {
          // The previous selection is matched by controller reference and drive module id rather
          // than by object identity, so a different view model for the same drive module is still
          // reselected.
          if (ReferenceEquals(selectedMechanicalUnitGroup.Controller, mu.Controller) &&
              selectedMechanicalUnitGroup.DriveModuleId == mu.DriveModuleId)
          {
            defaultRobotCmb = robotCmdItem;
          }
        }
        cmbRobot.Items.Add(robotCmdItem);
      }

      // With exactly one group, that group is selected whatever was chosen before; otherwise the
      // matching group is selected if there is one, and with no match nothing is set.
      if (cmbRobot.Items.Count == 1)
      {
        cmbRobot.SelectedItem = cmbRobot.Items.First();
      }
      else if (defaultRobotCmb != null) {
        cmbRobot.SelectedItem = defaultRobotCmb;
      }
    }

    private CommandBarComboBoxItem
    CreateRobotComboBoxItem(TMechanicalUnitGroup mechanicalUnitGroup)
    {
      string itembuttonid = mechanicalUnitGroup.Controller.SystemId + "." + mechanicalUnitGroup.DriveModuleId;
      string itembuttonname = mechanicalUnitGroup.Controller.SystemName + "." + mechanicalUnitGroup.Robot.Name; 

      var cmbItem = new CommandBarButton( "btnSafeMoveStopDistanceSimulatorRobot_" + itembuttonid + "_" + btnPostfix, itembuttonname);
      cmbItem.DisplayAsCheckBox = true;
      cmbItem.DefaultEnabled = true;

      // Setting a tag on a control, makes it possible to retrive the settings 
      // object of a dynamically created button 
      cmbItem.Tag = mechanicalUnitGroup;

      // The check mark is recomputed on each UI update by reference-comparing the combo box's
      // selected tag with this item's group.
      cmbItem.UpdateCommandUI += (o, a) => a.Checked = cmbRobot.SelectedItem != null && cmbRobot.SelectedItem.Tag == mechanicalUnitGroup;

      return new CommandBarComboBoxItem(cmbItem);
    }

  }
}
