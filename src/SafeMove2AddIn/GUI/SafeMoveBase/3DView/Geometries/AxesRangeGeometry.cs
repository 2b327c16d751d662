using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.ViewModels;
using System.Collections.Generic;
using System.Linq;
using SafeMoveCommon.Events;
using System.Drawing;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    /// <summary>
    /// Safety geometry representing the joint ranges of one axes range.
    /// </summary>
    /// <seealso cref="SafetyGeometryBase" />
    internal class AxesRangeGeometry : SafetyGeometryBase
    {
        /// <summary>
        /// The axes range view model
        /// </summary>
        private AxesRangeViewModel axesRange;

        /// <summary>
        /// The joint range color
        /// </summary>
        private Color jointRangeColor;

        /// <summary>
        /// The joint range angle arrow color
        /// </summary>
        private Color jointRangeAngleArrowColor;

        /// <summary>
        /// The radius of all discs in the rotating geometries
        /// </summary>
        private double discRadius;

        /// <summary>
        /// One child geometry per joint range, in JointRanges order after each update.
        /// </summary>
        private List<SafetyGeometryBase> jointRangeGeometries;

        /// <summary>
        /// 3D visualization to simulate the work envelope of the industrial robot.
        /// </summary>
        private TemporaryGraphic workEnvelope;

        /// <summary>
        /// Gets the temporary graphics.
        /// </summary>
        /// <value>
        /// The temporary graphics.
        /// </value>
        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            // A new empty list is returned on each call. The joint range graphics belong to the
            // child geometries.
            get { return new List<TemporaryGraphic>(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesRangeGeometry" /> class.
        /// </summary>
        /// <param name="axesRange">The axes range.</param>
        public AxesRangeGeometry(AxesRangeViewModel axesRange)
            : this(axesRange, DefaultColors.JointRangeColor, DefaultColors.JointRangeAngleArrowColor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesRangeGeometry" /> class.
        /// </summary>
        /// <param name="axesRange">The axes range.</param>
        /// <param name="jointRangeColor">The joint range color.</param>
        /// <param name="jointRangeAngleArrowColor">The joint range angle arrow color.</param>
        /// <param name="discRadius">The radius of the discs in the rotating geometries.</param>
        public AxesRangeGeometry(AxesRangeViewModel axesRange, Color jointRangeColor, Color jointRangeAngleArrowColor, double discRadius = 0.5)
            : base(axesRange.MechanicalUnitGroup, axesRange.AssociatedMechanism, axesRange, JointAttachmentInfo.None)
        {
            this.axesRange = axesRange;
            this.jointRangeColor = jointRangeColor;
            this.jointRangeAngleArrowColor = jointRangeAngleArrowColor;
            this.discRadius = discRadius;

            // The list must exist before UpdateJointRanges, which looks up existing children in
            // it.
            axesRange.JointRanges.Added += JointRanges_Added;
            axesRange.JointRanges.Removed += JointRanges_Removed;

            jointRangeGeometries = new List<SafetyGeometryBase>();

            UpdateJointRanges();
        }

        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            axesRange.JointRanges.Added -= JointRanges_Added;
            axesRange.JointRanges.Removed -= JointRanges_Removed;
            if (jointRangeGeometries != null)
            {
                foreach (SafetyGeometryBase geom in jointRangeGeometries)
                {
                    geom.Dispose();
                }
            }
        }

        /// <summary>
        /// Says if the TemporaryGraphic is used in the SafetyGeometry
        /// </summary>
        /// <param name="graphic">The temporary graphic.</param>
        /// <returns></returns>
        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            // Hit tests go only through the child geometries.
            foreach (SafetyGeometryBase jointRangeGeometry in jointRangeGeometries)
            {
                if (jointRangeGeometry.ContainsGraphic(graphic))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the temporary graphics.
        /// </summary>
        protected override void DeleteTemporaryGraphics()
        {
            if (workEnvelope != null)
            {
                workEnvelope.Delete();
            }
            workEnvelope = null;
        }

        /// <summary>
        /// Nothing is drawn here. The child geometries draw the joint ranges.
        /// </summary>
        protected override void CreateTemporaryGraphics()
        {
        }


        /// <summary>
        /// Handles the Removed event of the JointRanges collection in the associated axes range view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ListEventArgs{JointRangeViewModel}"/> instance containing the event data.</param>
        private void JointRanges_Removed(object sender, ListEventArgs<JointRangeViewModel> e)
        {
            UpdateJointRanges();
        }

        /// <summary>
        /// Handles the Added event of the JointRanges collection in the associated axes range view model.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ListEventArgs{JointRangeViewModel}"/> instance containing the event data.</param>
        private void JointRanges_Added(object sender, ListEventArgs<JointRangeViewModel> e)
        {
            UpdateJointRanges();
        }

        /// <summary>
        /// Updates the joint ranges.
        /// </summary>
        private void UpdateJointRanges()
        {
            // Reconciles children with JointRanges. An existing child is reused for each range,
            // and new ones are built for new ranges. Whatever remains in the old list belonged to
            // removed ranges and is disposed.
            List<SafetyGeometryBase> updatedGeoms = new List<SafetyGeometryBase>();

            foreach (JointRangeViewModel jr in axesRange.JointRanges)
            {
                // Children are matched by view model reference. A matched child is removed from
                // the old list, so a range listed twice gets a reused child the first time and a
                // new one the second.
                SafetyGeometryBase geom = jointRangeGeometries.FirstOrDefault(g => g.ViewModel == jr);

                if (geom != null)
                {
                    updatedGeoms.Add(geom);
                    jointRangeGeometries.Remove(geom);
                }
                else
                {
                    // The geometry type is chosen only on creation. A reused child keeps its type
                    // even if IsRotating has changed since.
                    if (jr.IsRotating)
                    {
                        geom = new RotatingJointRangeGeometry(jr, discRadius, jointRangeColor, jointRangeAngleArrowColor);
                    }
                    else
                    {
                        geom = new LinearJointRangeGeometry(jr, jointRangeColor, jointRangeAngleArrowColor);
                    }
                    updatedGeoms.Add(geom);
                }
            }

            // These are children of ranges no longer in JointRanges.
            foreach (SafetyGeometryBase geom in jointRangeGeometries)
            {
                geom.Dispose();
            }

            jointRangeGeometries = updatedGeoms;

            DrawGraphic();
        }
    }
}
