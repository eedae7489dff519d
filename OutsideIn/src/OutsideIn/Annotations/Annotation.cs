namespace OutsideIn.Annotations
{
    /// <summary>
    /// Base of the annotations placed on a rectangle of a page (area highlights and stamps): where
    /// it goes, in which units, on which section, and how opaque it is.
    /// </summary>
    public abstract class Annotation
    {
        public enum UnitTypeValue
        {
            Twips,
            Pixels,
            Cells
        }

        public long UserId { get; set; }

        public long SectionIndex { get; set; }

        public long Top { get; set; }

        public long Left { get; set; }

        public long Width { get; set; }

        public long Height { get; set; }

        public UnitTypeValue Units { get; set; } = UnitTypeValue.Twips;

        /// <summary>
        /// 0 (transparent) to 1 (opaque).
        /// </summary>
        public float Opacity { get; set; } = 1.0f;

        protected Annotation()
        {
        }

        protected Annotation(long top, long left, long width, long height, UnitTypeValue units)
        {
            Top = top;
            Left = left;
            Width = width;
            Height = height;
            Units = units;
        }
    }
}
