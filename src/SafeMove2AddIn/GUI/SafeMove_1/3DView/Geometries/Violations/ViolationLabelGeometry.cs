/*
 * Base for violation labels that draw fixed localized text as one red and white temporary graphic
 * at a position each subclass supplies.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations
{
    using System.Drawing;

    using ABB.Robotics.Math;

    using SafeMove2AddIn.GUI.SafeMoveBase;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
    using SafeMove2AddIn.GUI.Translation;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.GUI.ViewModels;

    internal abstract class ViolationLabelGeometry : SingleGraphicBase
    {
        private string localizedText;

        public ViolationLabelGeometry(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism, IVisualGeometryViewModel viewModel, JointAttachmentInfo attachedToJoint, string localizedText)
            : base(mechanicalUnitGroup, associatedMechanism, viewModel, attachedToJoint)
        {
            this.localizedText = localizedText;
        }

        protected override void CreateTemporaryGraphics()
        {
            // position is read at the moment of drawing, so subclasses move the label by calling
            // DrawGraphic after their source changes; the text size is 25.
            graphic = TemporaryGraphicsGenerator.DrawText(position, localizedText, 25f, Color.Red, Color.White);
        }

        /// <summary>
        /// Evaluated on every redraw, so its getter must give a valid result once the subclass's
        /// own fields are set.
        /// </summary>
        protected abstract Vector3 position
        {
            get;
        }
    }
}
