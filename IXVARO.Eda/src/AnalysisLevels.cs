/*
 * Two analysis levels; Full has value 0 and so is the default.
 */
namespace IXVARO.Eda
{
    public enum AnalysisLevels
    {
        Full,
        NoContent
    }
}
