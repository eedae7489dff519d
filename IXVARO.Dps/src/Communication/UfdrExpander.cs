/*
 * Expands a UFDR phone-report file into one communication document per message, call or voicemail
 * record, plus child documents for each record's attachments. A top-level UFDR is first pre-parsed
 * into chunks; each chunk is either serialized to JSON and queued as its own document, or expanded
 * in place. A queued chunk document comes back through ExpandAll with that JSON in AdditionalData.
 * Chunk expansion streams records from a UfdrExtractor, numbers them with a 1-based CurrentOffset,
 * and gives each record a chunk\vmodelId\voffset locator so that ExpandSingle can rebuild that one
 * record later. Attachments are extracted, or replaced by a text placeholder when they are over
 * the size limit, and then run through the base class's identify, hash, metadata, content and
 * nested-expansion steps.
 */
using PriviDor.QuaroVik;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using PriviDor.QuaroVik.UfdrExtractorLibrary.Engine;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;
using IXVARO.EdaData.Communication;
using IXVARO.FileIdentification;
using IXVARO.Dps.ContainerProgress;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FileAccess = System.IO.FileAccess;
using FileStream = System.IO.FileStream;

namespace IXVARO.Dps.Communication
{
    /// <summary>
    /// Extracts the contents of UFDR files for processing.
    /// </summary>
    public class UfdrExpander : ExtractableNativesExpanderBase, IDisposable
    {
        //---------------------------------------------------------------------------------------------------
        #region private fields, constructors
        // Large cache folder name used for storing UFDR references and attachments during processing
        private const string UfdrSubFolder = "UFDR";
        // Appended to the attachment file names with messaging records to indicate the attachment did not load.
        public const string PlaceholderFileSuffix = " - placeholder.txt";
        // HTML identification used for validation checks.
        private FileTypeIdentificationResult htmlFileTypeResult;
        /// <summary>
        /// Byte limit for attachments, derived from UfdrExpanderOptions by SetExpanderOptions.
        /// ExpandAll and ExpandSingle both set it before any record is processed, because the size,
        /// hash and placeholder decisions all compare against it.
        /// </summary>
        private ulong MaxAttachmentSizeBytes { get; set; }

        public override Expanders ExpanderType => Expanders.UfdrExpander;

        /// <summary>
        /// The parent lister is handed to the base class; the parameterless constructor passes null
        /// instead.
        /// </summary>
        public UfdrExpander(ExpanderBase parentLister) : base(parentLister)
        {
        }

        public UfdrExpander() : base(null)
        {
        }

        /// <summary>
        /// The finalizer path calls Dispose(false), so only unmanaged cleanup would run here.
        /// </summary>
        ~UfdrExpander()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs the managed cleanup path and then suppresses the finalizer, so cleanup does not run
        /// a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        //---------------------------------------------------------------------------------------------------
        #region public, protected and private implementations

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            // Entry point for a whole UFDR. It picks one of two paths: with empty AdditionalData
            // this is the source file and gets split; with JSON in AdditionalData this is one
            // previously queued chunk.
            var path = parentDoc.FullPath;
            Log.Debug("UfdrExpander::ExpandAll - File: {0}", path);
            try
            {
                // add the Expander flag to the Applied processes
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                // make sure we're not a subitem
                if (parentDoc.Depth > 0)
                {
                    // add an exception and return, this will add a new dps document of size 0 with an exception
                    var msg = $"Error expanding '{path}'. UFDR files cannot be embedded in other containers. They must be top level sources to assign their own custodian and phone number.";
                    // The depth check runs before SetExpanderOptions and before any extractor is
                    // created, so an embedded UFDR yields only this exception and no children.
                    Log.Error(msg);
                    // create and add an exception
                    parentDoc.Exceptions.Add(new ParseException(FileCategory.Ufdr, SubProcessFlags.Expand, msg));
                    // return, we're done
                    return;
                }
                // set the expander options
                SetExpanderOptions();
                //process regular
                if (string.IsNullOrEmpty(parentDoc.AdditionalData))
                {
                    // When InventoryContainers is set, SplitUfdr has already queued one document
                    // per chunk, so nothing is expanded here. Otherwise every chunk is expanded
                    // sequentially in this process.
                    var results = SplitUfdr(parentDoc);
                    if (!InventoryContainers)
                        foreach (var ufdrChunkFile in results)
                        {
                            ProcessChunk(parentDoc, ufdrChunkFile);
                            // StartAtOffset only applies to the first chunk expanded. Resetting it
                            // to 0 makes each later chunk start at its own UfdrItemStart instead
                            // of at the resume offset.
                            StartAtOffset = 0;
                        }
                }
                // process chunk
                else
                {
                    // AdditionalData holds the CellebriteChunkFile that SplitUfdr serialized with
                    // the same Newtonsoft serializer, so the round trip restores the chunk name,
                    // item range and file path.
                    var ufdrChunkFile =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<CellebriteChunkFile>(
                            parentDoc.AdditionalData);
                    ProcessChunk(parentDoc, ufdrChunkFile);
                }
            }
            finally // no catches. the only exceptions we could encounter are mis-configured classes or a lame orchestrator calling us (will percolate down to the Dispatcher's try/catch block)
            {
                // Errors are not caught here; they propagate to the caller after this end marker
                // is logged.
                Log.Debug("UfdrExpander::ExpandAll END");
            }
        }

