namespace OutsideIn.Annotations
{
    /// <summary>
    /// An image stamp (registered with AddStampImage under StampName) drawn into a rectangle.
    /// </summary>
    public class StampAnnotation : Annotation
    {
        public enum SizingMethodValue
        {
            Fit,
            Source,
            Stretch
        }

        public string StampName { get; set; }

        public SizingMethodValue SizeMode { get; set; } = SizingMethodValue.Fit;

        public StampAnnotation()
        {
        }

        public StampAnnotation(string stampName, long top, long left, long width, long height, UnitTypeValue units)
            : base(top, left, width, height, units)
        {
            StampName = stampName;
        }
    }
}
