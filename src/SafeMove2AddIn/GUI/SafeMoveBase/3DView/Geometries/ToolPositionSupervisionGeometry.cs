/*
 * Shows a safe tool zone in the 3D view by drawing its zone as a wireframe and placing decals on
 * the zone's shared geometry. The decals show whether the robot is allowed inside and whether the
 * elbow is included. They are rebuilt when AllowInside or IncludeElbow changes. The wireframe
 * lines are kept in borderGraphics, which the inherited TemporaryGraphics and ContainsGraphic do
 * not expose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations;
using System.Drawing;
using SafeMove2AddIn.Images;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    class ToolPositionSupervisionGeometry
        : ZoneDecalSafetyGeometryBase
    {
        /// <summary>
        /// Shared by every instance and loaded once, on the first construction. Only
        /// robotAllowedDecal is checked, because all three are set together.
        /// </summary>
        static Decal robotNotAllowedDecal;
        static Decal robotAllowedDecal;
        static Decal includeElbowDecal;

        Color color;
        Color selectedColor;
        List<TemporaryGraphic> borderGraphics;

        SafeToolZoneViewModel tps;
        int width;

        public ToolPositionSupervisionGeometry(SafeToolZoneViewModel tps) : this(tps, DefaultColors.SafeToolZone, DefaultColors.SafeToolZoneSelected, 5)
        {
        }

        public ToolPositionSupervisionGeometry(SafeToolZoneViewModel tps, Color color, Color selectedColor, int width = 5)
            :
                        base(tps.MechanicalUnitGroup, tps.Zone, tps)
        {
            this.tps = tps;
            this.color = color;
            this.selectedColor = selectedColor;
            this.width = width;
            borderGraphics = new List<TemporaryGraphic>();
            if (robotAllowedDecal == null)
            {
                robotNotAllowedDecal = new Decal(0.2, ImageHelper.LoadTransparentTexture("RobotNotAllowed.png"), 1);
                robotAllowedDecal = new Decal(0.2, ImageHelper.LoadTransparentTexture("RobotAllowed.png"), 1);
                includeElbowDecal = new Decal(0.2, ImageHelper.LoadTransparentTexture("IncludeElbowDecal.png"), 2);
            }

            // InitializeDecals attaches to the zone geometry and adds the decals, and DrawGraphic
            // then builds the wireframe.
            tps.PropertyChanged += stz_PropertyChanged;
            IsLabelVisible = false;
            IsEditable = false;
            InitializeDecals();
            DrawGraphic();
            Label = tps.Text;
        }


        protected override void DeleteTemporaryGraphics()
        {
            // borderGraphics is assigned only after the base constructor has run, so this check
            // covers any earlier call.
            if (borderGraphics != null)
            {
                foreach (var borderGraphic in borderGraphics)
                {
                    borderGraphic.Delete();
                }
                borderGraphics.Clear();
            }
        }

        protected override void CreateTemporaryGraphics()
        {
            // Without a mechanism or a valid zone nothing is drawn, and borderGraphics stays
            // empty.
            if (HasMechanism == false || tps.Zone == null || !tps.Zone.IsValidZone)
                return;

            // The selected color is used only while this view model is the current selection.
            Color c = SafeMoveSelection.SelectedObject == tps ? selectedColor : color;
            borderGraphics.AddRange(ZoneGeometry.DrawZoneWireframe(tps.Zone, c, Mechanism.Task.Frame, width, TemporaryGraphicsGenerator));
        }

        public override void Dispose()
        {
            base.Dispose();            
            tps.PropertyChanged -= stz_PropertyChanged;

            // After the base class removes the decals, this detaches from the zone geometry it
            // attached to in InitializeDecals.
            if (tps != null && tps.Zone != null)
            {
                ZoneGeometry geometry;
                if(TrackedSafetyGeometryBase.TryGetGeometry<ZoneGeometry>(tps.Zone, out geometry))
                {
                    geometry.DetachGeometry(this, true);
                }
            }
        }

        protected override void AddDecals()
        {
            // A null or false AllowInside shows the not-allowed decal. The elbow decal appears
            // only when IncludeElbow is true, not when it is false or null.
            if (tps.AllowInside == true)
            {
                AddDecal(robotAllowedDecal);
            }
            else
            {
                AddDecal(robotNotAllowedDecal);
            }

            if (tps.IncludeElbow.HasValue)
            {
                if (tps.IncludeElbow.Value == true)
                    AddDecal(includeElbowDecal);
            }
        }

        protected override void RemoveDecals()
        {
            // Removes all three decals regardless of which are shown, so calling AddDecals
            // afterwards leaves no duplicates.
            RemoveDecal(robotAllowedDecal);
            RemoveDecal(robotNotAllowedDecal);
            RemoveDecal(includeElbowDecal);
        }

        //This event is raised when a values in the Safe Zone view changes. Event is used to tell the 3d Graphics to update the graphics.
        void stz_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Only the properties shown by decals require the decals to be rebuilt
            if (e.PropertyName.Equals("AllowInside") || e.PropertyName.Equals("IncludeElbow"))
            {
                RemoveDecals();
                AddDecals();
            }
        }
    }
}
