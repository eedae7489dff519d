using System;
using Vintasoft.Imaging;

namespace Production.Imaging.Models
{
    /// <summary>
    /// Stores the vintasoft image and the width and height in PDF units.
    /// </summary>
    public class PdfPageInfo
    {
        /// <summary>
        /// Multipliers ration for 96DPI.
        /// </summary>
        private readonly double _ratio;

        /// <summary>
        /// A VintasoftImage
        /// </summary>
        public VintasoftImage Image { get; }

        /// <summary>
        /// gets the PDF page units width.
        /// </summary>
        public float PdfWidth { get; }

        /// <summary>
        /// gets the PDF page units height.
        /// </summary>
        public float PdfHeight { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfPageInfo"/> class.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="ratio">The ratio.</param>
        /// <param name="dpiWidth">Width of page in 96 DPI.</param>
        /// <param name="dpiHeight">Height of the page in 96 DPI.</param>
        internal PdfPageInfo(VintasoftImage image, double ratio, float dpiWidth, float dpiHeight)
        {
            Image = image;
            PdfWidth = dpiWidth;
            PdfHeight = dpiHeight;
            _ratio = ratio;
        }

        /// <summary>
        /// Gets the scaled font size for PDF's 72DPI.
        /// </summary>
        /// <param name="fontSize">Font size.</param>
        public int GetScaledFont(int fontSize)
        {
            // Converts points to pixels at 96 DPI, applies the ratio, and then maps back to 72 DPI
            // using the image's horizontal resolution. Floating-point division keeps the pixel size
            // exact before the ratio is applied, so a size of 12 with ratio 1 at 96 DPI gives 12.
            return (int)Math.Round(fontSize * 96.0 / 72 * _ratio / Image.Resolution.Horizontal * 72.0);
        }
    }
}
