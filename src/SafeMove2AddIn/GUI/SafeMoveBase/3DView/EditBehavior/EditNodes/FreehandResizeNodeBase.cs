/*
 * Resize arrow whose length shows the abstract Value. Dragging along the arrow adds the distance
 * moved along the axis directly to Value, and any view model property change calls DrawGraphic.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.EditBehavior.EditNodes
{
    internal abstract class FreehandResizeNodeBase<TViewModel> : FreehandLinearEditNodeBase<TViewModel> where TViewModel : MechanicalUnitGroupPartGeometryWpfTreeNode
    {
        private string undoName;
        protected abstract double Value { get; set; }

        public FreehandResizeNodeBase(TViewModel viewModel, Color color, Color selectedColor, JointAttachmentInfo attachedToJoint, Vector3 arrowDirection, string undoName) :
            base(viewModel, color, selectedColor, attachedToJoint, arrowDirection)
        {
            this.undoName = undoName;
            DrawGraphic();
        }

        protected override void PerformMove(double diff, Vector3 directionInLocalCoords)
        {
            // Example: with Value 0.5, a drag of 0.02 along the axis gives 0.52.
            Value += diff;
        }

        public override string UndoName
        {
            get { return undoName; }
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawGraphic();
        }

        protected override void CreateTemporaryGraphics()
        {
            // The arrow spans Value along Direction, centred on the origin. For Value 0.5 the line
            // is 0.075 and the head is Value × 20 = 10, which stays inside the clamp range 4 to
            // 100. Pickable is set here directly rather than through the base call.
            double line = Value * 0.15;
            double head = Math.Max(Math.Min(Value * 20, 100), 4);

            Graphic = TemporaryGraphicsGenerator.DrawArrow(Direction * (Value / 2), Direction * -(Value / 2), line,
                                                           head, OriginalColor);
            Graphic.Topmost = true;
            Graphic.Pickable = true;
        }
    }
}
