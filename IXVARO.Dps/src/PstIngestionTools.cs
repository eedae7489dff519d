/*
 * Selects the PST reading tool; IndependentSoft is the zero default.
 */
namespace IXVARO.Dps
{
    public enum PstIngestionTools
    {
        IndependentSoft = 0,
        Aspose = 1,
        CustomEngine = 2
    }
}
