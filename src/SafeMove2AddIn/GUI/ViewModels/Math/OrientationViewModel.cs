/*
 * A Vector3ViewModel for orientation angles that adds no behaviour; its constructor forwards every
 * argument unchanged, and it defaults to showing the reference combo box.
 */
using ABB.Robotics.Math;
using SafeMoveCommon.UndoRedo;

namespace SafeMove2AddIn.GUI.ViewModels.Math
{
    class OrientationViewModel : Vector3ViewModel
    {
        public OrientationViewModel(IUndoableObject undoRedoParent,
                         Vector3 value,
                         RefCoordSysItemEx outputRefCoordSysItem,
                         RefCoordSysEx refCoordSys,
                         string undoName = null,
                         bool showReferenceComboBox = true) : base(undoRedoParent, value, outputRefCoordSysItem, refCoordSys, undoName, showReferenceComboBox)
        {
        }
    }
}
