/*
 * Tallies the outcomes of the parse and process stages, with one counter for each kind of outcome.
 * Callers pass each response together with a flag naming the stage that produced it. Increment
 * routes the response to one field through Interlocked, so concurrent workers can share one
 * instance. The properties read the fields without locking, so a value read while work is running
 * can already be out of date. ToString renders all eight totals on one line.
 */
using PriviDor.QuaroVik.FileSystems.Interfaces;
using ICountReporterCounterTypes = PriviDor.QuaroVik.FileSystems.Interfaces.ICountReporter.CounterTypes;

namespace PriviDor.QuaroVik.UfdrExtractorLibrary.Reporting
{
    internal class ProcessingCounter : ICountReporter
    {
        public ProcessingCounter(ICountReporterCounterTypes type)
        {
            CounterType = type;
        }

        public ICountReporterCounterTypes CounterType { get; }
        public bool Enabled { get; set; }

        private int parsedNonFiltered = 0;
        private int parseFiltered = 0;
        private int parseFailure = 0;
        private int processed = 0;
        private int processFailedWriting = 0;
        private int processFailedExtraction = 0;
        private int processFailedHashing = 0;
        private int processFailed = 0;

        public int Parsed
        {
            get =>
                parsedNonFiltered;
        }

        public int ParseFiltered
        {
            get =>
                parseFiltered;
        }

        public int ParseFailure
        {
            get =>
                parseFailure;
        }

        public int Processed
        {
            get =>
                processed;
        }

        public int ProcessFailedWriting
        {
            get =>
                processFailedWriting;
        }

        public int ProcessFailedExtraction
        {
            get =>
                processFailedExtraction;
        }

        public int ProcessFailedHashing
        {
            get =>
                processFailedHashing;
        }

        public int ProcessFailed
        {
            get =>
                processFailed;
        }

        /// <summary>
        /// bParsing only matters for OK and for generic failures. Filtered always raises
        /// ParseFiltered, and extraction, writing and hashing failures go to their own counters
        /// whatever the stage. For example, (true, NativeHashingFailed) raises ProcessFailedHashing
        /// rather than ParseFailure, and (false, Filtered) still raises ParseFiltered.
        /// </summary>
        public void Increment(bool bParsing, UfdrResponse r)
        {
            switch (r)
            {
                case UfdrResponse.OK:
                    if (bParsing)
                        System.Threading.Interlocked.Increment(ref parsedNonFiltered);
                    else
                        System.Threading.Interlocked.Increment(ref processed);
                    break;

                case UfdrResponse.Filtered:
                    System.Threading.Interlocked.Increment(ref parseFiltered);
                    break;

                case UfdrResponse.ExtractionFailed:
                // ExtractingZip shares the extraction-failure counter with ExtractionFailed, so
                // the two cannot be told apart in the totals.
                case UfdrResponse.ExtractingZip:
                    System.Threading.Interlocked.Increment(ref processFailedExtraction);
                    break;

                case UfdrResponse.WritingStatus:
                    System.Threading.Interlocked.Increment(ref processFailedWriting);
                    break;

                case UfdrResponse.NativeHashingFailed:
                    System.Threading.Interlocked.Increment(ref processFailedHashing); 
                    break;

                case UfdrResponse.Failed:
                // Any response not matched above also lands here and counts as a generic failure
                // of the stage given by bParsing.
                default:
                    if (bParsing)
                        System.Threading.Interlocked.Increment(ref parseFailure);
                    else
                        System.Threading.Interlocked.Increment(ref processFailed);
                    break;
            }
        }

        /// <summary>
        /// The output is the counter type followed by the eight counts in a fixed order. The counts
        /// are read one at a time, so under concurrent increments the line is not a single
        /// consistent snapshot.
        /// </summary>
        public override string ToString() => $"{CounterType}({Parsed},{ParseFiltered},{ParseFailure},{Processed},{ProcessFailedWriting},{ProcessFailedExtraction},{ProcessFailedHashing},{ProcessFailed})";
    }
}
