/*
 * Builds the 3D geometry for a monitored tool zone, which is a zone geometry with a monitored-zone
 * label format and an extra decal shared by every instance; the short constructor falls back to
 * the default zone color and a top-right decal position.
 */
using System;

using Geometry.Shapes;

using SafeMove2AddIn.Images.Extensions;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.Images;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries
{
    internal class MonitoredZoneGeometry : ZoneGeometry
    {
        static Decal monitorDecal;
        public MonitoredZoneGeometry(MonitoredToolZoneViewModel monitoredZone, System.Drawing.Color color, DecalPosition decalPosition = DecalPosition.TopRight)
            : base(monitoredZone, TranslatableStrings.Instance.LABEL3D_MonitoredToolZone_Format, color, decalPosition)
        {
            // The decal is static, so the texture is loaded only on the first construction and
            // then reused. Each instance registers it under a new Guid, so the key never clashes
            // with other decals on the same geometry.
            if (monitorDecal == null)
            {
                monitorDecal = new Decal(0.2, ImageHelper.LoadTransparentTexture("MonitoredDecal.png"), 5);
            }

            AddDecal(Guid.NewGuid(), monitorDecal);
        }

        public MonitoredZoneGeometry(MonitoredToolZoneViewModel monitoredZone)
            : this(monitoredZone, DefaultColors.Zone)
        {

        }

    }
}
