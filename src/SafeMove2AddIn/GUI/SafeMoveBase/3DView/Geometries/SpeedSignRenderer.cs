/*
 * Renders a round speed sign as a transparent square bitmap. The sign has a white outer ring with
 * a thin black edge, a filled interior, an optional colored border ring, and the speed number
 * centered at the largest font that fits. RenderSpeedSign takes its colors from a per-sign-type
 * configuration. FindFontSize then binary-searches the pixel font size for the space left inside
 * the rings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeMove2AddIn.GUI.SafeMoveBase._3DView.Geometries
{
    static class SpeedSignRenderer
    {
        static readonly System.Drawing.Pen ncsBlackPen = new System.Drawing.Pen(NCSColors.Black, 1);
        struct SignConfig
        {
            public System.Drawing.Color borderColor;
            public System.Drawing.Brush interiorBrush;
            public System.Drawing.Brush textBrush;
            public double penWidthRatio;
        }

        /// <summary>
        /// Indexed by the integer value of SignType, so the entry order must match the enum's
        /// numbering. The second entry's zero width ratio gives a solid sign with no wide border
        /// ring.
        /// </summary>
        static List<SignConfig> signConfigs = new List<SignConfig>()
        {
            new SignConfig() { borderColor = NCSColors.SafetyRed, interiorBrush = new System.Drawing.SolidBrush(NCSColors.White), textBrush = new System.Drawing.SolidBrush(NCSColors.Black), penWidthRatio = 0.100 },
            new SignConfig() { borderColor = NCSColors.SafetyBlue, interiorBrush = new System.Drawing.SolidBrush(NCSColors.SafetyBlue), textBrush = new System.Drawing.SolidBrush(NCSColors.White), penWidthRatio = 0.0 }
        };

        static readonly double innerCircleBufferRatio = 0.025;
        static readonly double whiteBorderRatio = 0.02;

        public static System.Drawing.Bitmap RenderSpeedSign(int speed, SignType signType, int size)
        {
            string text = speed.ToString();
            var config = signConfigs[(int)signType];
            int whiteBuffer = (int)(innerCircleBufferRatio * size);
            var bitmap = new System.Drawing.Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.FillRectangle(System.Drawing.Brushes.Transparent, 0, 0, size, size);

                // For size 400, whiteBuffer is 10, whiteBorderWidth is 12 and whiteBuffer2 is 6.
                // The white ring is therefore drawn at 7 with diameter 386, and the interior fill
                // also starts at 7.
                int whiteBorderWidth = (int)Math.Max(2, whiteBorderRatio * size) + 4;
                int whiteBuffer2 = whiteBorderWidth / 2;
                using (var whitePen = new System.Drawing.Pen(NCSColors.White, whiteBorderWidth))
                    g.DrawEllipse(whitePen, whiteBuffer2 + 1, whiteBuffer2 + 1, size - (whiteBorderWidth + 2), size - (whiteBorderWidth + 2));

                var buffer = 1;
                g.DrawEllipse(ncsBlackPen, 1, 1, size - 2, size - 2);

                var totalOuterBuffer = whiteBuffer2 + buffer;

                g.FillEllipse(config.interiorBrush, totalOuterBuffer, totalOuterBuffer, size - 2 * totalOuterBuffer, size - 2 * totalOuterBuffer);

                // With ratio 0.1 and size 400, the pen is 40 wide and halfWidth is 20, so the ring
                // is inset to 27. The text then gets 400 - 2 × (27 + 10) = 326 pixels; with ratio
                // 0 it gets 366.
                var borderPen = new System.Drawing.Pen(config.borderColor, (int)(size * config.penWidthRatio));
                var halfWidth = (int)(borderPen.Width / 2.0f);
                g.DrawEllipse(borderPen, totalOuterBuffer + halfWidth, totalOuterBuffer + halfWidth, size - 2 * totalOuterBuffer - borderPen.Width, size - 2 * totalOuterBuffer - borderPen.Width);
                borderPen.Dispose();

                totalOuterBuffer += halfWidth;

                System.Drawing.SizeF size_text;
                using (var baseFont = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Bold))
                using (var textFont = FindFontSize(g, text, baseFont, size - 2 * (totalOuterBuffer + whiteBuffer), out size_text))
                {
                    var point_text = new System.Drawing.PointF(size / 2 - size_text.Width / 2f, size / 2 - size_text.Height / 2f);
                    g.DrawString(text, textFont, config.textBrush, point_text);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Find the right FontSize for a certain radius.
        /// https://stackoverflow.com/questions/1007055/how-to-dynamically-change-the-font-size-of-the-html-text-to-fit-the-parent-divi/39765473
        /// </summary>
        static System.Drawing.Font FindFontSize(System.Drawing.Graphics g, string str, System.Drawing.Font baseFont, int radius, out System.Drawing.SizeF resultingStringSize)
        {
            // Binary search over pixel sizes from 1 to radius. Min tracks the largest size whose
            // text fits, and Max tracks a size that does not. Each probe disposes the previous
            // font.
            System.Drawing.Font ret = null;
            int Max = radius;
            int Min = 1;

            // The loop also keeps going until the last font built has size Min. As a result, the
            // returned font is the largest one that fitted, not simply the last one probed.
            do
            {
                int c = Min + ((Max - Min) / 2);
                ret?.Dispose();
                ret = new System.Drawing.Font(baseFont.FontFamily, c, baseFont.Style, System.Drawing.GraphicsUnit.Pixel, baseFont.GdiCharSet, baseFont.GdiVerticalFont);
                resultingStringSize = g.MeasureString(str, ret);

                // Comparing the text box's diagonal rather than its width keeps the whole
                // rectangle inside a circle of the given span.
                var sizediag = Math.Sqrt(resultingStringSize.Width * resultingStringSize.Width + resultingStringSize.Height * resultingStringSize.Height);
                if (sizediag <= radius)
                    Min = c;
                else
                    Max = c;
            } while (Max > Min + 1 || ret.Size != Min); // end on the largest size that fits

            return ret;
        }
    }
}
