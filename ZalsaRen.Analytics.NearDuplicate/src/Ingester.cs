using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common;
using IXVARO.Analytics.Common.Processing;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;
using ZalsaRen.Analytics.NearDuplicate.Project.Database;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public class Ingester : IIngester
    {
        // Since the default is to fetch 100 rows at a time, we want to try and read enough rows to fill up the whole message.
        // That means the total number of bytes in the message divided by 100.
        private const int DefaultMaxDocSetByteCount = 10000000;
        private const int DefaultMaxDocSetHashCount = 2500;
        private readonly IIngestionRepository _ingestionRepository;
        private readonly HashType _hashMethod;
        private readonly int _bytesPerDocSet;
        private readonly int _hashesPerDocSet;

        public event EventHandler<EventArgs<IngestionException>> IngestionError;

        /// <summary>
        /// The maximum amount of bytes per doc set
        /// </summary>
        public int BytesPerDocSet
        {
            get { return _bytesPerDocSet; }
        }

        /// <summary>
        /// The maximum number of docs per doc set
        /// </summary>
        public int DocumentsPerDocSet
        {
            get { return _hashesPerDocSet; }
        }
        
        /// <summary>
        /// Initializes an ingester
        /// </summary>
        /// <param name="ingestionRepository">The ingestion repository to use when importing docs</param>
        /// <param name="hashMethod">The hash method to use when importing docs</param>
        /// <param name="bytesPerDocSet">The maximum amount of bytes per doc set</param>
        /// <param name="documentsPerDocSet">The maximum number of docs per doc set</param>
        internal Ingester(IIngestionRepository ingestionRepository, HashType hashMethod, int bytesPerDocSet = DefaultMaxDocSetByteCount, int documentsPerDocSet = DefaultMaxDocSetHashCount)
        {
            if (ingestionRepository == null)
            {
                throw new ArgumentNullException("ingestionRepository");
            }

            AssertIsLicensed();

            _ingestionRepository = ingestionRepository;
            _hashMethod          = hashMethod;
            _bytesPerDocSet      = bytesPerDocSet;
            _hashesPerDocSet     = documentsPerDocSet;
        }
        
        /// <summary>
        /// Five-stage pipeline: read, normalize and hash, batch, insert, report duplicates. A
        /// failed insert cancels every stage through the private token; caller cancellation is also
        /// honoured.
        /// </summary>
        public void IngestDocuments(IEnumerable<IDocumentInfo> documents, CancellationToken cancelToken = default(CancellationToken))
        {
            if (documents == null)
            {
                throw new ArgumentNullException("documents");
            }

            var privateCancelSource = new CancellationTokenSource();
            var joinedCancelToken = CancellationTokenSource.CreateLinkedTokenSource(privateCancelSource.Token, cancelToken).Token;

            Framework.Key.BeginLoading();

            var tasks = new List<Task>();

            // start the pipeline running

            // Read the full text into IngestionRecords from the provided documents
            var pipe1 = new Mapper<IDocumentInfo, IngestionRecord>(input: documents,
                transform: ReadDocument,
                errorHandler: null, //don't handle anything specific, the reducer will report any unhandled issue
                concurrencyOptions: new ConcurrencyOptions
                {
                    CancellationToken = joinedCancelToken,
                    MaxDegreeOfParallelism = 2, //Concurrency doesn't make much sense with mapping from a collection
                    OutputBufferCapacity = 10
                });
            tasks.Add(pipe1.BeginProcessing());

            // Hash the full text of the documents
            var pipe2 = new Mapper<IngestionRecord, IngestionRecord>(input: pipe1.Output,
                transform: HashDocument,
                errorHandler: null, //don't handle anything specific, the reducer will report any unhandled issue
                concurrencyOptions: new ConcurrencyOptions
                {
                    CancellationToken = joinedCancelToken,
                    MaxDegreeOfParallelism = 2,
                    OutputBufferCapacity = 10
                });
            tasks.Add(pipe2.BeginProcessing());

            // collect these into doc sets
            var pipe3 = new Reducer<IngestionRecord, DocSetRecord>(input: pipe2.Output,
                partition: PartitionDocSets,
                transform: (IEnumerable<IngestionRecord> x) =>
                {
                    return new DocSetRecord(x);
                },
                errorHandler: (i, ex) =>
                {
                    return ReportError(ex);
                },
                cancellationToken: joinedCancelToken,
                outputBufferLimit: 2);
            tasks.Add(pipe3.BeginProcessing());

            // insert the document sets into the database
            var pipe4 = new Mapper<DocSetRecord, List<string>>(input: pipe3.Output,
                transform: InsertDocumentSet,
                errorHandler: (record, exception) =>
                {
                    var returnValue = InsertErrorHandler(record, exception);
                    // Cancellation from an insert failure reaches all stages through the linked
                    // token.
                    privateCancelSource.Cancel(); //make everyone stop
                    return returnValue;
                },
                concurrencyOptions: new ConcurrencyOptions
                {
                    CancellationToken = joinedCancelToken,
                    MaxDegreeOfParallelism = 1,
                    OutputBufferCapacity = 1
                });
            tasks.Add(pipe4.BeginProcessing());

            // report these exceptions
            var pipe5 = new Iterator<List<string>>(input: pipe4.Output,
                operation: ReportDuplicates,
                errorHandler: (List<string> i, Exception ex) =>
                           {
                               return ReportError(ex);
                           },
                concurrencyOptions: new ConcurrencyOptions { CancellationToken = joinedCancelToken });
            tasks.Add(pipe5.BeginProcessing());
            
            try
            {
                // Licence rechecked every 10 seconds during the wait; a failure throws on a timer
                // thread, not here.
                using (new Timer((object x) => { AssertIsLicensed(); }, null,
                                 TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10)))
                {
                    Task.WaitAll(tasks.ToArray()); // wait for it to finish
                }
            }
            catch (AggregateException ae) //the appropriate exceptions should have been reported by ReportError before it the cascade reached this point.
            {
                foreach (var ex in ae.InnerExceptions)
                {
                    // Cancellation surfaces as OperationCanceledException in each stage and is
                    // skipped; other failures are reported, or rethrown when not reported.
                    if (ex is OperationCanceledException) //this is the expected cancellation, not a problem.
                    {
                        continue;
                    }

                    if (!ReportError(ex))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reports every document of the failed set; returning false marks the set as unhandled.
        /// </summary>
        private bool InsertErrorHandler(DocSetRecord docSetRecord, Exception exception)
        {
            foreach (var rec in docSetRecord.IngestionRecords)
            {
                ReportError(new IngestionException(rec.DocID, string.Format("{0} while loading document", exception.GetType().Name), exception));
            }

            return false;
        }

        private static void AssertIsLicensed()
        {
            if (!Framework.Key.IsLoadingAllowed)
                throw new LicenseException(typeof(IndexController));
        }

        /// <summary>
        /// Only IngestionException reaches subscribers; returns false when nothing was reported.
        /// </summary>
        private bool ReportError(Exception exception)
        {
            var ingestionException = exception as IngestionException;

            if (ingestionException != null)
            {
                var ingestionError = IngestionError;
                if (ingestionError != null)
                {
                    ingestionError(this, new EventArgs<IngestionException>(ingestionException));
                    return true;
                }
            }

            return false;
        }

        private IngestionRecord ReadDocument(IDocumentInfo documentInfo)
        {
            var docId = documentInfo.DocumentId;
            string docText;
            if (documentInfo.ContainsFullText)
            {
                docText = documentInfo.DocumentText;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(documentInfo.DocumentText))
                {
                    throw new IngestionException(docId, "Text file not specified");
                }

                try
                {
                    docText = File.ReadAllText(documentInfo.DocumentText);
                }
                catch (Exception e)
                {
                    throw new IngestionException(docId, "Could not read text file: " + e.Message, e);
                }
            }

            // Hash, code and byte count are filled in by the hashing stage; -1 marks the byte
            // count as not yet known.
            return new IngestionRecord(docId, docText, null, null, -1, documentInfo.TimeStamp);
        }

        private IngestionRecord HashDocument(IngestionRecord record)
        {
            string docText = TenaciousNormalize(record.Text);

            int byteCount;
            var hashCode = HashDocument(docText, _hashMethod, out byteCount);
            var tCode = TCode.GenerateTCode(docText);

            // Text is dropped after hashing so large bodies are not held through batching.
            return new IngestionRecord(record.DocID, null, hashCode, tCode, byteCount, record.SourceTimeStamp);
        }

        /// <summary>
        /// A set closes when the next record would exceed the byte budget or the count limit is
        /// reached. A single record larger than the budget still forms its own set, leaving the
        /// budget negative.
        /// </summary>
        private IEnumerable<IEnumerable<IngestionRecord>> PartitionDocSets(IEnumerable<IngestionRecord> input)
        {
            var currentDocSet = new List<IngestionRecord>(_hashesPerDocSet);
            var byteCountRemaining = _bytesPerDocSet;
            foreach (IngestionRecord rec in input)
            {
                if (rec.ByteCount > byteCountRemaining || currentDocSet.Count == _hashesPerDocSet)
                {
                    // we should have another docs set
                    if (currentDocSet.Count > 0)
                    {
                        yield return currentDocSet;
                        currentDocSet = new List<IngestionRecord>(_hashesPerDocSet);
                        byteCountRemaining = _bytesPerDocSet;
                    }
                }

                // Duplicate ids are only detected within the current set, ignoring case; across
                // sets the repository reports them.
                if (currentDocSet.Any(x => string.Compare(x.DocID, rec.DocID, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    ReportDuplicateId(rec.DocID);
                    continue;
                }
                currentDocSet.Add(rec);
                byteCountRemaining -= rec.ByteCount;
            }
            
            if (currentDocSet.Count > 0)
            {
                yield return currentDocSet;
            }
        }

        private void ReportDuplicates(List<string> dupes)
        {
            foreach (var dup in dupes)
            {
                ReportDuplicateId(dup);
            }
        }

        private void ReportDuplicateId(string id)
        {
            ReportError(new IngestionException(id, "Duplicate document ID"));
        }

        private List<string> InsertDocumentSet(DocSetRecord docSet)
        {
            return _ingestionRepository.CreateDocSet(docSet.IngestionRecords).ToList();
        }

        #region - Tenaciously Normalize -

        /// <summary>
        /// Normalize throws on invalid code points; those are replaced and normalization is
        /// retried.
        /// </summary>
        private static string TenaciousNormalize(string aString)
        {
            try
            {
                return aString.Normalize();
            }
            catch (ArgumentException) //cannot actually normalize invalid codepoints, so make them ok
            {
                return ReplaceInvalidCodePoints(aString).Normalize();
            }
        }

        private static string ReplaceInvalidCodePoints(string aString, char replacement = '\uFFFD') //'\uFFFD' is REPLACEMENT CHARACTER
        {
            if (char.IsHighSurrogate(replacement) || char.IsLowSurrogate(replacement))
                throw new ArgumentException("Replacement cannot be a surrogate", "replacement");
            var cleanString = new StringBuilder(aString.Length);
            for (int i = 0; i < aString.Length; i++)
            {
                // Surrogate pairs are checked as one code point; lone surrogates fall through to
                // the single-unit check.
                if (char.IsSurrogatePair(aString, i))
                {
                    var point = char.ConvertToUtf32(aString, i);
                    i++;
                    if (IsValidCodePoint(point))
                        cleanString.Append(char.ConvertFromUtf32(point)); //this thing puts it back together
                    else
                        cleanString.Append(replacement);
                }
                else
                {
                    var point = aString[i];
                    if (!char.IsSurrogate(point) && IsValidCodePoint(point))
                        cleanString.Append(point);
                    else
                        cleanString.Append(replacement);
                }
            }
            return cleanString.ToString();
        }

        private static bool IsValidCodePoint(int point)
        {
            // Rejects U+FDD0 to U+FDEF and code points ending in FFFE or FFFF in any plane.
            return (point < 0xFDD0
                    || point >= 0xFDF0) //check for reserved ranges
                   && (point & 0xFFFF) != 0xFFFF //check for noncharacters
                   && (point & 0xFFFE) != 0xFFFE //check for noncharacters
                   && point <= 0x10FFFF; //outside of range
        }

        #endregion

        /// <summary>
        /// Hash the document.
        /// </summary>
        /// <param name="documentText"></param>
        /// <param name="hashMethod"></param>
        /// <param name="docBytes"></param>
        /// <returns></returns>
        private static byte[] HashDocument(string documentText, HashType hashMethod, out int docBytes)
        {
            // Empty or null text hashes to an empty array with zero bytes.
            if (String.IsNullOrEmpty(documentText))
            {
                docBytes = 0;
                return new byte[0];
            }
            
            return HashEngine.ProcessFullString(documentText, hashMethod, out docBytes);
        }
    }
}