        /// <summary>
        /// The progress tracker must be created before expansion starts. It reads StartAtOffset,
        /// which ExpandUfdrChunk then overwrites.
        /// </summary>
        private void ProcessChunk(DpsDocument parentDoc, CellebriteChunkFile ufdrChunkFile)
        {
            // This call is reached only from ExpandAll after the depth check, so parentDoc is
            // always top level here.
            InitializeProgressTracker(parentDoc, ufdrChunkFile);
            ExpandUfdrChunk(parentDoc, ufdrChunkFile);
        }

        /// <summary>
        /// The total is the chunk's ItemCount. The completed count is seeded with StartAtOffset, so
        /// a resumed run does not show already-processed records as pending.
        /// </summary>
        private void InitializeProgressTracker(DpsDocument parentDoc, CellebriteChunkFile chunk)
        {
            if (parentDoc.Depth == 0) //only set if top doc
            {
                // The cast in the next statement relies on this object being a
                // ContainerCountProgress; CreateAndProcessRecord makes the same cast when it
                // counts completed records.
                parentDoc.ContainerProgress =
                    new ContainerCountProgress(parentDoc.Size, (int) chunk.Chunk.ItemCount);
                ((ContainerCountProgress) parentDoc.ContainerProgress).NumDocsCompletedPreviously =
                    StartAtOffset;
            }
        }

