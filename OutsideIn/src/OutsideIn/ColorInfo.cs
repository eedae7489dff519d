namespace OutsideIn
{
    /// <summary>
    /// An RGB colour for colour options (transparency, redaction) and annotations.
    /// </summary>
    public class ColorInfo
    {
        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }

        public ColorInfo()
        {
        }

        public ColorInfo(int red, int green, int blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// The colour as the engine's option value: red in the low byte, then green, then blue.
        /// </summary>
        public int OITOptionValue()
        {
            return (Red & 0xFF) | ((Green & 0xFF) << 8) | ((Blue & 0xFF) << 16);
        }
    }
}
