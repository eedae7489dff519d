namespace OutsideIn.Options
{
    /// <summary>
    /// This specifies the printed page sizes for rendering PDF exports.  We don't do much formatting
    /// normally, so the defaults may be perfectly fine for most cases.
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// This is the world of units used to define the page size.
        /// We default to Inches which is generally the standard used by most printing applications.
        ///  
        /// Points mean the standard PostScript 1/72's of an Inch measurement unit.
        /// Centimeters are self explanatory.  The size conversion 2.54cm = 1.0 inch.
        /// Picas mean the standard 1/6's of an inch measurement unit.
        /// </summary>
        public enum PageSizeUnitsValue
        {
            /// <summary>
            /// Inches is set to 1 explicitly, so the rest follow as Points 2, Centimeters 3 and
            /// Picas 4. For example, 8.5 inches is 612 points, 21.59 centimeters or 51 picas.
            /// </summary>
            Inches = 1, Points, Centimeters, Picas
        }

        /// <summary>
        /// The units we are using for height and width of the page. 
        /// </summary>
        public PageSizeUnitsValue Units { get; set; } = PageSizeUnitsValue.Inches;
        /// <summary>
        /// The height of the page to use in this instance.
        /// </summary>
        public float Height { get; set; } = 11.0f;
        /// <summary>
        /// The width of the page to use in the page description for PDF.
        /// </summary>
        public float Width { get; set; } = 8.5f;

        /// <summary>
        /// Short form constructure that sets all dimension properties at once.
        /// </summary>
        /// <param name="units">Dimension units for the page size.</param>
        /// <param name="width">The width of the runtime PDF page in the current units.</param>
        /// <param name="height">The height of the runtime PDF page in the current units.</param>
        public PageInfo(PageSizeUnitsValue units, float width, float height)
        {
            // Units are stored as given; width and height are never converted, so the numbers must
            // already be in those units.
            Units = units;
            Height = height;
            Width = width;
        }
        /// <summary>
        /// The default constructure for the PageInfo.
        /// 
        /// Measured in Inches means the default 8.5 by 11 inch or Letter PDF export.
        /// Please see the Class variable definitions for specific default values.
        /// </summary>
        public PageInfo() { }
    }
}
