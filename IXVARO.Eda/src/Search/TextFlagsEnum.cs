/*
 * Text-processing options as single bits; dtsoTfRecognizeDates | dtsoTfRecognizeDatesPresumeDMY
 * gives 12.
 */
namespace IXVARO.Eda.Search
{
    public enum TextFlagsEnum
    {
        dtsoTfSkipNumericValues = 1,
        dtsoTfSkipXFirstAndLast = 2,
        dtsoTfRecognizeDates = 4,
        dtsoTfRecognizeDatesPresumeDMY = 8,
        dtsoTfRecognizeDatesPresumeYMD = 16,
        dtsoTfAutoBreakCJK = 32,
    }
}
