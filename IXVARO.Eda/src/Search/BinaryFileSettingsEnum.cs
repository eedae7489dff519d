/*
 * Binary-file handling options; the values 1 to 4 are single choices, not combinable flags.
 */
namespace IXVARO.Eda.Search
{
    public enum BinaryFileSettingsEnum
    {
        dtsoFilterBinary = 1,
        dtsoFilterBinaryUnicode = 4,
        dtsoIndexBinary = 2,
        dtsoIndexSkipBinary = 3
    }
}
