/*
 * Tool change node of a mechanical unit group. The static constructor adds a paste button to this
 * type's context menu once. Adding a tool is allowed only while the list is empty, so at most one
 * tool is added this way.
 */
using System.Linq;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMoveCommon.UndoRedo;

using ABB.Robotics.RobotStudio.Environment;
using SafeMoveCommon.Collections;
using SafeMoveConfigurations.Versions._1;

namespace SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels
{
    internal class ToolChangeViewModel : ToolCollectionViewModel
    {
        static ToolChangeViewModel()
        {
            ContextMenuCreator.CreatePasteButton(UIEnvironment.GetContextMenu(typeof(ToolChangeViewModel).Name));
        }

        public ToolChangeViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<SafeMoveBase.ViewModels.ToolViewModel> set)
            : base(undoRedoParent, mechanicalUnitGroup, set)
        {
        }

        internal virtual void LoadConfig(ToolChange toolChange)
        {
        }

        public override bool CanAddTool()
        {
            return !Items.Any();
        }
    }
}
