namespace OutsideIn.Options
{
    /// <summary>
    /// How short dates are written: field order, digits per field and separator.
    /// </summary>
    public class ShortDateFormat
    {
        /// <summary>
        /// Member order gives MDY the value 0, so a default-initialized DateOrder is MDY.
        /// </summary>
        public enum DateOrder
        {
            MDY,
            DMY,
            YMD
        }

        /// <summary>
        /// Each digit enum's value equals the digit count it names, so (int)YearDigits.Digits4 is 4
        /// and (int)DayDigits.Digits1 is 1.
        /// </summary>
        public enum DayDigits
        {
            Digits1 = 1,
            Digits2 = 2
        }

        public enum MonthDigits
        {
            Digits1 = 1,
            Digits2 = 2
        }

        public enum YearDigits
        {
            Digits2 = 2,
            Digits4 = 4
        }

        public DateOrder Order { get; set; }

        public DayDigits NumberDayDigits { get; set; }

        public MonthDigits NumberMonthDigits { get; set; }

        public YearDigits NumberYearDigits { get; set; }

        /// <summary>
        /// A char, so the separator is always exactly one character.
        /// </summary>
        public char DateSeparator { get; set; }

        public ShortDateFormat(DateOrder order, DayDigits dayDigits, MonthDigits monthDigits, YearDigits yearDigits, char dateSeparator)
        {
            Order = order;
            NumberDayDigits = dayDigits;
            NumberMonthDigits = monthDigits;
            NumberYearDigits = yearDigits;
            DateSeparator = dateSeparator;
        }
    }
}
