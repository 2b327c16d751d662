/*
 * Shows a tool orientation setting as a decal on its zone's existing geometry instead of drawing
 * graphics of its own. The constructor finds the zone's tracked ZoneGeometry and adds the decal,
 * and throws ArgumentException when no such geometry exists. Every PropertyChanged removes the
 * decal and adds it again, so its presence follows IsEnabled. A per-instance Guid tags this
 * instance's decal on the zone, while the decal image itself is one static Decal shared by all
 * instances.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries
{
    using System;
    using System.ComponentModel;

    using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
    using SafeMove2AddIn.GUI.SafeMove_1._3DView.Labels.Functions;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
    using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Labels.Functions;
    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMove2AddIn.Images;

    using ToolOrientationViewModel = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels.ToolOrientationViewModel;

    internal class ToolOrientationGeometry : SafeMoveBase._3DView.Geometries.ToolOrientationGeometry
    {
        /// <summary>
        /// Created once by the first instance constructed and then reused by every later instance.
        /// </summary>
        private static Decal toolOrientationDecal;
        private ZoneGeometry zoneGeometry;
        private ToolOrientationViewModel toolOrientation;
        /// <summary>
        /// Tags the decal on the zone so that RemoveDecal takes off only the decal added by this
        /// instance.
        /// </summary>
        private Guid decalsTag;

        public ToolOrientationGeometry(ToolOrientationViewModel toolOrientation)
            : base(toolOrientation)
        {
            this.toolOrientation = toolOrientation;

            decalsTag = Guid.NewGuid();

            if (toolOrientationDecal == null)
            {
                toolOrientationDecal = new Decal(0.2, ImageHelper.LoadTransparentTexture("ToolOrientation.png"), 1);
            }

            if (TrackedSafetyGeometryBase.TryGetGeometry(toolOrientation.Zone, out zoneGeometry))
            {
                AddDecals();
            }
            else
            {
                throw new ArgumentException("Could not find ZoneGeometry");
            }

            toolOrientation.PropertyChanged += toolOrientation_PropertyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            toolOrientation.PropertyChanged -= toolOrientation_PropertyChanged;
            // The zone geometry is looked up again here; if the zone is no longer tracked, decal
            // removal is skipped.
            if (TrackedSafetyGeometryBase.TryGetGeometry(toolOrientation.Zone, out zoneGeometry))
            {
                RemoveDecals();
            }
        }

        #region private methods

        private void toolOrientation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Removing first keeps a re-add from stacking a second decal, and because removal is
            // unconditional, turning IsEnabled off clears the decal.
            RemoveDecals();
            AddDecals();
        }

        private void AddDecals()
        {
            // A disabled tool orientation adds nothing, so the zone shows no orientation decal.
            if (toolOrientation.IsEnabled)
            {
                zoneGeometry.AddDecal(decalsTag, toolOrientationDecal);
            }
        }

        private void RemoveDecals()
        {
            zoneGeometry.RemoveDecal(decalsTag, toolOrientationDecal);
        }

        #endregion
    }
}
