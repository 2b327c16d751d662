/*
 * Sets up the base tool window context to list only controllers assignable to
 * SafetyControllerConfigurationViewModel, in a SafeMoveTreeModel typed with
 * MechanicalUnitGroupViewModel.
 */
using ABB.Robotics.RobotStudio.UI;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1
{
    class SafeMoveToolWindowDataContext : ViewModels.SafeMoveToolWindowDataContext
    {
        public SafeMoveToolWindowDataContext() : base(typeof(SafetyControllerConfigurationViewModel), new SafeMoveTreeModel<MechanicalUnitGroupViewModel>())
        {
        }
    }
}
