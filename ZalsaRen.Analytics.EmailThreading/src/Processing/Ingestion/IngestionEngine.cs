/*
 * Loads a stream of documents into a repository as one named load. It runs four concurrent stages:
 * ReadInput copies each document's fields, ParseDocument parses the text and normalizes the
 * conversation index, PartitionInput groups records into batches, and InsertDocumentSet writes
 * each batch. The stages share one cancellation token, linked to both the caller's CancelToken and
 * an internal source; the internal source is cancelled when a license check or an insert fails.
 * Counters are updated with Interlocked because the stages run in parallel. Each instance runs
 * once: IngestDocuments marks it executed, so the tuning properties must be set before that call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXVARO.Analytics.Common;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using IXVARO.Analytics.Common.Processing;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
	public class IngestionEngine : IIngestionEngine, ICancelableEngine
	{
		private readonly IMessageParsingEngine _parser;
		private readonly ILoadRepository _loadRepository;
		private readonly IIngestionRepository _repository;

		private bool _executed;
		private int _loadId;
		private string _loadName;
		private int _loadedDocumentCount;
		private int _errorCount;
		private int _maxConcurrentReaders = 2;
		private int _maxConcurrentParsers = Environment.ProcessorCount;
		private int _maxConcurrentInserters = 1;
		private int _insertBatchSize = 100;
		/// <summary>
		/// Cancelled from inside the engine to stop every stage; RunIngestion links it with
		/// CancelToken.
		/// </summary>
		private readonly CancellationTokenSource _internalCancel = new CancellationTokenSource();

		public IngestionEngine(IMessageParsingEngine parser, ILoadRepository loadRepository, IIngestionRepository repository)
		{
			if (parser == null)
				throw new ArgumentNullException("parser");
			if (loadRepository == null)
				throw new ArgumentNullException("loadRepository");
			if (repository == null)
				throw new ArgumentNullException("repository");

			_parser = parser;
			_loadRepository = loadRepository;
			_repository = repository;

			CancelToken = CancellationToken.None;
		}

		public bool IsCanceled { get; private set; }
		public CancellationToken CancelToken { get; set; }

		public int MaxConcurrentReaders
		{
			get { return _maxConcurrentReaders; }
			set
			{
				// The range check runs before ThrowIfExecuted, so a non-positive value fails with
				// ArgumentOutOfRangeException even after execution has begun.
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", "Value must be positive.");

				ThrowIfExecuted();
				_maxConcurrentReaders = value;
			}
		}

		public int MaxConcurrentParsers
		{
			get { return _maxConcurrentParsers; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", "Value must be positive.");

				ThrowIfExecuted();
				_maxConcurrentParsers = value;
			}
		}

		public int MaxConcurrentInserters
		{
			get { return _maxConcurrentInserters; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", "Value must be positive.");

				ThrowIfExecuted();
				_maxConcurrentInserters = value;
			}
		}

		public int InsertBatchSize
		{
			get { return _insertBatchSize; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", "Value must be positive.");

				ThrowIfExecuted();
				_insertBatchSize = value;
			}
		}

		/// <summary>
		/// IngestionError receives each reported failure, and without a handler ReportError throws
		/// instead. DocumentsLoaded receives the DocIds that each batch inserted successfully.
		/// </summary>
		public event EventHandler<EventArgs<IngestionException>> IngestionError;
		public event EventHandler<EventArgs<IList<string>>> DocumentsLoaded;

		public void IngestDocuments(IEnumerable<IDocumentInfo> documents, string loadName)
		{
			ThrowIfExecuted();
			// Set before any repository call, so a second call fails even if this one throws
			// part-way through.
			_executed = true;

			_loadId = _loadRepository.CreateLoad(loadName);
			_loadName = loadName;

			// If this throws, which happens when an error is reported and IngestionError has no
			// handler, CompleteLoad is skipped.
			RunIngestion(documents);

			_loadRepository.CompleteLoad(_loadId);
		}

		public int LoadedDocumentCount
		{
			get { return _loadedDocumentCount; }
		}

		public int ErrorCount
		{ 
			get { return _errorCount; }
		}

		private void RunIngestion(IEnumerable<IDocumentInfo> documents)
		{
			var tasks = new List<Task>();
			{
				// Cancelling either the caller's token or _internalCancel cancels this linked
				// token, which all four stages receive.
				var cancel = CancellationTokenSource.CreateLinkedTokenSource(CancelToken,_internalCancel.Token).Token;

				var reader = new Mapper<IDocumentInfo, DocumentInputRecord>(
					documents,
					ReadInput,
					null,
					new ConcurrencyOptions
					{
						CancellationToken = cancel,
						MaxDegreeOfParallelism = MaxConcurrentReaders,
						OutputBufferCapacity = 10
					});

				tasks.Add(reader.BeginProcessing());

				var parser = new Mapper<DocumentInputRecord, IngestionRecord>(
					reader.Output,
					ParseDocument,
					null,
					new ConcurrencyOptions
					{
						CancellationToken = cancel,
						MaxDegreeOfParallelism = MaxConcurrentParsers,
						OutputBufferCapacity = 10
					});

				tasks.Add(parser.BeginProcessing());

				// The lambda copies each batch into a List for the inserter, and ReportError
				// receives this stage's errors.
				var partitioner = new Reducer<IngestionRecord, List<IngestionRecord>>(
					parser.Output,
					PartitionInput,
					x => new List<IngestionRecord>(x),
					ReportError,
					cancel,
					2);

				tasks.Add(partitioner.BeginProcessing());

				var inserter = new Iterator<List<IngestionRecord>>(
					partitioner.Output,
					InsertDocumentSet,
					HandleInsertError,
					new ConcurrencyOptions
					{
						CancellationToken = cancel,
						MaxDegreeOfParallelism = 2
					});

				tasks.Add(inserter.BeginProcessing());

				try
				{
					// Rechecks the license every 10 seconds, the first time 10 seconds in, while
					// the stages run. The timer is disposed as soon as WaitAll returns or throws.
					using (var timer = new Timer(x => // Checks license on a regular basis
					{
						AssertIsLicensed();
					}, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10)))
					{
						// WaitAll throws an AggregateException if any stage task faulted or was
						// cancelled.
						Task.WaitAll(tasks.ToArray());
					}
				}
				catch (AggregateException ex)
				{
					UnpackAggregateException(ex);
				}

				// Also catches cancellation that did not surface as an exception.
				if (tasks.Any(x => x.IsCanceled))
					IsCanceled = true;
			}
		}

		private void UnpackAggregateException(AggregateException ex)
		{
			// Recurses through nested AggregateExceptions. A cancellation only sets IsCanceled;
			// every other inner exception is reported, and rethrown if IngestionError has no
			// handler.
			foreach (var innerEx in ex.InnerExceptions)
			{
				if (innerEx is AggregateException)
					UnpackAggregateException((AggregateException)innerEx);
				else if (innerEx is OperationCanceledException)
					IsCanceled = true;
				else
					ReportError(innerEx);
			}
		}

		private bool HandleInsertError(List<IngestionRecord> records, Exception ex)
		{
			// A single failed insert batch cancels the shared token, so reading, parsing and
			// batching stop as well.
			_internalCancel.Cancel();
			return false;
		}

		private void AssertIsLicensed()
		{
			if (!Framework.LicenseKey.IsProcessingAllowed)
			{
				// Cancels the stages first, so they stop whatever becomes of the thrown exception.
				_internalCancel.Cancel();
				throw new LicenseException(typeof (IngestionEngine));
			}
		}

		private DocumentInputRecord ReadInput(IDocumentInfo input)
		{
			try
			{
				// Any exception raised while reading the document's properties is wrapped with the
				// load name, the DocId and the local time.
				return new DocumentInputRecord(input.DocId, input.ParentId, input.ConversationIndex, input.Text, input.FileHash);
			}
			catch (Exception ex)
			{
				throw new IngestionException(_loadName, "Error reading file: " + ex.Message, input.DocId, DateTime.Now, ex);
			}
		}

		private IngestionRecord ParseDocument(DocumentInputRecord input)
		{
			try
			{
				// The index is normalized first so the record keeps the cleaned value. The parsed
				// message's index is overwritten only when the message is non-null and the
				// normalized index is non-empty; otherwise the parser's value stands.
				var convIndex = NormalizeConversationIndex(input.ConversationIndex);
				Message message = _parser.Parse(input.DocId, input.Text);
				if (message != null && !String.IsNullOrEmpty(convIndex))
					message = message.SetValues(conversationIndex: convIndex);

				return new IngestionRecord(input.DocId, input.ParentId, convIndex, message, input.FileHash);
			}
			catch (Exception ex)
			{
				throw new IngestionException(_loadName, "Parse error: " + ex.Message, input.DocId, DateTime.Now, ex);
			}
		}

		private static readonly Regex HexRegex = new Regex(@"^[A-Fa-f0-9]+$", RegexOptions.Compiled);

		/// <summary>
		/// Returns upper-case hex or null. A hex string that passes the length rule is upper-cased
		/// as it is. Any other input is decoded as Base64 and its bytes are rendered as hex; 22
		/// bytes, for example, give 44 hex characters, which passes. Invalid Base64 throws
		/// FormatException, which is swallowed here, so unusable input yields null rather than a
		/// parse error.
		/// </summary>
		private static string NormalizeConversationIndex(string conversationIndex)
		{
			if (String.IsNullOrEmpty(conversationIndex))
				return null;

			try
			{
				// The conversation index could either be in HEX or in Base64. 
				// If it's in HEX, return it upper-cased.
				if (ConversationIndexIsValidHex(conversationIndex))
					return conversationIndex.ToUpperInvariant();
				
				// If it's not in HEX, try and convert it from base64 and check it again;
				// if it's anything else that can't be converted, return it as a null
				conversationIndex = ConvertFromBase64(conversationIndex);
				if (ConversationIndexIsValidHex(conversationIndex))
					return conversationIndex.ToUpperInvariant();
			}
			catch (Exception)
			{
			}

			return null;
		}

		private static string ConvertFromBase64(string conversationIndex)
		{
			return BitConverter.ToString(Convert.FromBase64String(conversationIndex)).Replace("-", "");
		}

		private static bool ConversationIndexIsValidHex(string conversationIndex)
		{
			// The length must be 44 plus a multiple of 10: 44, 54 and 64 pass, 50 fails. Only then
			// is the regex run.
			if (conversationIndex.Length < 44) return false;
			if ((conversationIndex.Length - 44) % 10 != 0) return false;
			return HexRegex.IsMatch(conversationIndex);
		}

		private IEnumerable<IEnumerable<IngestionRecord>> PartitionInput(IEnumerable<IngestionRecord> records)
		{
			// Batch uses InsertBatchSize, so each InsertDocumentSet call gets a group sized by
			// that setting, which defaults to 100.
			return records.Batch(InsertBatchSize);
		}

		/// <summary>
		/// Inserts one document at a time so a bad document does not stop the rest of its batch.
		/// IngestionExceptions, such as duplicates, are reported and swallowed; any other exception
		/// makes Handle throw a new AggregateException out of this method. Either way, the finally
		/// block raises DocumentsLoaded with only the successful DocIds, which may be an empty
		/// list.
		/// </summary>
		private void InsertDocumentSet(List<IngestionRecord> batch)
		{
			var insertedDocs = new List<string>();
			try
			{
				var errors = new List<Exception>();

				foreach (var doc in batch)
				{
					try
					{
						InsertDocument(doc);
						insertedDocs.Add(doc.DocId);
					}
					catch (Exception ex)
					{
						errors.Add(ex);
					}
				}

				if (errors.Any())
					throw new AggregateException(errors);
			}
			catch (AggregateException ex)
			{
				ex.Handle(x =>
					{
						if (x is IngestionException)
						{
							ReportError((IngestionException)x);
							return true;
						}

						return false;
					});
			}
			finally
			{
				RaiseDocumentsLoaded(insertedDocs);
			}
		}

		private void InsertDocument(IngestionRecord input)
		{
			try
			{
				_repository.InsertDocument(input.DocId, input.ParentId, _loadId, input.FileHash, input.Message);
			}
			catch (System.Data.SqlClient.SqlException e)
			{
				// Only a primary-key violation whose message names this DocId becomes a duplicate
				// error. Every other SqlException is rethrown unchanged.
				var error = SqlExceptionHelper.Interpret(e);
				if (error == SqlError.PrimaryKeyViolation)
				{
					if (e.Message.Contains(input.DocId))
						throw new IngestionException(_loadName, "Duplicate DocID detected", input.DocId, DateTime.Now, e);
				}

				throw;
			}
			finally
			{
				// Counts every attempt, failed or not, so LoadedDocumentCount reports attempted
				// inserts rather than successful ones.
				Interlocked.Increment(ref _loadedDocumentCount);
			}
		}

		private void RaiseDocumentsLoaded(List<string> insertedDocs)
		{
			// Copying to a local keeps the null check and the call on the same delegate if
			// handlers change on another thread.
			var handler = DocumentsLoaded;

			if (handler != null)
				handler(this, new EventArgs<IList<string>>(insertedDocs));
		}

		private void ReportError(IngestionException error)
		{
			// The error is counted before dispatch, so ErrorCount includes errors that are then
			// thrown for lack of a handler.
			Interlocked.Increment(ref _errorCount);

			var handler = IngestionError;

			if (handler != null)
				handler(this, new EventArgs<IngestionException>(error));
			else
				throw error;
		}

		private void ReportError(Exception exception)
		{
			// An exception that is not already an IngestionException is wrapped with a generic
			// message and a null DocId.
			var error = exception as IngestionException ??
			            new IngestionException(_loadName, "Error occurred during ingestion", null, DateTime.Now, exception);
			
			ReportError(error);
		}

		private void ThrowIfExecuted()
		{
			// Makes the instance single-use and freezes the tuning properties once IngestDocuments
			// starts.
			if (_executed)
				throw new InvalidOperationException("Operation cannot be performed after execution begins.");
		}
	}
}
