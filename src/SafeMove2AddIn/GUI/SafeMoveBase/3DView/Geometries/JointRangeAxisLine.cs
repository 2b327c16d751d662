/*
 * Draws a straight line for a joint range. The line starts at the joint origin and runs along a
 * given direction for a given length in a given colour. The line's offset is kept in Translation
 * and applied again after each redraw. MechanismChanged subscribes to the task's active-tool
 * event, which triggers a redraw, and Dispose removes that handler. Nothing is drawn while the
 * joint range is disabled.
 */
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    internal class JointRangeAxisLine : SingleGraphicBase
    {
        private Color color;
        private Vector3 axis;
        private double length;
        private Vector3 translation;
        private JointRangeViewModel jointRange;

        /// <summary>
        /// The setter moves the current graphic at once. The stored value lets
        /// CreateTemporaryGraphics place a newly drawn line, which starts at the origin, at the
        /// same offset.
        /// </summary>
        public Vector3 Translation
        {
            get { return translation; }
            set
            {
                translation = value;
                SetGraphicTranslation(Translation);
            }
        }

        public JointRangeAxisLine(JointRangeViewModel jointRange, Vector3 axis, double length, Color color)
            : base(jointRange.MechanicalUnitGroup, jointRange.AssociatedMechanism, jointRange, new JointAttachmentInfo(jointRange.AssociatedMechanism, jointRange.JointId))
        {
            this.color = color;
            this.axis = axis;
            this.length = length;
            this.jointRange = jointRange;

            // Subscribes to the active-tool event for the mechanism passed to the base
            // constructor.
            MechanismChanged();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (HasMechanism && Mechanism.Task != null)
            {
                Mechanism.Task.ActiveToolChanged -= ToolChanged;
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            if (!jointRange.IsEnabled)
            {
                return;
            }
            // For example, with axis (1,0,0) and length 0.2, the line runs from (0,0,0) to
            // (0.2,0,0) with width 4.
            graphic = TemporaryGraphicsGenerator.DrawLine(new Vector3(0, 0, 0), (axis * length), 4, color);
            SetGraphicTranslation(Translation);
        }

        protected override void MechanismChanged()
        {
            base.MechanismChanged();
            if (HasMechanism && Mechanism.Task != null)
            {
                Mechanism.Task.ActiveToolChanged += ToolChanged;
            }
        }

        private void ToolChanged(object sender, ABB.Robotics.RobotStudio.ProjectObjectPropertyChangedEventArgs e)
        {
            DrawGraphic();
        }

        /// <summary>
        /// Only the translation of the graphic's matrix is replaced, so its rotation is kept.
        /// Writing the matrix back is what moves the graphic. Does nothing before a graphic exists.
        /// </summary>
        private void SetGraphicTranslation(Vector3 translation)
        {
            if (graphic != null)
            {
                Matrix4 matrix = graphic.Matrix;
                matrix.Translation = translation;
                graphic.Matrix = matrix;
            }
        }
    }
}
