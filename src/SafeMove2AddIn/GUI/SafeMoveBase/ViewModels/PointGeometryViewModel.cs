/*
 * Presents a single 3D point as an enclosing geometry item with its own text and icon. Its
 * editable position uses a reference coordinate system chosen from the joint attachment. Geometry
 * builds a fresh point from the current position on each read.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels.Utilities;
using SafeMove2AddIn.GUI.ViewModels.Math;
using SafeMoveCommon;
using SafeMoveCommon.UndoRedo;
using System.Windows.Media;
using ABB.Robotics.Math;
using SafeMoveCommon.Geometries;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels
{
    internal class PointGeometryViewModel : EnclosingGeometryViewModel
    {
        public Vector3ViewModel Position
        {
            get;
            private set;
        }

        public override IGeometry Geometry
        {
            get
            {
                // A new PointGeometry is built on every read, so edits made through Position show
                // up without any cached copy to refresh.
                return new PointGeometry(Position.Vector3);
            }
        }

        public PointGeometryViewModel(IUndoableObject undoRedoParent, MechanicalUnitGroupViewModel mechanicalUnitGroup, JointAttachmentInfo attachedToJoint, Vector3 position, string text)
            : base(undoRedoParent, mechanicalUnitGroup, attachedToJoint)
        {
            Tag = this;
            Text = text;
            Image = Images.ImageHelper.LoadWPFImage("Point.png");
            // Edits to the position are recorded under this item for undo.
            Position = new Vector3ViewModel(this, position, RefCoordSysItemFactory.GetRefCoordSysItemForJointAttachment(mechanicalUnitGroup, AssociatedMechanism, attachedToJoint), Translation.TranslatableStrings.Instance.UNDO_Edit_Point);
        }        
    }
}
