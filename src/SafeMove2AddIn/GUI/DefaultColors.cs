using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;

namespace SafeMove2AddIn.GUI
{
    /// <summary>
    /// Sets default colors for GUI variables
    /// </summary>
    static class DefaultColors
    {
        /// <summary>
        /// The default alpha value for GUI components
        /// </summary>
        public static readonly byte defaultAlpha = 125;

        /// <summary>
        /// Colour of ArmPointCheckpoint spheres in general cases.
        /// There are situations that use other colors (e.g. when joint ranges render angle differences).
        /// </summary>
        public static readonly Color PositionSupervisionPoints = NCSColors.SafetyRed;

        /// <summary>
        /// Default colour of speed points
        /// </summary>
        public static readonly Color SpeedSupervisionPoints = NCSColors.Green;

        /// <summary>
        /// Colour of Safe Tool geometry in the 3D view.
        /// </summary>
        public static readonly Color ToolGeometry = NCSColors.CreateTransparentColor(NCSColors.SafetyBlue, defaultAlpha);

        /// <summary>
        /// The selected tool geometry
        /// </summary>
        public static readonly Color SelectedToolGeometry = NCSColors.CreateTransparentColor(NCSColors.Orange, defaultAlpha);

        /// <summary>
        /// The joint enclosings
        /// </summary>
        public static readonly Color JointEnclosingGeometry = NCSColors.CreateTransparentColor(NCSColors.Turquoise, defaultAlpha);

        /// <summary>
        /// The zone color
        /// </summary>
        public static readonly Color Zone = NCSColors.CreateTransparentColor(NCSColors.SafetyYellow, defaultAlpha);

        /// <summary>
        /// The monitored zone color
        /// </summary>
        public static readonly Color MonitoredZone = NCSColors.CreateTransparentColor(NCSColors.LightBlue, defaultAlpha);

        /// <summary>
        /// The safe toll zone
        /// </summary>
        public static readonly Color SafeToolZone = NCSColors.Black;

        /// <summary>
        /// The safe tool zone selected
        /// </summary>
        public static readonly Color SafeToolZoneSelected = NCSColors.SafetyBlue;

        /// <summary>
        /// Purpose of tooltipJointRange is to display with different colors in the ItemListOverview and the checkpoint markers
        /// according to the angle difference from the joint position limits.
        /// </summary>
        public static readonly Color JointRangeColor = NCSColors.CreateTransparentColor(NCSColors.Purple, defaultAlpha);

        /// <summary>
        /// The angle arrows which outline the border of a joint range marker
        /// </summary>
        public static readonly Color JointRangeAngleArrowColor = NCSColors.Green;

        /// <summary>
        /// Colour of cone displaying the X axix.
        /// </summary>
        public static readonly Color ToolOrientationXCone = NCSColors.CreateTransparentColor(NCSColors.SafetyRed, 70);

        /// <summary>
        /// Colour of cone displaying the Z axix.
        /// </summary>
        public static readonly Color ToolOrientationZCone = NCSColors.CreateTransparentColor(NCSColors.SafetyBlue, 70);

        /// <summary>
        /// Colour of arrow displaying the X axix.
        /// </summary>
        public static readonly Color ToolOrientationXArrow = NCSColors.SafetyRed;

        /// <summary>
        /// Colour of arrow displaying the Z axix.
        /// </summary>
        public static readonly Color ToolOrientationZArrow = NCSColors.SafetyBlue;

        /// <summary>
        /// The X coord brush
        /// </summary>
        public static readonly Brush XCoordBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 205, 205));

        /// <summary>
        /// The Y coord brush
        /// </summary>
        public static readonly Brush YCoordBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 255, 205));

        /// <summary>
        /// The Z coord brush
        /// </summary>
        public static readonly Brush ZCoordBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(205, 205, 255));
    }
}
