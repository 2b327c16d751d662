/*
 * Base for safety geometries that draw nothing themselves and instead place decals on the
 * ZoneGeometry tracked for their zone. Subclasses supply their decal set through AddDecals and
 * RemoveDecals. InitializeDecals attaches this geometry to the zone geometry and applies the
 * decals, and Dispose removes them.
 */
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using ABB.Robotics.RobotStudio.Stations.Forms;
using System;
using System.Collections.Generic;
using SafeMove2AddIn.GUI.ViewModels;
using ABB.Robotics.RobotStudio.Stations;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    abstract class ZoneDecalSafetyGeometryBase
        : SafetyGeometryBase
    {
        ZoneViewModel zone;
        List<TemporaryGraphic> emptyGraphicList;
        /// <summary>
        /// A new Guid per instance, passed with every add and remove so the zone geometry can tell
        /// this owner's decals apart.
        /// </summary>
        Guid decalsTag;
        protected abstract void AddDecals();
        protected abstract void RemoveDecals();

        protected override IEnumerable<TemporaryGraphic> TemporaryGraphics
        {
            get { return emptyGraphicList; }
        }

        public ZoneDecalSafetyGeometryBase(MechanicalUnitGroupViewModel mechanicalUnitGroup, ZoneViewModel zone, IVisualGeometryViewModel viewModel) 
            : base(mechanicalUnitGroup, mechanicalUnitGroup.Robot, viewModel, JointAttachmentInfo.None)
        {
            emptyGraphicList = new List<TemporaryGraphic>(0);
            decalsTag = Guid.NewGuid();
            this.zone = zone;
        }
        public override void Dispose()
        {
            RemoveDecals();
            base.Dispose();
        }

        public override bool ContainsGraphic(TemporaryGraphic graphic)
        {
            return false;
        }

        protected override void DeleteTemporaryGraphics()
        {
        }

        protected override void CreateTemporaryGraphics()
        {
        }

        protected virtual void ZoneChanged(ZoneViewModel oldZone, ZoneViewModel newZone)
        {
        }

        protected void InitializeDecals()
        {
            SetupZone();
        }

        protected void AddDecal(Decal decal)
        {
            ZoneGeometry geometry;
            // Does nothing when the zone or the decal is null, or when no ZoneGeometry is tracked
            // for the zone.
            if (zone != null && decal != null
                && TrackedSafetyGeometryBase.TryGetGeometry<ZoneGeometry>(zone, out geometry))
            {
                geometry.AddDecal(decalsTag, decal);
            }
        }
        protected void RemoveDecal(Decal decal)
        {
            ZoneGeometry geometry;
            if (zone != null && decal != null
                && TrackedSafetyGeometryBase.TryGetGeometry<ZoneGeometry>(zone, out geometry))
            {
                geometry.RemoveDecal(decalsTag, decal);
            }
        }

        private void SetupZone()
        {
            ZoneGeometry geometry;
            if (zone != null && TrackedSafetyGeometryBase.TryGetGeometry<ZoneGeometry>(zone, out geometry))
            {
                geometry.AttachGeometry(this);
            }
            // Removing before adding lets this run again without leaving duplicate decals.
            RemoveDecals();
            AddDecals();
        }
    }
}
