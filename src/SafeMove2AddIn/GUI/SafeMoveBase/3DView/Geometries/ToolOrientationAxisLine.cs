/*
 * Draws a line showing where one axis of the active tool points. The line starts at the tool's
 * TCP, expressed in the flange frame the geometry is attached to. It is redrawn when the task's
 * active tool changes. No line is drawn while there is no active tool.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class ToolOrientationAxisLine : SingleGraphicBase
    {
        private Color color;
        private Vector3 axis;
        private double length;

        public ToolOrientationAxisLine(ToolOrientationVectorToleranceViewModel toolOrientationVectorTolerance,
            Vector3 axis, double length, Color color)
            : base(toolOrientationVectorTolerance.MechanicalUnitGroup, toolOrientationVectorTolerance.AssociatedMechanism, toolOrientationVectorTolerance, 
                JointAttachmentInfo.Flange(toolOrientationVectorTolerance.AssociatedMechanism))
        {
            this.color = color;
            this.axis = axis;
            this.length = length;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (HasMechanism)
            {
                Mechanism.Task.ActiveToolChanged -= ToolChanged;
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            // draw the direction of the TCP
            // must transform to direction to be in flange frame
            if (Mechanism.Task.ActiveTool == null)
            {
                return;
            }
            Vector3 tcpInFlangeFrame = GetToolTCPInFlangeCoordinates();
            // MultiplyVector applies only the tool frame's rotation, so the axis becomes a
            // flange-frame direction. For example, with an unrotated tool frame, (0,0,1) stays
            // (0,0,1).
            Vector3 directionInFlangeFrame = Mechanism.Task.ActiveTool.Frame.Matrix.MultiplyVector(axis);

            // Ends at tcp + direction × length, with width 4.
            graphic = TemporaryGraphicsGenerator.DrawLine(tcpInFlangeFrame, tcpInFlangeFrame + directionInFlangeFrame * length, 4, color);
        }

        /// <summary>
        /// Returns the zero vector when there is no mechanism or no active tool.
        /// </summary>
        private Vector3 GetToolTCPInFlangeCoordinates()
        {
            if (!HasMechanism || Mechanism.Task.ActiveTool == null)
            {
                return new Vector3();
            }
            return Mechanism.Task.ActiveTool.Frame.Translation;
        }

        /// <summary>
        /// Subscribes so tool changes trigger DrawGraphic.
        /// </summary>
        protected override void MechanismChanged()
        {
            base.MechanismChanged();
            if (HasMechanism)
            {
                Mechanism.Task.ActiveToolChanged += ToolChanged;
            }
        }

        private void ToolChanged(object sender, ABB.Robotics.RobotStudio.ProjectObjectPropertyChangedEventArgs e)
        {
            DrawGraphic();
        }
    }
}
