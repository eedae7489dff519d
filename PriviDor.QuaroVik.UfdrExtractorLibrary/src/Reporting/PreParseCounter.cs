/*
 * Counts results of a pre-processing stage, splitting them into successes and failures. Each call
 * to Increment raises one of two counters through Interlocked, so concurrent workers can share one
 * instance without losing counts. The read-only properties return the current totals without
 * locking. Increment does not consult Enabled.
 */
using PriviDor.QuaroVik.FileSystems.Interfaces;
using ICountReporterCounterTypes = PriviDor.QuaroVik.FileSystems.Interfaces.ICountReporter.CounterTypes;

namespace PriviDor.QuaroVik.UfdrExtractorLibrary.Reporting
{
    public class PreParseCounter : ICountReporter
    {
        public PreParseCounter(ICountReporterCounterTypes type)
        {
            CounterType = type;
        }

        public ICountReporterCounterTypes CounterType { get; }
        public bool Enabled { get; set; }

        private int preProcessNonFiltered = 0;
        private int preProcessFailed = 0;

        public int PreProcess
        {
            get =>
                preProcessNonFiltered;
        }

        public int PreProcessFailed
        {
            get =>
                preProcessFailed;
        }

        /// <summary>
        /// Only OK counts as a success; every other response, Filtered included, raises the failure
        /// count.
        /// </summary>
        public void Increment(UfdrResponse r)
        {
            switch (r)
            {
                case UfdrResponse.OK:
                    System.Threading.Interlocked.Increment(ref preProcessNonFiltered);
                    break;

                default:
                    System.Threading.Interlocked.Increment(ref preProcessFailed);
                    break;
            }
        }
    }
}
