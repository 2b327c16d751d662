/*
 * Reports whether the selection manager for this group type currently holds a selected mechanical
 * unit group, and offers a command handler that enables a command only then.
 */
using ABB.Robotics.RobotStudio.Environment;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase.RibbonGroups
{
  class RibbonGroupBase<TMechanicalUnitGroup> where TMechanicalUnitGroup : MechanicalUnitGroupViewModel
  {
    public bool IsActiveMechanicalUnitGroupOfValidType()
    {
      return MechanicalUnitGroupSelectionManager<TMechanicalUnitGroup>.Instance.SelectedMechanicalUnitGroup != null;
    }

    protected void IsActiveMechanicalUnitGroupOfValidType_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
    {
      e.Enabled = IsActiveMechanicalUnitGroupOfValidType();
    }
  }
}
