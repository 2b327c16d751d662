/*
 * Places a violation label above a zone, at the zone's 2D centroid raised to the height of its
 * Top, and redraws it whenever a zone vertex changes.
 */
namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries.Violations
{
    using ABB.Robotics.Math;

    using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
    using SafeMoveCommon.Events;
    using SafeMoveCommon.Math;

    internal class ZoneViolationLabelGeometry : ViolationLabelGeometry
    {
        private ZoneViewModel zone;

        protected override Vector3 position
        {
            get
            {
                // For example, a centroid of (1, 2) and a Top of 3 give the label position (1, 2,
                // 3).
                Vector2D centroid = zone.GetCentroid();
                return new Vector3(centroid.X, centroid.Y, zone.Top);
            }
        }

        public ZoneViolationLabelGeometry(MechanicalUnitGroupViewModel mechanicalUnitGroup, MechanismViewModel associatedMechanism, ZoneViewModel zone, JointAttachmentInfo attachedToJoint, string localizedText)
             : base(mechanicalUnitGroup, associatedMechanism, zone, attachedToJoint, localizedText)
        {
            // The handler reads zone only when an event fires, which is after the next line has
            // assigned it.
            zone.VertexChanged += zone_VertexChanged;
            this.zone = zone;
        }

        public override void Dispose()
        {
            base.Dispose();
            zone.VertexChanged -= zone_VertexChanged;
        }

        private void zone_VertexChanged(object sender, SetEventArgs<ZoneVertex> e)
        {
            DrawGraphic();
        }
    }
}
