namespace OutsideIn.Annotations
{
    /// <summary>
    /// A filled rectangle with an optional border on each side.
    /// </summary>
    public class HighlightAreaAnnotation : Annotation
    {
        public enum BorderStyleValue
        {
            None,
            Solid,
            Dotted,
            Dashed
        }

        /// <summary>
        /// One side of the border.
        /// </summary>
        public class Border
        {
            /// <summary>
            /// A new side starts black with Thickness 0.
            /// </summary>
            public ColorInfo Color { get; set; } = new ColorInfo(0, 0, 0);

            public long Thickness { get; set; }

            public Border()
            {
            }

            public Border(ColorInfo color, long thickness)
            {
                Color = color;
                Thickness = thickness;
            }
        }

        /// <summary>
        /// The default fill is yellow: (255, 255, 0).
        /// </summary>
        public ColorInfo FillColor { get; set; } = new ColorInfo(255, 255, 0);

        /// <summary>
        /// One style covers all four sides. Each Border holds only that side's colour and
        /// thickness.
        /// </summary>
        public BorderStyleValue BorderStyle { get; set; } = BorderStyleValue.None;

        public Border TopBorder { get; set; } = new Border();

        public Border LeftBorder { get; set; } = new Border();

        public Border BottomBorder { get; set; } = new Border();

        public Border RightBorder { get; set; } = new Border();

        public HighlightAreaAnnotation()
        {
        }

        /// <summary>
        /// The four borders keep their defaults (black, thickness 0), and BorderStyle stays None.
        /// </summary>
        public HighlightAreaAnnotation(long top, long left, long width, long height, UnitTypeValue units, ColorInfo fillColor)
            : base(top, left, width, height, units)
        {
            FillColor = fillColor;
        }
    }
}
