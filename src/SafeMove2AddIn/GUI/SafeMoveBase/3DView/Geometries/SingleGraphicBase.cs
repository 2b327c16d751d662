/*
 * Base for safety geometries backed by exactly one temporary graphic. Subclasses assign graphic
 * when they create their graphics, and this class reports, matches and deletes it.
 */
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    abstract class SingleGraphicBase : SafetyGeometryBase
    {
        protected TemporaryGraphic graphic;
        protected TemporaryGraphic[] graphicArray;

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get
            {
                // The one-element array is reused and refreshed with the current graphic on every
                // read, so it holds null when nothing is drawn.
                graphicArray[0] = graphic;
                return graphicArray;
            }
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            // Compares by reference against the single held graphic.
            return this.graphic == graphic;
        }

        protected override void DeleteTemporaryGraphics()
        {
            if (graphic != null)
            {
                graphic.Delete();
                graphic = null;
            }
        }

        public SingleGraphicBase(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedSafetyMechanism, IVisualGeometryViewModel viewModel, JointAttachmentInfo attachedToJoint)
            : base(mechanicalUnitGroup, associatedSafetyMechanism, viewModel, attachedToJoint)
        {
            graphicArray = new TemporaryGraphic[1];
        }
    }
}