        /// <summary>
        /// Rebuilds one record from its locator. CreateAndProcessRecord writes the locator as chunk
        /// name, model id and offset separated by vertical tabs.
        /// </summary>
        public override DpsDocument ExpandSingle(DpsDocument parentDoc, byte[] parentBuffer,
            UriPoint targetUri)
        {
            // Any failure is logged, added to parentDoc's exceptions and rethrown. A
            // ListingException is caught first so that it is not wrapped a second time.
            try
            {
                // asserts
                var splits = targetUri.Locator.Split('\v');
                // A locator with more or fewer than two \v separators cannot be split into the
                // three parts, so it is rejected. For example, "chunk3\vabc\v17" gives chunk
                // "chunk3", model "abc" and offset 17.
                if (splits.Length != 3)
                    throw new ListingException(
                        ExpanderType,
                        $"Error expanding record. Invalid locator: {targetUri.Locator}, Path: {parentDoc.FullPath}");
                string chunkName = splits[0];
                string modelId = splits[1];
                // CurrentOffset is restored from the locator so that the rebuilt document gets the
                // same offset and locator as the original expansion did.
                CurrentOffset = int.Parse(splits[2]);
                // This also sets MaxAttachmentSizeBytes, which CreateAndProcessRecord relies on
                // for sizing and placeholders.
                SetExpanderOptions();
                // expand
                var ufdrOptions = GetUfdrExtractorOptions(parentDoc, chunkName);
                // The first argument is false here, as in ExpandUfdrChunk; only SplitUfdr passes
                // true, for its pre-parse pass.
                using var extractor = new UfdrExtractor(false, parentDoc.FullPath, ufdrOptions);
                var valueTuple = extractor.GetRecord(modelId, CancellationToken.None);
                ICellebriteModelIdentifier record;
                // A null result means the extractor did not return the model id. A null document
                // means record creation itself failed before a document existed.
                if (valueTuple == null)
                    throw new ListingException(
                        ExpanderType,
                        $"Error expanding record {targetUri.Locator}, Chunk: {chunkName}, Path: {parentDoc.FullPath}");
                record = valueTuple;
                DpsCommunication doc = CreateAndProcessRecord(parentDoc, record, ufdrOptions.GetChunk(null));
                if (doc == null)
                    throw new ListingException(
                        ExpanderType,
                        $"Error expanding record {targetUri.Locator}, Chunk: {chunkName}, Path: {parentDoc.FullPath}");
                // IsReanalyzedDoc is set before the document is returned to the caller.
                doc.IsReanalyzedDoc = true;
                return doc;
            }
            catch (ListingException myEx)
            {
                Log.Error(myEx.ToLogMessage());
                parentDoc.Exceptions.Add(myEx);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToLogMessage());
                parentDoc.Exceptions.Add(new ListingException(ExpanderType,
                    $"Error expanding record {targetUri.Locator}, Path: {parentDoc.FullPath}", ex));
                throw;
            }
        }

        /// <summary>
        /// Writes one attachment's native bytes to the navigator's output file. Record documents
        /// have no native file, which is why an end point is rejected.
        /// </summary>
        public override void ExtractFile(string parentFilePath, byte[] parentBuffer, UriNavigator navigator)
        {
            // assert: parentFilePath is a ufdr, or this wouldn't be called

            if (navigator.IsEndPoint)
                throw new NotSupportedException(
                    $"UFDR record files cannot be extracted because they do not have a native file available.");
            // Advances from the record point to the attachment point below it. That point's
            // Locator is the attachment Index that ExpandRecord stored.
            navigator.CurrentPointIndex++;
            using UfdrFile fileUnderInspection = new UfdrFile();
            // A failure to open the UFDR is rethrown as an ExtractionException that names the
            // point being extracted.
            try
            {
                fileUnderInspection.Initialize(parentFilePath, "");
            }
            catch (Exception ex)
            {
                string message =
                    $"File extraction failed for {navigator.CurrentPoint.CompositeName}, Message: {ex.Message}";
                Log.Error($"{message}{Environment.NewLine}{ex.ToLogMessage()}");
                throw new ExtractionException(message, ex);
            }

            // Convert.ToInt32 throws on a non-numeric locator before the range check runs. A
            // negative index is reported as file not found.
            int index = Convert.ToInt32(navigator.CurrentPoint.Locator);
            if (index < 0)
            {
                string message =
                    $"File extraction failed for {navigator.CurrentPoint.CompositeName}, Message: File not found";
                Log.Error(message);
                throw new ExtractionException(message);
            }

            try
            {
                // FileMode.Create overwrites an existing output file. The stream is closed when
                // ExtractIndex returns, including when it throws.
                using (var outputStream = new FileStream(navigator.CurrentPoint.OutputFile, FileMode.Create))
                    fileUnderInspection.ExtractIndex(index, outputStream);
            }
            catch (Exception ex)
            {
                string message =
                    $"File extraction failed for {navigator.CurrentPoint.CompositeName}, Message: {ex.Message}";
                Log.Error($"{message}{Environment.NewLine}{ex.ToLogMessage()}");
                throw new ExtractionException(message, ex);
            }
        }

        /// <summary>
        /// Converts the configured megabyte limit to bytes. For example, 25 MB becomes 25 * 1048576
        /// = 26,214,400 bytes. A negative setting is cast from -1L and becomes ulong.MaxValue, so
        /// no attachment is over the limit.
        /// </summary>
        private void SetExpanderOptions()
        {
            // override these settings because they are not configurable options
            MaxAttachmentSizeBytes = (ulong) (UfdrExpanderOptions.MaxAttachmentSizeMB < 0
                ? -1L
                : UfdrExpanderOptions.MaxAttachmentSizeMB * 1048576L);
            ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk = true; //set default to true for UFDRs only
        }

        /// <summary>
        /// Splits the UFDR into chunks for multi-agent processing, and then immediately into a collection of ufdrChunkFiles to validate that each chunk's xml was parsed successfully
        /// </summary>
        /// <param name="parentDoc"></param>
        private ICollection<CellebriteChunkFile> SplitUfdr(DpsDocument parentDoc)
        {
            // Pre-parses report.xml into chunks. It returns an empty collection, and not an
            // exception, when the pre-parse is cancelled or fails.
            Log.Info("Splitting UFDR into chunks for multi-agent processing.");
            // resetFolders is true only on this split pass; the per-chunk and single-record passes
            // reuse the folders it prepared.
            var ufdrOptions = GetUfdrExtractorOptions(parentDoc, "", true);
            UfdrExtractor ufdrExtractor = null;
            var ufdrPath = parentDoc.FullPath;
            try
            {
                using var tokenSource = new CancellationTokenSource();
                ufdrExtractor = new UfdrExtractor(true, parentDoc.FullPath, ufdrOptions);
                // This task is not awaited. It pulses every five seconds while PreParse blocks,
                // and cancels the token if the expander's Cancelled flag is raised.
                PollForCancellationAsync(tokenSource);
                var ufdrChunkFiles = ufdrExtractor.PreParse(tokenSource.Token).GetAwaiter().GetResult();
                // Cancelling after PreParse returns makes the polling loop stop at its next check.
                tokenSource.Cancel();
                if (InventoryContainers)
                {
                    // Each chunk becomes its own queued document, carrying the chunk as JSON,
                    // which ExpandAll later deserializes from AdditionalData.
                    foreach (var ufdrChunkFile in ufdrChunkFiles)
                    {
                        var chunkJson =
                            Newtonsoft.Json.JsonConvert.SerializeObject(ufdrChunkFile);
                        DpsDocFromUfdrChunk(parentDoc, chunkJson);
                    }

                    Log.Info($"{ufdrChunkFiles.Count} UFDR chunks queued for multi-agent processing.");
                }

                return ufdrChunkFiles;
            }
            catch (OperationCanceledException)
            {
                Log.Info($"Splitting UFDR into chunks was cancelled.");
                return Array.Empty<CellebriteChunkFile>();
            }
            catch (Exception ex)
            {
                // The failure is recorded on the parent document so that the source shows the
                // error even though no chunks come back.
                var errorMessage = $"Error splitting UFDR '{ufdrPath}' into chunks. report.xml file may be invalid.";
                Log.Error($"{errorMessage}{Environment.NewLine}{ex.ToLogMessage()}");
                parentDoc.Exceptions.Add(new ParseException(FileCategory.Ufdr, SubProcessFlags.Expand,
                    errorMessage, ex));
                return Array.Empty<CellebriteChunkFile>();
            }
            finally
            {
                // The extractor is closed on every path, including cancellation and error.
                ufdrExtractor?.Close();
            }
        }

        /// <summary>
        /// Streams and processes every record in one chunk. The chunk is fully processed unless it
        /// is cancelled or an exception stops it; either way the extractor is closed and final
        /// progress is shown.
        /// </summary>
        private void ExpandUfdrChunk(DpsDocument parentDoc, CellebriteChunkFile cellebriteChunk)
        {
            // Offsets in this message are 1-based. For example, UfdrItemStart 500 with ItemCount
            // 250 logs [501 - 750].
            Log.Info(
                $"Expanding UFDR chunk name: {cellebriteChunk.Name}, record count: {cellebriteChunk.Chunk.ItemCount}, offsets: [{cellebriteChunk.Chunk.UfdrItemStart + 1} - {cellebriteChunk.Chunk.UfdrItemStart + cellebriteChunk.Chunk.ItemCount}], path: {cellebriteChunk.FilePath}");
            var ufdrOptions = GetUfdrExtractorOptions(parentDoc, cellebriteChunk.Name, false);
            UfdrExtractor ufdrExtractor = null;
            try
            {
                // A positive StartAtOffset is a 1-based resume position and is turned into a
                // 0-based start. Otherwise the chunk's own start is used. For example,
                // StartAtOffset 520 gives startPos 519.
                int startPos = StartAtOffset > 0
                    ? StartAtOffset - 1
                    : (int) cellebriteChunk.Chunk.UfdrItemStart;
                using var tokenSource = new CancellationTokenSource();
                ufdrExtractor = new UfdrExtractor(false, parentDoc.FullPath, ufdrOptions);
                // After this, StartAtOffset stays one above startPos. CurrentOffset starts at
                // startPos and is incremented before each record, so with startPos 519 the first
                // record gets offset 520.
                StartAtOffset = startPos + 1;
                CurrentOffset = startPos;
                foreach (var record in ufdrExtractor.GetRecords(cellebriteChunk, tokenSource.Token,
                    (ulong) startPos))
                {
                    // The increment comes before CreateAndProcessRecord, because that method
                    // stores CurrentOffset in the record's document and locator.
                    CurrentOffset++;
                    CreateAndProcessRecord(parentDoc, record, cellebriteChunk);
                    ShowProgress(false);
                    // Cancellation is checked after each record, so the record in progress is
                    // always completed first.
                    if (Cancelled)
                    {
                        tokenSource.Cancel();
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info($"UFDR chunk expansion was cancelled.");
            }
            catch (Exception ex)
            {
                // An error ends the rest of this chunk. It is recorded on the parent document, and
                // records already created keep their documents.
                var errorMessage =
                    $"Error expanding UFDR chunk '{cellebriteChunk.Name}'. report.xml file may be invalid.";
                Log.Error($"{errorMessage}{Environment.NewLine}{ex.ToLogMessage()}");
                parentDoc.Exceptions.Add(new ParseException(FileCategory.Ufdr, SubProcessFlags.Expand,
                    errorMessage, ex));
            }
            finally
            {
                ufdrExtractor?.Close();
                // Runs after the extractor is closed, on every path, to report the chunk's final
                // progress.
                ShowProgress(true);
            }
        }

        /// <summary>
        /// Creates the communication document for one record and fills it in. It returns the
        /// document, or null when creation itself threw. The parent's completed count is
        /// incremented on the normal path and after a caught error.
        /// </summary>
        private DpsCommunication CreateAndProcessRecord(DpsDocument parentDoc, ICellebriteModelIdentifier record, CellebriteChunkFile chunk)
        {
            Log.Debug("Processing record Id: {0}, Communication Type: {1}, Offset:{2}", record.ModelId,
                record.ModelCommunicationType, CurrentOffset);
            DpsCommunication doc = null;
            try
            {
                var title = GetFileTitle(record);
                // The locator packs chunk name, model id and the current offset with \v
                // separators, in the form that ExpandSingle splits.
                doc = parentDoc.NewCommunicationItem(title, "", CurrentOffset,
                    $"{chunk.Name}\v{record.ModelId}\v{CurrentOffset}",
                    GetRecordSize(record));
                // The document is announced through OnPulse and DocumentExpanded before its
                // metadata and content are filled in.
                OnPulse(doc);
                DocumentExpanded(doc);
                // An ErrorModel marks a record the extractor could not read. It gets a listing
                // exception and an early return, and skips metadata, content and attachments.
                if (record is ErrorModel errorModel)
                {
                    var errorMessage =
                        $"Error processing record Id: {record.ModelId}, Offset: {CurrentOffset}, Type: {record.ModelCommunicationType}, Chunk: {chunk.Name}, Path: {doc?.FullPath}.";
                    Log.Error($"{errorMessage}{errorModel.Exception?.ToLogMessage() ?? string.Empty}");
                    doc?.Exceptions.Add(new ListingException(ExpanderType, errorMessage));
                    return doc;
                }

                ProcessRecord(doc, record, chunk);
            }
            catch (Exception exception)
            {
                // If NewCommunicationItem threw, doc is still null, so the error is only logged
                // and not attached to any document.
                var errorMessage =
                    $"Error processing record Id: {record.ModelId}, Type: {record.ModelCommunicationType}, Chunk: {chunk.Name}, Path: {doc?.FullPath}.";
                Log.Error($"{errorMessage}{Environment.NewLine}{exception.ToLogMessage()}");
                doc?.Exceptions.Add(new ListingException(ExpanderType, errorMessage));
            }

            if (parentDoc.ContainerProgress != null)
            {
                var containerProgress = (ContainerCountProgress) parentDoc.ContainerProgress;
                containerProgress.NumDocsCompleted++;
            }

            return doc;
        }

        /// <summary>
        /// Looked up once per expander instance and cached, because every record document is given
        /// the same HTML file type.
        /// </summary>
        private FileTypeIdentificationResult HtmlFileTypeResult
        {
            get
            {
                return htmlFileTypeResult ??
                       (htmlFileTypeResult = FileIdentityProvider.IdentifyFileType(WellKnownFileType.HyperTextMarkupLanguage));
            }
        }

        /// <summary>
        /// All records are marked as identified and typed as HTML. Only messages, calls and
        /// voicemails get metadata, content and attachment processing; any other model type stops
        /// after typing.
        /// </summary>
        private void ProcessRecord(DpsCommunication doc, ICellebriteModelIdentifier record, CellebriteChunkFile chunk)
        {
            // some aspects of processing are for all record types
            doc.AppliedProcesses |= SubProcessFlags.Identify;
            doc.FileType = HtmlFileTypeResult.FileType;
            doc.FileTypeDesc = HtmlFileTypeResult.FileTypeDescription;
            doc.MimeType = HtmlFileTypeResult.MimeType;

            switch (record)
            {
                case InstantMessageModel msg:
                    ProcessMessage(doc, msg, chunk);
                    break;

                case CallModel call:
                    ProcessCall(doc, call, chunk);
                    break;

                case VoiceMailModel vm:
                    ProcessVoiceMail(doc, vm, chunk);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Messages add recipients, status and attachment hashes to the shared metadata, and then
        /// pass their body and attachments on.
        /// </summary>
        private void ProcessMessage(DpsCommunication doc, InstantMessageModel msg, CellebriteChunkFile chunk)
        {
            PopulateMetadata(doc, chunk, msg.ModelId, msg.ModelCommunicationType, msg.PartyFrom, msg.Source,
                msg.CellebriteDateTimeStamp, msg.DeletedState, () =>
                {
                    // Recipients are joined with ';'. For example, identifiers 111 and 222 give
                    // "111;222", and ContactTo gives "Ann <111>;Bob <222>".
                    doc.To = string.Join(";", msg.PartyTo.Select(p => p.Identifier));
                    doc.ContactTo = string.Join(";", msg.PartyTo.Select(p => $"{p.Name} <{p.Identifier}>"));
                    doc.Status = msg.Status;
                    // Only attachments within the byte limit contribute hashes. Larger ones are
                    // stored as placeholder text by ExpandRecord, so their original hash does not
                    // describe any stored child.
                    doc.AttachmentHashes.AddRange(msg.Attachments.Where(a => a.Size <= MaxAttachmentSizeBytes)
                        .Select(a => a.IdentityHash));
                });
            SetContent(doc, msg.Body);
            SubProcessRecord(doc, msg.Attachments);
        }

        /// <summary>
        /// A voicemail has no body. Its recording, if present, is treated as its only attachment.
        /// </summary>
        private void ProcessVoiceMail(DpsCommunication doc, VoiceMailModel vm, CellebriteChunkFile chunk)
        {
            PopulateMetadata(doc, chunk, vm.ModelId, vm.ModelCommunicationType, vm.PartyFrom, vm.Source,
                vm.CellebriteDateTimeStamp, vm.DeletedState, () =>
                {
                    doc.CallDuration = vm.Duration;
                    // The recording hash is added only when the recording is within the byte
                    // limit, matching the placeholder rule in ExpandRecord.
                    if (vm.Recording != null && vm.Recording.Size <= MaxAttachmentSizeBytes)
                        doc.AttachmentHashes.Add(vm.Recording.IdentityHash);
                });
            SetContent(doc, string.Empty);
            // A null list makes SubProcessRecord skip attachment expansion.
            var attachments = vm.Recording == null ? null : new List<AttachmentModel> {vm.Recording};
            SubProcessRecord(doc, attachments);
        }

        /// <summary>
        /// Calls have neither body nor attachments, so only metadata and the optional hash step
        /// apply.
        /// </summary>
        private void ProcessCall(DpsCommunication doc, CallModel call, CellebriteChunkFile chunk)
        {
            PopulateMetadata(doc, chunk, call.ModelId, call.ModelCommunicationType, call.PartyFrom, call.Source,
                call.CellebriteDateTimeStamp, call.DeletedState, () =>
                {
                    doc.To = string.Join(";", call.PartyTo.Select(p => p.Identifier));
                    doc.ContactTo = string.Join(";", call.PartyTo.Select(p => $"{p.Name} <{p.Identifier}>"));
                    doc.Status = call.Status;
                    doc.CallDuration = call.Duration;
                });
            SetContent(doc, string.Empty);
            SubProcessRecord(doc, null);
        }

        /// <summary>
        /// Fills the fields common to all record types and then runs the type-specific callback. A
        /// failure at any step skips the remaining fields, including the callback, and adds a
        /// MetadataExtractionException. Content and attachments are still processed afterwards.
        /// </summary>
        private void PopulateMetadata(DpsCommunication doc, CellebriteChunkFile chunk, string modelId, string modelCommunicationType,
            PartyModel from, string source, CellebriteDateTime dateTimeStamp, bool deletedState, Action additionalMetadata)
        {
            try
            {
                doc.AppliedProcesses |= SubProcessFlags.Meta;
                doc.EntryId = modelId;
                // The parse ignores case. A type name with no matching CommunicationType member
                // throws, which ends metadata for this record.
                doc.CommunicationType = (CommunicationType)
                    Enum.Parse(typeof(CommunicationType), modelCommunicationType, true);
                doc.Imei = chunk.Imei;
                doc.Application = source;
                // Sender fields are set only when an identifier exists; an empty or null sender
                // leaves From and ContactFrom unset.
                if (!string.IsNullOrEmpty(from?.Identifier))
                {
                    doc.From = from.Identifier;
                    doc.ContactFrom = $"{from.Name} <{from.Identifier}>";
                }
                doc.DateSent = dateTimeStamp.GetUtcDateTime();
                // The sent time is used for both dates passed to UpdateDates, with UFDR as the
                // date source.
                doc.UpdateDates(doc.DateSent, doc.DateSent, DocDateSource.Ufdr);
                doc.Deleted = deletedState;
                additionalMetadata?.Invoke();
            }
            catch (Exception exception)
            {
                Log.Error(
                    $"Failed to retrieve all metadata for record Id: {modelId}, path: {doc.FullPath}{Environment.NewLine}{exception.ToLogMessage()}");
                doc.Exceptions.Add(new MetadataExtractionException("Failed to retrieve all metadata for the record",
                    exception));
            }
        }

        private void SetContent(DpsCommunication doc, string content)
        {
            doc.AppliedProcesses |= SubProcessFlags.Content;
            doc.Content = content ?? string.Empty;
            // A null body is stored as empty content. Callers pass string.Empty for calls and voicemails,
            // and an empty body leaves HasValidContent false.
            doc.ContentSize = doc.Content.Length;
            doc.HasValidContent = doc.ContentSize > 0;
        }

        /// <summary>
        /// The record's own hash step runs only when hashing is a listing step and
        /// AnalysisPerformsAllHashing is set. Attachments are expanded only when the list is
        /// non-null and non-empty.
        /// </summary>
        private void SubProcessRecord(DpsCommunication doc, List<AttachmentModel> attachments)
        {
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Hash) && AnalysisPerformsAllHashing)
                HashCommunicationItem(doc);
            if (!attachments.IsNullOrEmpty()) ExpandRecord(doc, attachments);
        }

        /// <summary>
        /// The size is an estimate built from text lengths plus attachment sizes. Model types not
        /// matched below count as 0.
        /// </summary>
        private long GetRecordSize(ICellebriteModelIdentifier record)
        {
            return record switch
            {
                InstantMessageModel msg => CalculateInstantMessageSize(msg),
                CallModel call => CalculateCallSize(call),
                VoiceMailModel vm => CalculateVoiceMailSize(vm),
                _ => 0
            };
        }

        /// <summary>
        /// For example, subject "Hi" (2), body "Hello" (5), sender "555" (3), two 3-character
        /// recipients (6) and one 1000-byte attachment within the limit give 1016. Attachments over
        /// the limit are left out.
        /// </summary>
        private long CalculateInstantMessageSize(InstantMessageModel msg) => GetStringLength(msg.Subject)
                                                                             + GetStringLength(msg.Body)
                                                                             + GetIdentifierLength(msg.PartyFrom)
                                                                             + GetIdentifiersLength(msg.PartyTo)
                                                                             + msg.Attachments
                                                                                 .Where(att =>
                                                                                     att.Size <= MaxAttachmentSizeBytes)
                                                                                 .Sum(att => (long) att.Size);

        private long CalculateCallSize(CallModel call) => GetStringLength(call.CallType)
                                                          + GetStringLength(call.Duration)
                                                          + GetIdentifierLength(call.PartyFrom)
                                                          + GetIdentifiersLength(call.PartyTo);

        /// <summary>
        /// The recording size counts in full when a recording is present.
        /// </summary>
        private long CalculateVoiceMailSize(VoiceMailModel vm) => GetStringLength(vm.Name)
                                                                  + GetStringLength(vm.Duration)
                                                                  + GetIdentifierLength(vm.PartyFrom)
                                                                  + (long) (vm.Recording?.Size ?? 0);

        private long GetStringLength(string value) => value?.Length ?? 0;

        /// <summary>
        /// A null party or identifier counts as 0, and so does a null party list in
        /// GetIdentifiersLength.
        /// </summary>
        private long GetIdentifierLength(PartyModel party) => party?.Identifier?.Length ?? 0;

        private long GetIdentifiersLength(IEnumerable<PartyModel> parties) =>
            parties?.Sum(p => p.Identifier?.Length ?? 0) ?? 0;

        /// <summary>
        /// For example, type "Chat" with model id "abc" gives "Chat_abc.html".
        /// </summary>
        private string
            GetFileTitle(ICellebriteModelIdentifier record) =>
            record.ModelCommunicationType + "_" + record.ModelId + ".html";

        /// <summary>
        /// Builds extractor options for one pass: a per-source extraction folder under the case
        /// directory, a per-source reference cache under the temp directory, the phone owners, the
        /// enabled record filters and the records-per-chunk count.
        /// </summary>
        private UfdrOptions GetUfdrExtractorOptions(DpsDocument parentDoc, string chunkName = "",
            bool resetFolders = false)
        {
            string sourceExtractionFolder =
                GetUfdrCacheFolder(UfdrExpanderOptions.SourcesCaseDirectory, parentDoc.SourceId);
            string ufdrReferenceCacheFolder =
                Path.Combine(TempDirectory, UfdrSubFolder, parentDoc.SourceId.ToString());
            List<PartyModel> phoneOwners = new List<PartyModel>();
            // Each configured phone number becomes an owner party named after the document's
            // custodian.
            foreach (var user in parentDoc.UfdrPhoneNumbers)
            {
                phoneOwners.Add(new PartyModel()
                {
                    Name = parentDoc.Custodian,
                    Identifier = user,
                    IsPhoneOwner = true
                });
            }
            // Each enabled import option ORs its own bits into the filter. With all three options
            // off the value is 0.
            var parsingFilters = (ParsingFilters) ((UfdrExpanderOptions.ImportChats ? 0x12 : 0) |
                                                   (UfdrExpanderOptions.ImportCallLogs ? 1 : 0) |
                                                   (UfdrExpanderOptions.ImportVoiceMails ? 0x40 : 0));
            return new UfdrOptions(
                new UfdrFileSystem(sourceExtractionFolder, ufdrReferenceCacheFolder, chunkName, resetFolders),
                UfdrExpanderOptions.TimeZone, phoneOwners, null, null, parsingFilters,
                false, null,
                (ulong) UfdrExpanderOptions.UfdrRecordsPerChunk,
                true);
        }

        /// <summary>
        /// For example, a case directory D and source 42 give D/UFDR/42. It is public and static,
        /// so the folder can be computed without an expander instance.
        /// </summary>
        public static string GetUfdrCacheFolder(string sourcesCaseDirectory, int sourceId) =>
            Path.Combine(sourcesCaseDirectory, UfdrSubFolder, sourceId.ToString());

        /// <summary>
        /// Pulses every five seconds while a long, blocking step runs. The loop ends when the
        /// expander is cancelled or the caller cancels the token, and only the first case cancels
        /// the token from here.
        /// </summary>
        private async Task PollForCancellationAsync(CancellationTokenSource cts)
        {
            while (!Cancelled && !cts.Token.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                OnPulse();
            }

            if (Cancelled) cts.Cancel();
        }

        /// <summary>
        /// Called by the dispose methods to do the actual work of disposing this objects resources.
        /// This method doesn't do anything in our class hierarchy but MUST be overridden by the sub-classes
        /// to release IDisposable resources like COM objects and File handles and other IDisposable objects.
        /// </summary>
        /// <param name="disposing">if true then called by the public Dispose method, otherwise by the watchdog destructor</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Creates a child document for each attachment. Any exception stops the remaining
        /// attachments of this record and is recorded on the record's document.
        /// </summary>
        private void ExpandRecord(DpsCommunication parentDoc, List<AttachmentModel> attachments)
        {
            try
            {
                parentDoc.AppliedProcesses |= SubProcessFlags.Expand;
                foreach (var attachment in attachments)
                {
                    // The stored file name is used when it is non-empty; otherwise the original
                    // file name is used.
                    var fileName = GetStringLength(attachment.FileName) > 0 ? attachment.FileName : attachment.OriginalFileName;
                    var size = attachment.Size;
                    var packedSize = attachment.PackedSize;
                    string placeholderAttachmentContents = null;
                    // An oversized attachment is replaced by a text file. Its name gets the
                    // placeholder suffix and both sizes become the text's length. For example, a
                    // 40 MB file against a 25 MB limit is stored as "name - placeholder.txt".
                    if (size > MaxAttachmentSizeBytes)
                    {
                        fileName += PlaceholderFileSuffix;
                        placeholderAttachmentContents =
                            $"Placeholder for Attachment #{attachment.AttachmentNumber}: {attachment.FileName}\r\n" +
                            $"\r\nComment: This file was not loaded, file size ({((double) attachment.Size / 1048576):N2} MB) exceeds the configured limit of {((double) MaxAttachmentSizeBytes / 1048576):N2} MB.";
                        packedSize = (ulong) placeholderAttachmentContents.Length;
                        size = (ulong) placeholderAttachmentContents.Length;
                        Log.Info("Creating {0}", placeholderAttachmentContents);
                    }

                    // Only the directory part of the archive path is used as the container path;
                    // an empty archive path gives an empty container path.
                    var containerPath = GetStringLength(attachment.ArchivePath) > 0
                        ? attachment.ArchivePath.GetDirectoryNameSafe()
                        : string.Empty;
                    // The attachment Index, as a string, is the locator that ExtractFile later
                    // converts back with Convert.ToInt32.
                    var subDoc = parentDoc.NewCommunicationAttachment(fileName, containerPath,
                        attachment.AttachmentNumber, attachment.Index.ToString(),
                        (long) packedSize, (long) size, attachment.LastWriteTime);

                    byte[] docBuffer;
                    // When the attachment could not be read from the archive, the child is still
                    // reported through DocumentExpanded, but it gets no stream, no buffer and no
                    // further processing.
                    if (attachment.ArchiveStatus != UfdrResponse.Success)
                    {
                        var message = $"Error extracting attachment: {subDoc.FullPath}, Message: {attachment.ArchiveStatus}";
                        if(attachment.ArchiveException != null) message += Environment.NewLine + attachment.ArchiveException.ToLogMessage();
                        Log.Error(message);
                        parentDoc.Exceptions.Add(new ListingException(ExpanderType, message, attachment.ArchiveException));
                        DocumentExpanded(subDoc);
                    }
                    else
                    {
                        // The stream is a file on disk when an extraction path is available, and a
                        // memory stream otherwise.
                        using (Stream outputStream = GetOutputStreamForExpansion(subDoc))
                        {
                            if (placeholderAttachmentContents == null)
                            {
                                attachment.Extract(outputStream);
                            }
                            else
                            {
                                // leaveOpen is true so the outer using still owns the stream. The
                                // writer is disposed, and therefore flushed, at the end of this
                                // block, before DocumentExpanded runs and before the buffer is
                                // read.
                                using var outputWriter = new StreamWriter(outputStream, Encoding.UTF8, 1024, true);
                                outputWriter.Write(placeholderAttachmentContents);
                            }

                            DocumentExpanded(subDoc);
                            // A buffer exists only for memory streams. When the attachment went to
                            // disk, docBuffer is null and later steps work without a buffer.
                            docBuffer = (outputStream as MemoryStream)?.ToArray();
                        }

                        ProcessAttachment(subDoc, attachment, docBuffer);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(
                    $"Error listing attachments of record Id: {parentDoc.EntryId}, Type: {parentDoc.CommunicationType}, Path: {parentDoc.FullPath} {Environment.NewLine}{ex.ToLogMessage()}");
                parentDoc.Exceptions.Add(new ListingException(ExpanderType, ex.Message, ex));
            }
        }

        /// <summary>
        /// Writing to disk also records the path on the document. FileMode.CreateNew throws if the
        /// file already exists, and that exception ends ExpandRecord's attachment loop.
        /// </summary>
        private Stream GetOutputStreamForExpansion(DpsDocument doc)
        {
            var extractionPath = GetExtractionPath(doc);
            if(!string.IsNullOrEmpty(extractionPath))
            {
                doc.ExtractedNativeFilePath = extractionPath;
                return new System.IO.FileStream(extractionPath, System.IO.FileMode.CreateNew);
            }
            return new System.IO.MemoryStream();
        }

        /// <summary>
        /// Runs the configured listing steps on one attachment in order: identify, hash, metadata
        /// (with decryption), cache staging, content, then nested expansion.
        /// </summary>
        private void ProcessAttachment(DpsDocument doc, AttachmentModel attachment, byte[] docBuffer = null)
        {
            Log.Debug("... Processing attachment {0}, Id: {1}, File: {2}", attachment.AttachmentNumber,
                attachment.ModelId, doc.FullPath);

            // Identification is skipped when it was already applied, so a child that was typed
            // earlier is not typed twice.
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Identify) &&
                !doc.AppliedProcesses.HasFlag(SubProcessFlags.Identify))
                IdentifyFiletype(doc, docBuffer);
            // Email-category files are hashed here only when AnalysisPerformsAllHashing is set.
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Hash))
                if (!doc.FileCat.IsEmail() || AnalysisPerformsAllHashing)
                    HashDocument(doc, docBuffer);
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Meta))
            {
                ExtractMetadata(doc, docBuffer);
                // After decryption, metadata is extracted a second time from the decrypted buffer,
                // which Decrypt may replace through ref.
                if (doc.IsEncrypted.GetValueOrDefault())
                {
                    Decrypt(doc, ref docBuffer);
                    ExtractMetadata(doc, docBuffer);
                }
            }
            else if (IsEncrypted(doc, docBuffer))
                Decrypt(doc, ref docBuffer);

            // Staging runs before content extraction, on the possibly decrypted buffer.
            StageContainerForCaching(doc, docBuffer);
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Content) &&
                IsEligibleForContentExtraction(doc, docBuffer))
                ExtractContent(doc, docBuffer, doc.FileCat.IsEmail());
            if (IsExpandable(doc))
            {
                var childExpander = CreateSubExpander(doc);
                // An expander that cannot take a buffer gets it through PutBuffer instead, and
                // null is passed to ExpandAll.
                if (!childExpander.SupportsBufferedInput && docBuffer != null) //expander cannot use a buffer
                {
                    PutBuffer(doc, docBuffer);
                    docBuffer = null;
                }

                childExpander.ExpandAll(doc, docBuffer);
                // The child expander is disposed after its ExpandAll returns, if it is disposable.
                childExpander.DisposeIfDisposable();
            }
        }
        #endregion
    }
}
