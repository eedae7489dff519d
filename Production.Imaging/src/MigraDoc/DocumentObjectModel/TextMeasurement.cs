using System;
using System.ComponentModel;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Provides a simple text measurement class using PdfSharp graphics support.
    /// </summary>
    public sealed class TextMeasurement
    {
        /// <summary>
        /// Never null: the constructor and the Font setter both reject null.
        /// </summary>
        Font _font;
        /// <summary>
        /// Initializes a new instance of the <see cref="TextMeasurement"/> class.
        /// </summary>
        /// <param name="font">The font.</param>
        public TextMeasurement(Font font)
        {
            _font = font ?? throw new ArgumentNullException("font");
        }

        /// <summary>
        /// Measures the width and height of the specified text string when draw by the specified font.
        /// </summary>
        /// <param name="text">The text to measure.</param>
        /// <param name="unitType">Type of the unit.</param>
        /// <returns></returns>
        public PdfSharp.Drawing.XSize MeasureString(string text, UnitType unitType)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            // Rejects values outside UnitType before measuring. Defined units with no case below
            // (such as Point) come back unconverted, in points.
            if (!Enum.IsDefined(typeof(UnitType), unitType))
                throw new InvalidEnumArgumentException();

            // Realize builds the measure context on first use and rebuilds the PdfSharp font
            // whenever Font has changed.
            PdfSharp.Drawing.XGraphics graphics = Realize();
            // The using disposes this context here, so the field is cleared and later
            // calls get a new instance from Realize.
            this._graphics = null;
            using (graphics)
            {
                // Parameter of TextMeasurement.MeasureString are in Point no matter which unit is specified for PDF creation.
                PdfSharp.Drawing.XSize size = graphics.MeasureString(text, this._gdiFont);
                switch (unitType)
                {
                    case UnitType.Centimeter:
                        // 72 points to the inch and 2.54 cm to the inch: 72 pt gives 2.54 cm.
                        size.Width = (float)(size.Width * 2.54 / 72);
                        size.Height = (float)(size.Height * 2.54 / 72);
                        break;

                    case UnitType.Inch:
                        // 72 pt gives 1 inch.
                        size.Width = size.Width / 72;
                        size.Height = size.Height / 72;
                        break;

                    case UnitType.Millimeter:
                        // 72 pt gives 25.4 mm.
                        size.Width = (float)(size.Width * 25.4 / 72);
                        size.Height = (float)(size.Height * 25.4 / 72);
                        break;

                    case UnitType.Pica:
                        // 12 points to the pica: 24 pt gives 2 picas.
                        size.Width = size.Width / 12;
                        size.Height = size.Height / 12;
                        break;
                }
                return size;
            }
        }

        /// <summary>
        /// Measures the width and height of the document object model (DOM) text in point.
        /// </summary>
        /// <param name="text">The text to measure.</param>
        /// <returns></returns>
        public PdfSharp.Drawing.XSize MeasureString(string text)
        {
            return MeasureString(text, UnitType.Point);
        }

        /// <summary>
        /// Gets or sets the font to measure.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        public Font Font
        {
            get { return this._font; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Only a different instance clears the cached font. Changing properties on the
                // same Font instance leaves the old measurement font in place.
                if (!ReferenceEquals(this._font, value))
                {
                    this._font = value;
                    // set _gdiFont to null, becomes realized when MeasureString is called
                    this._gdiFont = null;
                }
            }
        }

        /// <summary>
        /// Realizes this instance.
        /// </summary>
        /// <returns></returns>
        private PdfSharp.Drawing.XGraphics Realize()
        {
            if (this._graphics == null)
            {
                // Measure always in point...
                this._graphics = PdfSharp.Drawing.XGraphics.CreateMeasureContext(new PdfSharp.Drawing.XSize(2000, 2000),
                  PdfSharp.Drawing.XGraphicsUnit.Point, PdfSharp.Drawing.XPageDirection.Downwards);
            }

            if (this._gdiFont == null)
            {
                // GDI+ does not understand 'Style', but it needs to know exactly what font is intended for measurement.
                PdfSharp.Drawing.XFontStyle gfs = PdfSharp.Drawing.XFontStyle.Regular;

                if (this._font.Bold)
                    gfs |= PdfSharp.Drawing.XFontStyle.Bold;
                if (this._font.Italic)
                    gfs |= PdfSharp.Drawing.XFontStyle.Italic;
                // Size is passed as the Font holds it, and MeasureString treats the result as
                // points.
                this._gdiFont = new PdfSharp.Drawing.XFont(this._font.Name, this._font.Size, gfs);
            }

            return this._graphics;
        }

        private PdfSharp.Drawing.XFont _gdiFont;

        private PdfSharp.Drawing.XGraphics _graphics;
    }
}
