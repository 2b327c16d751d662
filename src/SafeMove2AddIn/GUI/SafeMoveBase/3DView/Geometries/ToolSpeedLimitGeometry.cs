/*
 * Marks a tool speed limit on its zone with speed-sign decals. A maximum-speed sign is always
 * shown, plus a minimum-speed sign when a minimum is set. RebuildSpeedSigns converts the SI speeds
 * to the active velocity unit, renders the signs, swaps the decals and rewrites the label. It runs
 * at construction and again on the UI thread whenever MaxSpeed or MinSpeed changes.
 */
using System;
using System.ComponentModel;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using ABB.Robotics.RobotStudio.Stations.Forms;
using ABB.Robotics.RobotStudio.Stations;
using SafeMove2AddIn.Images;
using SafeMoveCommon.Extensions;
using System.Windows.Threading;
using System.Windows;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    class ToolSpeedLimitGeometry
                    : ZoneDecalSafetyGeometryBase        
    {
        ToolSpeedLimitViewModel sts;
        int width;

        Decal maxSpeedDecal;
        Decal minSpeedDecal;

        /// <summary>
        /// The spatial constraint must be a ZoneSpatialConstraint; otherwise the cast throws before
        /// the base constructor runs.
        /// </summary>
        public ToolSpeedLimitGeometry(ToolSpeedLimitViewModel sts, int width = 3) : 
                        base(sts.MechanicalUnitGroup, ((ZoneSpatialConstraint)sts.SpatialConstraint).Zone, sts)
        {
            this.sts = sts;
            this.width = width;
            sts.PropertyChanged += sts_PropertyChanged;
            RebuildSpeedSigns();

            IsLabelVisible = false;
            IsEditable = false;
            InitializeDecals();
        }

        public override void Dispose()
        {
            // Unsubscribing first means no later property change rebuilds the signs. The base
            // Dispose then removes the decals.
            sts.PropertyChanged -= sts_PropertyChanged;
            base.Dispose();            
        }

        protected override void AddDecals()
        {
            AddDecal(maxSpeedDecal);
            AddDecal(minSpeedDecal);
        }        
        
        protected override void RemoveDecals()
        {
            RemoveDecal(maxSpeedDecal);
            RemoveDecal(minSpeedDecal);
        }

        void sts_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.RunActionInMainThread(() => 
            {
                if (e.PropertyName.Equals("MaxSpeed"))
                {
                    RebuildSpeedSigns();
                }
                if (e.PropertyName.Equals("MinSpeed"))
                {
                    RebuildSpeedSigns();
                }
            }, true, false);
        }

        void RebuildSpeedSigns()
        {
            // The old decals are removed before their fields are replaced, because RemoveDecal
            // finds them by reference.
            RemoveDecals();
            // Speeds are rounded to whole numbers in the active unit. For example, with
            // millimetres per second active, 0.25 m/s becomes 250.
            int converted = (int)Math.Round(RobotStudio.API.Internal.QuantityEx.Velocity.ActiveMeasuringUnit.ConvertFromSI(sts.MaxSpeed));
            var maxHud = BuildSpeedSign(converted, SignType.MaximumSpeed);
            maxSpeedDecal = new Decal(0.2, maxHud, 2);
            Label = string.Format(TranslatableStrings.Instance.LABEL3D_ToolSpeedMaxSpeed_Format, converted);
            if (sts.MinSpeed.HasValue)
            {
                int converted2 = (int)Math.Round(RobotStudio.API.Internal.QuantityEx.Velocity.ActiveMeasuringUnit.ConvertFromSI(sts.MinSpeed.Value));
                var minHud = BuildSpeedSign(converted2, SignType.MinimumSpeed);
                minSpeedDecal = new Decal(0.2, minHud, 3);
                AddDecal(minSpeedDecal);

                // The min-and-max text replaces the max-only text. The unit name is appended in
                // either case.
                Label = string.Format(TranslatableStrings.Instance.LABEL3D_ToolSpeedMaxMinSpeed_Format, converted, converted2);
            }
            Label = Label + " (" + RobotStudio.API.Internal.QuantityEx.Velocity.ActiveMeasuringUnit.DisplayName + ")";
            AddDecal(maxSpeedDecal);
        }

        Material BuildSpeedSign(int speed, SignType signType)
        {
            // Signs are rendered as 400 × 400 pixel bitmaps.
            return new Material(new Texture(SpeedSignRenderer.RenderSpeedSign(speed, signType, 400), TextureType.Diffusion)) { TextureLuminosity = 1, BlendMode = BlendMode.Add };
        }
    }
}
