/*
 * Keeps the 3D scene in step with a SafeMove 1 safety configuration. For each mechanical unit
 * group it draws the current zones, monitored zones, axes ranges, tools and elbow offset, and
 * subscribes to each collection's Added and Removed events so later edits add or remove geometry.
 * A zone is drawn together with four child view models: tool zone, tool speed, tool orientation
 * and axes range. Removal goes through the same paths so those children are cleared with their
 * zone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Media.Media3D;
using ABB.Robotics.Math;

using Geometry.Shapes;

using SafeMove2AddIn.GUI.Translation;
using SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;

using SafeMove2AddIn.Images;
using SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries;
using SafeMove2AddIn.GUI.SafeMove_1._3DView.Geometries;

using SafeMove1 = SafeMove2AddIn.GUI.SafeMove_1._0.ViewModels;

namespace SafeMove2AddIn.GUI.SafeMove_1._3DView
{
    internal class SafeMove1VisualizationManager : VisualizationManager<SafetyControllerConfigurationViewModel>
    {
        /// <summary>
        /// The single shared instance, created by the static constructor the first time the type is
        /// used; the private constructor stops other instances from being made.
        /// </summary>
        public static SafeMove1VisualizationManager Instance { get; private set; }

        static SafeMove1VisualizationManager()
        {
            Instance = new SafeMove1VisualizationManager();
        }

        private SafeMove1VisualizationManager()
        {

        }

        /// <summary>
        /// Eight fill colors picked by zone or axes range number. Each uint is split into red (bits
        /// 16 to 23), green (bits 8 to 15) and blue (bits 0 to 7), and any higher bits are dropped.
        /// Alpha always comes from DefaultColors.defaultAlpha.
        /// </summary>
        private List<Color> colorSchema = new uint[] { 518430464u, 508998889u, 2858872u, 15787074u, 29362u, 13983232u, 13400487u, 0u }
            .Select(c => Color.FromArgb(DefaultColors.defaultAlpha, (byte)(c >> 16), (byte)((c & 0xff00) >> 8), (byte)(c & 0xff)))
            .ToList();

        protected override void MechanicalUnitGroups_Removed(IEnumerable<SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel> items)
        {
            // The explicit loop type casts each base group view model to the SafeMove 1 type, so a
            // group of any other type throws InvalidCastException.
            foreach (SafeMove1.MechanicalUnitGroupViewModel item in items)
            {
                Zones_Removed(item.SupervisedToolZones.Zones);
                Zones_Removed(item.MonitoredToolZones.Zones);

                ViewModelRemoved(item.Tools.Items);

                ViewModelRemoved(new[] { item.Robot.ElbowOffset });

                ViewModelRemoved(item.SupervisedAxesRanges.AxesRanges);
                ViewModelRemoved(item.MonitoredAxesRanges.AxesRanges);

            }
        }

        protected override void MechanicalUnitGroups_Added(IEnumerable<SafeMoveBase.ViewModels.MechanicalUnitGroupViewModel> items)
        {
            foreach (SafeMove1.MechanicalUnitGroupViewModel mug in items)
            {
                // Each collection is subscribed before its current items are drawn, so existing
                // items appear now and later changes go through the handlers. Tool and axes range
                // removals call ViewModelRemoved directly, while zone removals also clear the
                // zone's child geometries.
                mug.SupervisedToolZones.Zones.Added += (o, a) => Zones_Added(a.Items, DefaultColors.Zone);
                mug.SupervisedToolZones.Zones.Removed += (o, a) => Zones_Removed(a.Items);
                Zones_Added(mug.SupervisedToolZones.Zones, DefaultColors.Zone);

                mug.MonitoredToolZones.Zones.Added += (o, a) => MonitoredZones_Added(a.Items, DefaultColors.MonitoredZone);
                mug.MonitoredToolZones.Zones.Removed += (o, a) => Zones_Removed(a.Items);
                MonitoredZones_Added(mug.MonitoredToolZones.Zones, DefaultColors.MonitoredZone);

                mug.SupervisedAxesRanges.AxesRanges.Added += (o, a) => AxesRanges_Added(a.Items, DefaultColors.JointRangeColor);
                mug.SupervisedAxesRanges.AxesRanges.Removed += (o, a) => ViewModelRemoved(a.Items);
                AxesRanges_Added(mug.SupervisedAxesRanges.AxesRanges, DefaultColors.JointRangeColor);

                mug.MonitoredAxesRanges.AxesRanges.Added += (o, a) => AxesRanges_Added(a.Items, DefaultColors.JointRangeColor);
                mug.MonitoredAxesRanges.AxesRanges.Removed += (o, a) => ViewModelRemoved(a.Items);
                AxesRanges_Added(mug.MonitoredAxesRanges.AxesRanges, DefaultColors.JointRangeColor);

                mug.Tools.Items.Added += (o, a) => ViewModelAdded(a.Items, v => new Geometries.ToolGeometry((SafeMove1.ToolViewModel)v));
                mug.Tools.Items.Removed += (o, a) => ViewModelRemoved(a.Items);
                ViewModelAdded(mug.Tools.Items, v => new Geometries.ToolGeometry((SafeMove1.ToolViewModel)v));

                // The elbow offset is drawn once as a point and is not tied to any collection
                // event.
                ViewModelAdded(new[] { mug.Robot.ElbowOffset }, v => new PointGeometry(v, DefaultColors.PositionSupervisionPoints, v.Text));
            }
            
        }

        private void AxesRanges_Added(IEnumerable<SafeMoveBase.ViewModels.AxesRangeViewModel> items, Color color)
        {
            // The color index is the range number minus the numbering offset, so it must stay
            // within 0 to 7 or the list indexer throws. For example, Id 3 with Offset 1 picks the
            // third entry. Every range uses a white second color and the value 0.5, whatever color
            // is passed in.
            ViewModelAdded(items, v => new AxesRangeGeometry(v, colorSchema[v.Id - v.MechanicalUnitGroup.NumberingSystem.AxesRangeNumbering.Offset], Color.White, 0.5));
        }

        /// <summary>
        /// Mirrors both add methods: it removes the zone's own geometry and then the four child
        /// geometries.
        /// </summary>
        private void Zones_Removed(IEnumerable<SafeMove1.ZoneViewModel> items)
        {
            ViewModelRemoved(items);
            ViewModelRemoved(items.Select(z => z.SafeToolZone));
            ViewModelRemoved(items.Select(z => z.SafeToolSpeed));
            ViewModelRemoved(items.Select(z => z.ToolOrientation));
            ViewModelRemoved(items.Select(z => z.AxesRange));

        }

        private void Zones_Added(IEnumerable<SafeMove1.ZoneViewModel> items, Color borderColor)
        {
            // The fill color comes from the zone number in the same way as for axes ranges. The
            // border color is given only to the tool position supervision geometry.
            ViewModelAdded(items, v => new ZoneGeometry(v, TranslatableStrings.Instance.LABEL3D_SafeToolZone_Format, colorSchema[v.Id - v.MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset], DecalPosition.TopRight));

            ViewModelAdded(items.Select(z => z.SafeToolZone), v => new ToolPositionSupervisionGeometry(v, borderColor, DefaultColors.SafeToolZoneSelected, 5));
            ViewModelAdded(items.Select(z => z.SafeToolSpeed), v => new ToolSpeedLimitGeometry(v, 3));
            ViewModelAdded(items.Select(z => z.ToolOrientation), v => new Geometries.ToolOrientationGeometry(v));
            ViewModelAdded(items.Select(z => z.AxesRange), v => new AxesRangeGeometry(v));
        }

        private void MonitoredZones_Added(IEnumerable<MonitoredToolZoneViewModel> items, Color borderColor)
        {

            // This differs from Zones_Added only here: the zone uses MonitoredZoneGeometry, which
            // adds the monitored decal and label.
            ViewModelAdded(items, v => new MonitoredZoneGeometry(v, colorSchema[v.Id - v.MechanicalUnitGroup.NumberingSystem.ZoneNumbering.Offset]));
            ViewModelAdded(items.Select(z => z.SafeToolZone), v => new ToolPositionSupervisionGeometry(v, borderColor, DefaultColors.SafeToolZoneSelected, 5));

            ViewModelAdded(items.Select(z => z.SafeToolSpeed), v => new ToolSpeedLimitGeometry(v, 3));
            ViewModelAdded(items.Select(z => z.ToolOrientation), v => new Geometries.ToolOrientationGeometry(v));
            ViewModelAdded(items.Select(z => z.AxesRange), v => new AxesRangeGeometry(v));
        }
    }
}
