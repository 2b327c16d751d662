using System.Drawing;

namespace SafeMove2AddIn.GUI
{
    /// <summary>
    /// Colours adhering to NCS branding
    /// </summary>
    static class NCSColors
    {
        /// <summary>
        /// Creates a transparent colour for NCS colours
        /// </summary>
        /// <param name="color">Color.</param>
        /// <param name="alpha">Alpha value.</param>
        public static Color CreateTransparentColor(Color color, byte alpha)
        {
            // The source colour's alpha is replaced outright, not scaled, so passing an already
            // translucent colour still yields exactly the given alpha. Because the parameter is a
            // byte, it is always 0 (fully transparent) to 255 (opaque), with no clamping needed.
            // For example, Turquoise with alpha 128 gives ARGB (128, 0, 141, 135), about half
            // see-through.
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// R250 G253 B250
        /// </summary>
        public static readonly Color White = Color.FromArgb(250, 253, 250);

        /// <summary>
        /// R38 G36 B35
        /// </summary>
        public static readonly Color Black = Color.FromArgb(38, 36, 35);

        /// <summary>
        /// R0 G141 B135
        /// </summary>
        public static readonly Color Turquoise = Color.FromArgb(0, 141, 135);

        /// <summary>
        /// R0 G157 B85
        /// </summary>
        public static readonly Color Green = Color.FromArgb(0, 157, 85);

        /// <summary>
        /// R255 G92 B0
        /// </summary>
        public static readonly Color Orange = Color.FromArgb(255, 92, 0);

        /// <summary>
        /// R121 G50 B121
        /// </summary>
        public static readonly Color Purple = Color.FromArgb(121, 50, 121);

        /// <summary>
        /// R216 G22 B26
        /// </summary>
        public static readonly Color SafetyRed = Color.FromArgb(216, 22, 26);

        /// <summary>
        /// R0 G92 B182
        /// </summary>
        public static readonly Color SafetyBlue = Color.FromArgb(0, 92, 182);

        /// <summary>
        /// R255 G177 B15
        /// </summary>
        public static readonly Color SafetyYellow = Color.FromArgb(255, 177, 15);

        /// <summary>
        /// R133 G169 B234
        /// </summary>
        public static readonly Color LightBlue = Color.FromArgb(133, 169, 234);

        /// <summary>
        /// R0 G78 B240
        /// </summary>
        public static readonly Color InvertedSafetyYellow = Color.FromArgb(0, 78, 240);
    }
}
