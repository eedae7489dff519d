/*
 * Turns a UFDR archive into pre-parsed chunk files and then reads records back out of one chunk at
 * a time. PreParse extracts report.xml and splits it with CellebriteXmlFile. It stamps each chunk
 * with the IMEI and time zone found in the report metadata, then writes the chunk list and the
 * options as JSON. If the chunk list file already exists, the chunks are loaded from it and
 * report.xml is not extracted again. Before reading, one chunk is selected: InitializeFromChunk
 * copies that chunk's IMEI and time zone into the shared Options and opens the UFDR. GetRecords
 * then streams hydrated records from the chunk's XML file, and GetRecord scans the same file for
 * one id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.UfdrDataModel.Configuration;
using PriviDor.QuaroVik.UfdrDataModel.Interfaces;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using VELMELIA.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriviDor.QuaroVik.UfdrExtractorLibrary.Engine
{
    /// <summary>
    /// The open UFDR file, IMEI and time zone are stored on the Options object rather than on this
    /// instance, so every holder of the same Options sees the changes made here.
    /// </summary>
    public class UfdrExtractor : IDisposable
    {
        internal string UfdrPath { get; }

        /// <summary>
        /// Delegates to Options, so IsInitialized and Close act on whatever UfdrFile the shared
        /// Options currently holds.
        /// </summary>
        public UfdrFile UfdrFile => Options.UfdrFile;

        internal string OutputFolder => Options.OutputFolder;
        internal string TempFolder => Options.FileSystem.TempFolder;
        /// <summary>
        /// PreParse extracts report.xml to this path, and may delete it once the chunks have been
        /// written.
        /// </summary>
        internal string ReportXmlPath => Path.Combine(TempFolder, "report.xml");

        internal UfdrOptions Options { get; }
        private bool PreParseMode { get; }

        /// <summary>
        /// Only stores its arguments and logs the options; no file is opened until OpenUfdr runs
        /// through PreParse or InitializeFromChunk.
        /// </summary>
        public UfdrExtractor(bool preParseMode, string ufdrPath, UfdrOptions sessionRunOptions)
        {
            UfdrPath = ufdrPath;
            Options = sessionRunOptions;
            PreParseMode = preParseMode;
            
            // A pointer size of 4 bytes means the process is running as 32-bit.
            if(IntPtr.Size == 4)
                Log.Warning("REPORT.XML SIZE LIMIT: USE OF 32-bit version must not have report.xml greater than 3Gb (use 64bit or AnyCPU)");

            Options.LogOptions();
        }
        /// <summary>
        /// Closes the UFDR held in Options. Dispose calls this as well.
        /// </summary>
        public void Close()
        {
            Options.UfdrFile?.Close();
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Checks only that a UfdrFile object exists; it does not show whether a chunk has been
        /// selected for searching.
        /// </summary>
        public bool IsInitialized => UfdrFile != null;

        /// <summary>
        /// Can be called more than once: if a UfdrFile is already present it returns without
        /// reopening, so PreParse and InitializeFromChunk can both call it.
        /// </summary>
        private void OpenUfdr()
        {
            if (Options.UfdrFile != null)
            {
                Log.Debug($"OpenUfdr {UfdrPath} is still open");
                return;
            }

            Log.Debug($"OpenUfdr {UfdrPath}");
            Options.UfdrFile = new UfdrFile();
            // The pre-parse chunk directory is passed along with the UFDR path when the file is
            // initialized.
            Options.UfdrFile.Initialize(UfdrPath, Options.FileSystem.PreParseChunkDirectory);
        }

        /// <summary>
        /// Packs options.json and the three pre-parse metadata files from the chunk directory into
        /// a new zip at the given path.
        /// </summary>
        public void ArchiveMetaData(string archiveOutputPath)
        {
            Log.Info($"Archiving PreParse metadata...");
            
            // ZipFile.Open in Create mode fails when the target file already exists, so any
            // earlier archive is removed first.
            if (File.Exists(archiveOutputPath))
            {
                File.Delete(archiveOutputPath);
            }

            using (ZipArchive zArchive = ZipFile.Open(archiveOutputPath, ZipArchiveMode.Create))
            {
                //Archive the configuration json
                string optionsPath = PreParserOptionsFilePath;
                if (File.Exists(optionsPath))
                {
                    zArchive.CreateEntryFromFile(optionsPath, "options.json");
                }
                
                //Archive the chunk folder items
                string metaDataPath = Options.FileSystem.PreParseChunkDirectory;
                string[] metaDataFiles = { "CellebriteProject.json", "PreParsedChunks.json", "PreParseStats.json" };
                // Any of the three files that is absent is skipped without error, so the archive
                // can hold fewer than four entries.
                foreach (string fileName in metaDataFiles)
                {
                    string filePath = Path.Combine(metaDataPath, fileName);
                
                    if(File.Exists(filePath))
                        zArchive.CreateEntryFromFile(filePath, fileName);
                }
            }
        }

        /// <summary>
        /// Hydrates the given converter from one XML element of the current chunk and, on success,
        /// resolves its attachment metadata against the open UFDR. Any response other than Success
        /// throws an exception that names the element id, the chunk path and the response.
        /// </summary>
        private ICellebriteModelIdentifier HandleReturnOfMessage(string elementId, XElement element, ICellebriteModelConverter cvt, CancellationToken processCancel)
        {
            if (ChunkForSearchingRecords == null)
                throw new ArgumentNullException("Chunk is null when trying to handle return of message. This should never happen.");

            UfdrResponse resp = cvt.ReadXmlToObject(element, ChunkForSearchingRecords, Options, processCancel);

            if (resp == UfdrResponse.Success)
            {
                if(cvt is ISupportsAttachments attSupported)
                    attSupported.ResolveAttachmentMetadata(Options.UfdrFile);

                // Returns the converter through an "as" cast, so a converter that does not
                // implement ICellebriteModelIdentifier would come back as null.
                return cvt as ICellebriteModelIdentifier;
            }

            throw new Exception($"Failed to extract message '{elementId}' " +
                $"from chunk '{ChunkForSearchingRecords.Chunk.FilePath}' " +
                $" {resp}");
        }

        /// <summary>
        /// Looks inside a chat element's MESSAGES collection for a message whose id matches,
        /// ignoring case. The first match is hydrated as an InstantMessageModel. Returns null when
        /// nothing matches, so the caller goes on scanning, and throws if the chat has no MESSAGES
        /// child at all.
        /// </summary>
        private ICellebriteModelIdentifier SubSearchChatRecords(string chatId, XElement chatElement, string modelIdToFind, CancellationToken processCancel)
        {
            if (ChunkForSearchingRecords == null)
                throw new ArgumentNullException("Chunk is null when trying to handle return of message. This should never happen.");

            // We only know the ChatModel ID, but not the IM / SMS / MMS / etc Id so we aren't going to get a Hit on 
            // modelIdToFind - this function exists to help us figure that out and get the IM model hydrated when
            // asked for the correct sub Id's

            XElement messages = chatElement.Elements().FirstOrDefault(ele => ele.Attribute("name")?.Value.ToUpper() == "MESSAGES");
            if(messages == null)
                throw new Exception($"Chat {chatId} is missing the message collection");

            foreach (XElement ele in messages.Elements())
            {
                string thisEleId = ele.SafeAttribute("id");
                if (string.Compare(modelIdToFind, thisEleId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ICellebriteModelIdentifier ret = HandleReturnOfMessage(thisEleId, ele,
                        new InstantMessageModel(""), processCancel);

                    return ret;
                }
            }

            return null;
        }
        /// <summary>
        /// Does a linear scan of the current chunk's XML file and returns the first call, instant
        /// message, voicemail or chat message whose id matches. Throws if the end of the file is
        /// reached without a match. Initializes from Options.ChunkName on first use.
        /// </summary>
        public ICellebriteModelIdentifier GetRecord(string modelIdToFind, CancellationToken processCancel)
        {
            if (!IsInitialized)
            {
                Initialize();
            }

            if(ChunkForSearchingRecords == null)
                throw new Exception($"Chunk for searching records is null after initialization");
            
            using XmlReader reader = XmlReader.Create(ChunkForSearchingRecords.Chunk.FilePath);

            // read up to first element at report.xml - just skip the metadata section because it isn't needed
            reader.MoveToContent(); 

            //Hydrate 1 item at a time
            reader.Read();
            // XNode.ReadFrom has already moved the reader past each element, so a "continue"
            // inside the switch goes straight on to the next node.
            while (!reader.EOF)
            {
                if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

                //only detect start elements
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                // ReadFrom consumes the whole element and leaves the reader on the next node, so
                // the loop only calls Read() itself on non-element nodes.
                XElement node = XNode.ReadFrom(reader) as XElement;
                if(node == null)
                    continue;
                
                string id = node.SafeAttribute("id");
                string itemType = node.SafeAttribute("type");
                
                // Top-level call, instant message and voicemail elements are compared by their own
                // id.
                switch (itemType.ToUpper())
                {
                    case "CALL":
                        if (string.Compare(modelIdToFind, id, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        return HandleReturnOfMessage(id, node, new CallModel(), processCancel);
                    case "INSTANTMESSAGE":
                        if (string.Compare(modelIdToFind, id, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        return HandleReturnOfMessage(id, node, new InstantMessageModel(""), processCancel);
                    case "VOICEMAIL":
                        if (string.Compare(modelIdToFind, id, StringComparison.OrdinalIgnoreCase) != 0)
                            continue;
                        return HandleReturnOfMessage(id, node, new VoiceMailModel(), processCancel);
                    // A chat is never matched by its own id; only the ids of its messages are
                    // compared, through SubSearchChatRecords.
                    case "CHAT":
                        ICellebriteModelIdentifier localResult = SubSearchChatRecords(id, node, modelIdToFind, processCancel);
                        if (localResult == null)
                            continue;

                        return localResult;

                    // Element types that are not handled are logged and passed over.
                    default:
                        Log.Debug($"Unhandled message type in chunk {ChunkForSearchingRecords}: '{itemType}'");
                        continue;
                }
            }
            
            throw new Exception($"Failed to locate message '{modelIdToFind}' " +
                $"in chunk '{ChunkForSearchingRecords.Chunk.FilePath}'");
        }
        /// <summary>
        /// Either loads an existing chunk list or runs a full pre-parse, and returns the chunks.
        /// Cancellation is checked between the major steps and raised as
        /// OperationCanceledException.
        /// </summary>
        public async Task<List<CellebriteChunkFile>> PreParse(CancellationToken processCancel)
        {
            Log.Info($"PreParse Beginning...");
            List<CellebriteChunkFile> resultChunks;

            if (File.Exists(Options.FileSystem.PreParseChunkFile))
            {
                Log.Info($"Chunk file detected, loading...");
                
                //Preprocessed chunks previously done, refresh the list of chunks to work with knowing we dont have to re open the ufdr
                resultChunks = Options.GetAllChunks().ToList();
            }
            else
            {
                Log.Info($"No chunk file detected, clean PreParse run");
                
                //No Preprocessed chunks detected - initialize the starting count at 0
                resultChunks = new List<CellebriteChunkFile>();
            }

            if (processCancel.IsCancellationRequested) throw new OperationCanceledException();
            _ = DirectoryEx.ResetDirectory("UfdrChunkData", Options.FileSystem.PreParseChunkDirectory, false, true);

            // The full pre-parse runs only when no chunks were loaded: open the UFDR, extract
            // report.xml, split it into chunks, read the metadata, then persist the results.
            if (resultChunks.Count <= 0)
            {
                Log.Info($"PreParse Opening UFDR...");
                OpenUfdr();

                if (Options.UfdrFile == null || !IsInitialized)
                    throw new Exception("OpenUfdr failed to open " + UfdrPath);

                if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

                Log.Info($"Extracting Report.xml");
                Options.UfdrFile.ExtractFile("report.xml", ReportXmlPath);

                if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

                Log.Debug($"Pre-Processing Cellebrite Chunks");
                CellebriteXmlFile reportXml = new CellebriteXmlFile(ReportXmlPath, TempFolder,
                    Options.FileSystem.PreParseChunkDirectory, Options.Filters, Options.Performance.ParallelCores, Options.Performance.ChunkSize);

                // Splits the report into chunk files holding at most PreParseMaximumItemsPerChunk
                // items each, using the configured core count and chunk size.
                await reportXml.PreParseReportXml(Options.PreParseMaximumItemsPerChunk, processCancel);

                // These two reads use the metadata collected during PreParseReportXml, so they
                // must come after that await.
                ReadImeiFromReportXml(reportXml);
                ReadUfdrTimeZoneFromReportXml(reportXml);

                // Once report.xml is deleted, the chunk files and the JSON written below are all
                // that later runs rely on.
                if (Options.DeleteReportXmlAsap)
                {
                    File.Delete(ReportXmlPath);
                }

                resultChunks = reportXml.CellebriteChunkFiles.Select(x => x.Value).ToList();
                // Each chunk carries the IMEI and time zone id so that InitializeFromChunk can
                // restore them into Options later without report.xml.
                foreach (CellebriteChunkFile ccf in resultChunks)
                {
                    ccf.Imei = Options.Imei;
                    ccf.UfdrTimeZoneId = Options.UfdrTimeZoneId;
                }

                WriteChunkPreParseFile(resultChunks);
                
                //Write the options PreParsed options file
                string serializedOutput = JsonConvert.SerializeObject(Options, Newtonsoft.Json.Formatting.Indented);
                // Written into the output folder, where ArchiveMetaData later picks it up as
                // options.json.
                File.WriteAllText(PreParserOptionsFilePath, serializedOutput);
            }

            // Both paths end here, so an empty result always throws, whether it came from a reused
            // chunk list or from a fresh pre-parse.
            if (resultChunks.Count <= 0) throw new Exception("Chunk list is empty");
            return resultChunks;
        }

        /// <summary>
        /// Serializes the chunk list as indented JSON to PreParseChunkFile. Both PreParse and
        /// GetAllChunks rely on this file being present.
        /// </summary>
        private void WriteChunkPreParseFile(List<CellebriteChunkFile> ccf)
        {
            string json = JsonConvert.SerializeObject(ccf.ToArray(), Newtonsoft.Json.Formatting.Indented,
                new JsonSerializerSettings());
            File.WriteAllText(Options.FileSystem.PreParseChunkFile, json, Encoding.UTF8);
        }

        /// <summary>
        /// Takes the IMEI from the first entry of the first metadata dictionary that has a
        /// "metadata - Device Info" key. If the value is missing or blank, Options.Imei is left
        /// unchanged. If reading fails with an exception, Options.Imei is set to an empty string.
        /// </summary>
        private void ReadImeiFromReportXml(CellebriteXmlFile reportXml)
        {
            try
            {
                var metaData = reportXml.MetaData.FirstOrDefault(x => x.ContainsKey("metadata - Device Info"));

                string imei = metaData?["metadata - Device Info"]?[0]?["IMEI"]?.ToString();
                if (imei != null && !string.IsNullOrWhiteSpace(imei))
                {
                    Options.Imei = imei;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to parse IMEI - defaulting to blank: {ex}");
                Options.Imei = "";
            }
        }

        /// <summary>
        /// Prefers the "Time zone settings (ID)" value from the extraction data and falls back to
        /// the device info's DeviceInfoTimeZone. If neither is present, the time zone fields are
        /// left untouched.
        /// </summary>
        private void ReadUfdrTimeZoneFromReportXml(CellebriteXmlFile reportXml)
        {
            try
            {
                var metaData = reportXml.MetaData.FirstOrDefault(x => x.ContainsKey("metadata - Extraction Data"));
                string tzFromWindows = metaData?["metadata - Extraction Data"]?[0]?["Time zone settings (ID)"]?.ToString();
                
                if (tzFromWindows != null && !string.IsNullOrWhiteSpace(tzFromWindows))
                {
                    Options.UfdrTimeZone = CellebriteDateTime.GetTimeZone(tzFromWindows);
                    // The id stored here is the zone's display name, and InitializeFromChunk later
                    // passes that same string back into GetTimeZone.
                    Options.UfdrTimeZoneId = Options.UfdrTimeZone.DisplayName;
                }
                else
                {
                    var metaData2 = reportXml.MetaData.FirstOrDefault(x => x.ContainsKey("metadata - Device Info"));
                    string tzzFromMobileDevice = metaData2?["metadata - Device Info"]?[0]?["DeviceInfoTimeZone"]?.ToString();
                    if (tzzFromMobileDevice != null && !string.IsNullOrWhiteSpace(tzzFromMobileDevice))
                    {
                        Options.UfdrTimeZone = CellebriteDateTime.GetTimeZone(tzzFromMobileDevice);
                        Options.UfdrTimeZoneId = Options.UfdrTimeZone.DisplayName;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure only UfdrTimeZone is cleared; UfdrTimeZoneId keeps whatever value it
                // had before.
                Log.Warning($"Failed to parse TimeZone: {ex}");
                Options.UfdrTimeZone = null;
            }
        }

        private string PreParserOptionsFilePath => Path.Combine(OutputFolder, "options.json");

        /// <summary>
        /// Selects the chunk named in Options.ChunkName. It does nothing when a UfdrFile already
        /// exists, even if no chunk has been chosen yet.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            CellebriteChunkFile ccf = Options.GetChunk(Options.ChunkName);

            InitializeFromChunk(ccf);
        }

        public void ReInitializeForChunk(string newChunkName)
        {
            // Returns without change when the name matches the chunk currently loaded.
            // InitializeFromChunk does not update ChunkName.
            if (newChunkName == ChunkForSearchingRecords?.Name)  return;
            // Switches to another chunk. Options.ChunkName is left unchanged.
            CellebriteChunkFile ccf = Options.GetChunk(newChunkName);
            InitializeFromChunk(ccf);
        }

        /// <summary>
        /// Assigns the backing field directly rather than the ChunkForSearchingRecords property,
        /// because that property's setter itself calls this method.
        /// </summary>
        public void InitializeFromChunk(CellebriteChunkFile chunk)
        {
            _chunkForSearchingRecords = chunk ?? throw new ArgumentNullException("chunk", "Chunk cannot be null for initialization");
            Log.Info($"Initializing for processing chunk {chunk.Name}");

            // The chunk's IMEI overwrites Options.Imei unconditionally, including when it is
            // empty. The time zone below is only replaced when the chunk has one.
            Options.Imei = ChunkForSearchingRecords.Imei;

            if (string.IsNullOrWhiteSpace(ChunkForSearchingRecords.UfdrTimeZoneId))
            {
                Log.Warning("UFDR TimeZone was not available");
            }
            else
            {
                Options.UfdrTimeZoneId = ChunkForSearchingRecords.UfdrTimeZoneId;
                Options.UfdrTimeZone = CellebriteDateTime.GetTimeZone(Options.UfdrTimeZoneId);
                Log.Debug($"Time Zone Selected: {Options.UfdrTimeZone}");
            }

            // Runs last; when a UFDR is already open this is a no-op, so switching chunks reuses
            // the open file.
            OpenUfdr();
        }
        private CellebriteChunkFile _chunkForSearchingRecords;
        /// <summary>
        /// The setter clears the chunk when given null, re-initializes when given a different
        /// object, and ignores the same object assigned again.
        /// </summary>
        private CellebriteChunkFile ChunkForSearchingRecords
        {
            get => _chunkForSearchingRecords;
            set
            {
                if (value == null)
                {
                    _chunkForSearchingRecords = null;
                    return;
                }

                if (!ReferenceEquals(value, _chunkForSearchingRecords))
                {
                    InitializeFromChunk(value);
                }
            }
        } 
        
        public CellebriteChunkFile FindChunkByName(string chunkName)
        {
            return Options.GetChunk(chunkName);
        }
        /// <summary>
        /// This is a lazy iterator. Nothing, including the cancellation check and initialization,
        /// runs until enumeration starts. The XmlReader is disposed when enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<ICellebriteModelIdentifier> GetRecords(CellebriteChunkFile chunk, CancellationToken processCancel, ulong ufdrOffsetToStartAt = 0)
        {
            if(processCancel.IsCancellationRequested) throw new OperationCanceledException();

            // Always re-initializes, even for the chunk already loaded, so the chunk's IMEI and
            // time zone are copied into Options again.
            InitializeFromChunk(chunk);

            if(ChunkForSearchingRecords == null)
                ReportProcessingError($"Chunk for searching records is null after InitializeFromChunk({chunk.Name})");

            ulong currentChunkItemOffset = 0;
            ulong chunkFilePathItemStart = 0;

            // How many from the overall datasource 
            if (ufdrOffsetToStartAt > 0)
            {
                chunkFilePathItemStart = ufdrOffsetToStartAt - ChunkForSearchingRecords.Chunk.UfdrItemStart;
            }

            using XmlReader reader = XmlReader.Create(ChunkForSearchingRecords.Chunk.FilePath);
            if (processCancel.IsCancellationRequested) throw new OperationCanceledException();

            reader.MoveToContent(); // read up to first element at report.xml - just skip the metadata section because it isn't needed

            // Only advances the local item offset; the counter type argument is not used.
            void IncrementCountReport(ICountReporter.CounterTypes itemType)
            {
                currentChunkItemOffset++;
            }

            // Advances currentChunkItemOffset only through SetChunkOffset, which returns the new
            // offset for items that support it. A failed read yields an ErrorModel wrapping the
            // partly read item instead of throwing, so enumeration continues.
            ICellebriteModelIdentifier HydrateRecord(ICellebriteModelIdentifier newItem, XElement element)
            {
                UfdrResponse response = (newItem as ICellebriteModelConverter).ReadXmlToObject(element, ChunkForSearchingRecords, Options, processCancel);
                if (response == UfdrResponse.Success)
                {
                    if (newItem is IReconcileParticipants parts)
                        parts.ReconcileParticipants(Options, null);

                    if (newItem is ISupportChunkOffsets offset)
                        currentChunkItemOffset = offset.SetChunkOffset(ChunkForSearchingRecords, currentChunkItemOffset);

                    if (newItem is ISupportsAttachments attSupported)
                        attSupported.ResolveAttachmentMetadata(Options.UfdrFile);

                    return newItem;
                }

                return new ErrorModel()
                {
                    ModelId = newItem.ModelId,
                    ModelCommunicationType = newItem.ModelCommunicationType,
                    Response = response,
                    Model = newItem
                };
            }

            //Hydrate 1 item at a time
            reader.Read();
            while (!reader.EOF)
            {
                if (processCancel.IsCancellationRequested)
                    throw new OperationCanceledException();

                //only detect start elements
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                if(!(XNode.ReadFrom(reader) is XElement node))
                    continue;
                
                // Decided once per element before the type switch. An item is only counted while
                // the offset is below the start; the item read when the offset equals the start is
                // the first one hydrated.
                bool offsetIncrementCountOnly = currentChunkItemOffset < chunkFilePathItemStart;

                string itemType = node.SafeAttribute("type");
                switch (itemType.ToUpper())
                {
                    case "CALL":
                        if (offsetIncrementCountOnly)
                        {
                            IncrementCountReport(ICountReporter.CounterTypes.Call);
                        }
                        else
                        {
                            yield return HydrateRecord(new CallModel(), node);
                        }

                        break;

                    case "INSTANTMESSAGE":
                        if (offsetIncrementCountOnly)
                        {
                            IncrementCountReport(ICountReporter.CounterTypes.InstantMessage);
                        }
                        else
                        {
                            yield return HydrateRecord(new InstantMessageModel(""), node);
                        }

                        break;
                    case "VOICEMAIL":
                        if (offsetIncrementCountOnly)
                        {
                            IncrementCountReport(ICountReporter.CounterTypes.VoiceMail);
                        }
                        else
                        {
                            yield return HydrateRecord(new VoiceMailModel(), node);
                        }

                        break;
                    //Chat supports the "Chat Checkpoint System"
                    case "CHAT":
                        // A whole chat that ends before the start point is skipped without parsing
                        // by counting its direct MESSAGES children. For example, with offset 240,
                        // start 250 and a 5-message chat, 245 < 250, so the offset becomes 245. A
                        // 15-message chat straddles the start and is parsed.
                        if (offsetIncrementCountOnly)
                        {
                            var messageCount = GetChatMessageCount(node);
                            if (currentChunkItemOffset + messageCount < chunkFilePathItemStart)
                            {
                                for (int x = 0; x < (int)messageCount; ++x)
                                {
                                    IncrementCountReport(ICountReporter.CounterTypes.ChatMessage);
                                }

                                break;
                            }
                        }

                        var chat = new ChatModel();
                        var result = ((ICellebriteModelConverter)chat).ReadXmlToObject(node, ChunkForSearchingRecords, Options, processCancel);
                        // A skipped chat yields nothing and does not advance the offset.
                        if (result == UfdrResponse.Skipped)
                            break;

                        if (result == UfdrResponse.Success)
                        {
                            if(chat is IReconcileParticipants parts)
                                parts.ReconcileParticipants(Options, null);
                            
                            if(chat is ISupportsAttachments attSupported)
                                attSupported.ResolveAttachmentMetadata(Options.UfdrFile);
                            
                            // Each message advances the offset before the start check. If each
                            // message adds one, then with offset 240 and start 250 the first ten
                            // messages reach 241 to 250 and are dropped by the <= test, and the
                            // eleventh, reaching 251, is the first one yielded.
                            foreach (var innerItem in chat.Messages)
                            {
                                //Assign offset to chunk offset:
                                if (innerItem is ISupportChunkOffsets offset)
                                    currentChunkItemOffset = offset.SetChunkOffset(ChunkForSearchingRecords, currentChunkItemOffset);
                                else
                                    IncrementCountReport(ICountReporter.CounterTypes.ChatMessage);

                                //Check if this part starts within the parsing bounds (Checkpoint In Chat Functionality)
                                if (currentChunkItemOffset <= chunkFilePathItemStart) continue;

                                yield return innerItem;
                            }
                        }
                        else
                        {
                            // A chat that fails to read advances the offset by just one, whatever
                            // its message count, and is returned as a single ErrorModel.
                            LogEx.Error("Corrupted Chat Record in chunk " + chunk.Name + 
                                      " Current Chunk Offset=" + $"{currentChunkItemOffset}");

                            IncrementCountReport(ICountReporter.CounterTypes.ChatMessage);
                            yield return new ErrorModel()
                            {
                                ModelId = chat.ModelId,
                                ModelCommunicationType = chat.ModelCommunicationType,
                                Response = result,
                                Model = chat
                            };
                        }

                        break;

                    // Unhandled element types are not counted, so they do not move the checkpoint
                    // offset.
                    default:
                        Log.Debug($"Unhandled message type in chunk {ChunkForSearchingRecords}: '{itemType}'");
                        continue;
                }
            }
        }

        /// <summary>
        /// Counts the direct children of the first child whose name attribute is MESSAGES, ignoring
        /// case. Returns 0 when there is no such collection, so a chat without one adds nothing to
        /// the skip count.
        /// </summary>
        internal static uint GetChatMessageCount(XElement chatElement)
        {
            var msgCollection = chatElement.Elements().FirstOrDefault(ele =>
                String.Equals(ele.Attribute("name")?.Value, "MESSAGES", StringComparison.OrdinalIgnoreCase));
            if (msgCollection != null)
            {
                return (uint)msgCollection.Elements().Count();
            }

            return 0;
        }
        /// <summary>
        /// Logs the message as an error and then throws it, so callers never continue past this
        /// call.
        /// </summary>
        internal static void ReportProcessingError(string msg)
        {
            Log.Error(msg);
            throw new Exception(msg);
        }
    }
}
