/*
 * Base tree node for a group's tools. It sets the caption, the icon and a Tag that points to
 * itself, and leaves subclasses to decide whether a tool can be added.
 */
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.Images;


namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels {
	abstract class ToolCollectionViewModel : VisualGeometryTreeNodeSetViewModel<ToolViewModel> {
		public ToolCollectionViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, SafeFunctionSet<ToolViewModel> set) : base(undoRedoParent, mechanicalUnitGroup, set) {
			Text = TranslatableStrings.Instance.CAPTION_TreeNode_Tools;
			Image = ImageHelper.LoadWPFImage("Tool.png");
			// The node is its own Tag, so a handler that gets only the Tag still reaches this
			// collection.
			Tag = this;
		}

		public abstract bool CanAddTool();
	}
}
