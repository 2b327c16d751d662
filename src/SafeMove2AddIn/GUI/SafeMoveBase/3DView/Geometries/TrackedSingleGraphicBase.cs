using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using System.Collections.Generic;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    /// <summary>
    /// Base class for safety geometries drawn with a single <see cref="TemporaryGraphic"/>,
    /// that keep track of the geometry by using a view model.
    /// </summary>
    /// <seealso cref="TrackedSafetyGeometryBase" />
    internal abstract class TrackedSingleGraphicBase : TrackedSafetyGeometryBase
    {
        /// <summary>
        /// A reference to the temporary graphic
        /// </summary>
        protected TemporaryGraphic graphic;

        /// <summary>
        /// An array of the graphic, used for efficient use of the temporary graphics enumerable.
        /// </summary>
        protected TemporaryGraphic[] graphicArray;

        /// <summary>
        /// Gets the temporary graphics that shall be shown.
        /// </summary>
        /// <value>
        /// The temporary graphics.
        /// </value>
        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get
            {
                // The same one-element array is returned on every read to avoid allocating; it
                // holds the latest graphic, which may be null when nothing is drawn.
                graphicArray[0] = graphic;
                return graphicArray;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackedSingleGraphicBase"/> class.
        /// </summary>
        /// <param name="mechanicalUnitGroup">The mechanical unit group that the geometry belongs to.</param>
        /// <param name="associatedSafetyMechanism">The safety mechanism that the geometry belongs to.</param>
        /// <param name="viewModel">The view model to keep track of.</param>
        /// <param name="attachedToJoint">Where to attach the geometry.</param>
        public TrackedSingleGraphicBase(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedSafetyMechanism, IVisualGeometryViewModel viewModel, JointAttachmentInfo attachedToJoint)
            : base(mechanicalUnitGroup, associatedSafetyMechanism, viewModel, attachedToJoint)
        {
            // Allocated once; the getter above only swaps its single element.
            graphicArray = new TemporaryGraphic[1];
        }

        /// <summary>
        /// Says if the TemporaryGraphic is used in the SafetyGeometry
        /// </summary>
        /// <param name="graphic">The temporary graphic.</param>
        /// <returns></returns>
        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            // When nothing is drawn this is true only for a null argument.
            return this.graphic == graphic;
        }

        /// <summary>
        /// Deletes any temporary graphics.
        /// </summary>
        protected override void DeleteTemporaryGraphics()
        {
            // Clearing the field makes repeated calls do nothing and stops ContainsGraphic
            // matching the deleted graphic.
            if (graphic != null)
            {
                graphic.Delete();
                graphic = null;
            }
        }
    }
}
