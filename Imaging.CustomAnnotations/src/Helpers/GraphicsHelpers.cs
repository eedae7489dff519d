using System;
using System.Drawing;

namespace Imaging.CustomAnnotations.Helpers
{
    /// <summary>
    /// Colour helpers that choose a legible text colour for a given background.
    /// </summary>
    public static class GraphicsHelpers
    {
        /// <summary>
        /// Weighted RMS brightness of a colour, from 0 to 255. For example, pure red gives
        /// sqrt(255²·0.299), which is about 139.
        /// </summary>
        internal static int PerceivedFontBrightness(Color c) => (int)Math.Sqrt(c.R * c.R * 0.299 + c.G * c.G * 0.587 + c.B * c.B * 0.114);

        internal static int MarkupBrightness(Color c) => (int)Math.Sqrt(c.R * c.R * 0.241 + c.G * c.G * 0.691 + c.B * c.B * 0.068);

        /// <summary>
        /// Should produce a legible color for a markup background color
        /// </summary>
        public static Color PreferMarkupForegroundColor(Color background)
        {
            // Uses different weights and a cutoff of 127, so one background can give a different
            // answer here than in PreferFontColor.
            return MarkupBrightness(background) <= 127 ? Color.White : Color.Black;
        }

        /// <summary>
        /// Should produce a legible color for a font background color
        /// </summary>
        public static Color PreferFontColor(Color background)
        {
            // Pure red (139) is above 130, so it gets black text.
            return PerceivedFontBrightness(background) <= 130 ? Color.White : Color.Black;
        }

        /// <summary>
        /// Calculates the scaling factor.
        /// </summary>
        /// <param name="value">The value to be scaled. It is in inMin/inMax units.</param>
        /// <param name="inMin">The smallest value of the inMin/inMax unit.</param>
        /// <param name="inMax">The greatest value of the inMin/inMax unit.</param>
        /// <param name="outMin">The smallest value of the outMin/outMax unit.</param>
        /// <param name="outMax">The greatest value of the outMin/outMax unit.</param>
        /// <returns>Scaling factor</returns>
        public static float GetScale(float value, float inMin, float inMax, float outMin, float outMax)
        {
            // Maps value linearly from one range to another. For example, 5 in 0..10 maps to 50 in
            // 0..100. If inMin equals inMax, the division by zero gives infinity or NaN.
            return ((value - inMin) * (outMax - outMin) / (inMax - inMin)) + outMin;
        }
    }
}
