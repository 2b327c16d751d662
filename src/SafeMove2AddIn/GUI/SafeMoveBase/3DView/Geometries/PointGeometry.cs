/*
 * Draws one configured point as a 10-pixel point-cloud graphic in the given color, with an
 * optional label placed at the point. It subscribes to the view model's Position.ValuesChanged, so
 * moving the point also moves the label and redraws it. Dispose removes that subscription.
 */
using System;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    class PointGeometry : SingleGraphicBase
    {
        PointGeometryViewModel point;
        System.Drawing.Color color;
        bool forceDrawLabel;
        /// <summary>
        /// Redraws only when the value actually changes, so setting the same value again does
        /// nothing.
        /// </summary>
        public bool ForceDrawLabel { get => forceDrawLabel; set { if (forceDrawLabel != value) { forceDrawLabel = value; DrawGraphic(); } } }

        protected override void CreateTemporaryGraphics()
        {
            graphic = TemporaryGraphicsGenerator.DrawPointCloud(Matrix4.Identity, new Vector3[] { point.Position.Vector3 }, color, 10);
            // Forcing shows the existing label graphic even while IsLabelVisible is false. A null
            // LabelGraphic is skipped.
            if (IsLabelVisible == false && forceDrawLabel && LabelGraphic != null)
            {
                LabelGraphic.Visible = true;
            }
        }
        public PointGeometry(PointGeometryViewModel point, System.Drawing.Color color, string label = null) :
                        base(point.MechanicalUnitGroup, point.AssociatedMechanism, point, point.AttachedToJoint)
        {
            this.color = color;
            this.point = point;
            Label = label;
            LabelPosition = point.Position.Vector3;
            point.Position.ValuesChanged += Position_ValuesChanged;
            DrawGraphic();
        }

        public override void Dispose()
        {
            base.Dispose();
            point.Position.ValuesChanged -= Position_ValuesChanged;
        }

        private void Position_ValuesChanged(object sender, EventArgs e)
        {
            LabelPosition = point.Position.Vector3;
            DrawGraphic();
        }
    }
}
