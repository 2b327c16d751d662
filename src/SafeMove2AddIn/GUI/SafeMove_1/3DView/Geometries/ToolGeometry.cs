/*
 * Draws a tool's points in the 3D view as child PointGeometry objects attached to this geometry,
 * which itself is attached to the flange of the tool's mechanism. The children are rebuilt from
 * tool.Points at construction and again whenever the tool raises PropertyChanged or PointsChanged,
 * and each rebuild disposes the previous children first. The geometry owns no graphics of its own:
 * hit tests go to the children, and a child label is forced on only while the tool is the selected
 * object. Dispose removes the children, then runs the base teardown, then unsubscribes from the
 * tool.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;

    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;

    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using System.Drawing;
    using SafeMove2AddIn.GUI.SafeMove_1._3DView.Labels.Functions;

    using ToolViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.ToolViewModel;

    internal class ToolGeometry : SafetyGeometryBase
    {
        private const Int32 pointCloudSize = 10;
        private ToolViewModel tool;
        private Color color;
        /// <summary>
        /// Stays an empty array, so the base class sees no graphics owned directly by this
        /// geometry; all drawing is done by the attached point geometries.
        /// </summary>
        private TemporaryGraphic[] temporaryGraphicsList;

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get
            {
                return temporaryGraphicsList;
            }
        }

        public ToolGeometry(ToolViewModel tool)
            : this(tool, DefaultColors.PositionSupervisionPoints)
        {
        }

        public ToolGeometry(ToolViewModel tool, Color color)
            : base(tool.MechanicalUnitGroup, tool.AssociatedMechanism, tool, JointAttachmentInfo.Flange(tool.AssociatedMechanism))
        {
            if (tool == null)
            {
                throw new ArgumentNullException("ToolViewModel");
            }

            // Set before CreateChildren runs so TemporaryGraphics never returns null.
            temporaryGraphicsList = new TemporaryGraphic[] { };

            this.tool = tool;
            this.color = color;

            tool.PropertyChanged += tool_PropertyChanged;
            tool.PointsChanged += tool_PointsChanged;

            // Runs after the event subscriptions, so any later point or property change rebuilds
            // the children built here.
            CreateChildren();
        }

        public override void Dispose()
        {
            DeleteChildren();

            base.Dispose();

            tool.PropertyChanged -= tool_PropertyChanged;
            tool.PointsChanged -= tool_PointsChanged;
        }

        /// <summary>
        /// Reports a graphic as belonging to the tool when any attached point geometry owns it,
        /// which lets a click on a point resolve to the whole tool.
        /// </summary>
        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            foreach (SafetyGeometryBase pointGeometry in AttachedGeometries)
            {
                if (pointGeometry.ContainsGraphic(graphic))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void DeleteTemporaryGraphics()
        {
        }

        /// <summary>
        /// Refreshes label visibility on the existing children after a selection change instead of
        /// rebuilding them; the cast to PointGeometry holds because CreateChildren attaches only
        /// PointGeometry objects.
        /// </summary>
        protected override void CreateTemporaryGraphics()
        {
            Boolean showLabels = SafeMoveSelection.SelectedObject == tool;

            foreach (PointGeometry pointGeometry in AttachedGeometries)
            {
                pointGeometry.ForceDrawLabel = showLabels;
            }
        }


        private void CreateChildren()
        {
            // Clears the previous children first, so repeated rebuilds never leave duplicate point
            // geometries attached.
            DeleteChildren();

            Boolean showLabels = SafeMoveSelection.SelectedObject == tool;

            // One PointGeometry per tool point, labelled with the point's Text and drawn in the
            // color given to the constructor.
            foreach (PointGeometryViewModel point in tool.Points)
            {
                PointGeometry pointGeometry = new PointGeometry(point, color, point.Text);
                pointGeometry.ForceDrawLabel = showLabels;
                AttachGeometry(pointGeometry);
            }
        }

        private void DeleteChildren()
        {
            // Iterates over a copy because DetachGeometry changes AttachedGeometries during the
            // loop.
            foreach (SafetyGeometryBase geometry in AttachedGeometries.ToArray())
            {
                DetachGeometry(geometry, false);
                geometry.Dispose();
            }
        }

        /// <summary>
        /// Any property change on the tool rebuilds every point geometry, not just the affected
        /// one.
        /// </summary>
        private void tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CreateChildren();
        }

        private void tool_PointsChanged(object sender, EventArgs e)
        {
            CreateChildren();
        }


    }
}
