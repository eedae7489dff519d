/*
 * Holds total and finished item counts with a duration value.
 */
namespace IXVARO.Eda.Repositories.Objects
{
    internal class ProgressObject
    {
        public int TotalItems { get; set; }

        public int FinishedItems { get; set; }

        public long Duration { get; set; }
    }
}
