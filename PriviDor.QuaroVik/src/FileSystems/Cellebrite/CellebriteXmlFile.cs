/*
 * Splits a large report XML into per-model chunk files and records report-level details as JSON.
 * PreParseReportXml first runs SplitChunksFromReportXml. That method uses ReportXmlFile to build a
 * tagged-files lookup and then pulls out each model section the filters select, in the order
 * calls, chats, instant messages, voicemail. SplitXmlBlockIntoChunkFiles streams each section's
 * records into numbered chunk files in the output folder and registers them in
 * CellebriteChunkFiles. ExtractReportLevelDetails then re-reads the report header, collects
 * project attributes and metadata sections, appends the chunk dictionary and writes everything to
 * CellebriteProject.json, so splitting must finish before details are extracted.
 */
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems.Interfaces;
using VELMELIA.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
// ReSharper disable MergeIntoPattern

namespace PriviDor.QuaroVik.FileSystems.Cellebrite
{
    /// <summary>
    /// Holds the shared state of one report parse: the chunk files produced so far and the JSON
    /// metadata sections gathered for the project file.
    /// </summary>
    public class CellebriteXmlFile
    {
        /// <summary>
        /// Keyed by the name from CellebriteChunkFile.GenerateKeyName; Dictionary.Add throws if the
        /// same key is produced twice, for example if one model is split twice on the same
        /// instance.
        /// </summary>
        public Dictionary<string, CellebriteChunkFile> CellebriteChunkFiles { get; private set; } = new Dictionary<string, CellebriteChunkFile>();

        /// <summary>
        /// Returns the same list instance the class appends to, so callers see sections added
        /// later.
        /// </summary>
        public List<JObject> MetaData => CellebriteMetaData;

        private readonly List<JObject> CellebriteMetaData = new List<JObject>();

        internal readonly string FilePath;

        internal readonly ParsingFilters Filters;

        internal readonly string TempFolder;

        internal readonly string OutputFolder;

        internal readonly int MaxDegreeOfParallelism;

        /// <summary>
        /// Passed to ReportXmlFile as its read chunk size; MaxDegreeOfParallelism goes to the
        /// parallel line counter.
        /// </summary>
        internal readonly ulong MemoryReadChunkSize;

        public CellebriteXmlFile(string filePath, string tempFolder, string outputFolder, ParsingFilters filters, int maxDegreeOfParallelism, ulong memoryReadChunkSize)
        {
            FilePath = filePath;
            TempFolder = tempFolder;
            OutputFolder = outputFolder;
            Filters = filters;
            MaxDegreeOfParallelism = maxDegreeOfParallelism;
            MemoryReadChunkSize = memoryReadChunkSize;
        }

        /// <summary>
        /// Must run before reading MetaData: the split fills CellebriteChunkFiles, which
        /// ExtractReportLevelDetails then writes into the project JSON.
        /// </summary>
        public async Task PreParseReportXml(ulong maximumItemsPerChunk, CancellationToken processCancel)
        {
            var totalChunks = SplitChunksFromReportXml(maximumItemsPerChunk, processCancel);

            // The value logged is the total item count returned by the split, not a number of
            // chunk files.
            Log.Info($"PreParseReportXml handled {totalChunks} items");

            await ExtractReportLevelDetails(processCancel);

        }

        /// <summary>
        /// Returns the running item total across every processed section. Each section search
        /// starts at ufdrOffset, which moves to the end of the previous section found, so sections
        /// are expected in this order in the report.
        /// </summary>
        private ulong SplitChunksFromReportXml(ulong maximumItemsPerChunk, CancellationToken processCancel)
        {
            CellebriteFormat.ModelTypes modelType;

            //####### Read RAW XML  report.xml
            //
            var rdr = new ReportXmlFile(FilePath, MemoryReadChunkSize);

            ulong cumulativeMaximum = 0;
            ulong ufdrOffset = 0;

            // The lookup build returns the position the first section search starts from.
            ufdrOffset = rdr.BuildTaggedFilesLookup(TempFolder, OutputFolder, processCancel);

            if (Filters.HasFlag(ParsingFilters.CallLogs))
            {
                modelType = CellebriteFormat.ModelTypes.Call;
                var chunkFileMaster = rdr.ExtractXmlBlockFromReportXml(TempFolder, ufdrOffset, modelType, processCancel);

                var chunk = chunkFileMaster.Chunk;

                // A null chunk is skipped with no log. A failed chunk is logged only when it also
                // reports not found, and a failed but found chunk is passed over silently.
                if (chunk != null)
                {
                    if (!chunk.Failed)
                    {
                        if (chunk.Found)
                        {
                            // cumulativeMaximum is passed as the starting item number, so item
                            // numbering continues across sections; for example, 40 calls make the
                            // first chat item number 40.
                            var max = SplitXmlBlockIntoChunkFiles(modelType.ToString(), chunkFileMaster, OutputFolder, maximumItemsPerChunk, ICountReporter.CounterTypes.Call, cumulativeMaximum, processCancel);
                            Log.Debug($"Moving Ufdr Position forward " +
                                             $"from {cumulativeMaximum} by {max} calls");
                            cumulativeMaximum += max;
                            // Later sections are searched only after the end of this one in the
                            // report.
                            ufdrOffset = (ulong)chunkFileMaster.Chunk.ReportXmlLocationEnd;
                        }
                        else
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                    else
                    {
                        if (!chunk.Found)
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                }
            }

            //Just to see if anything got cancelled
            processCancel.ThrowIfCancellationRequested();  

            // Chats are counted by their contained messages, not by chat elements; see
            // SplitXmlBlockIntoChunkFiles.
            if (Filters.HasFlag(ParsingFilters.Chats))
            {
                modelType = CellebriteFormat.ModelTypes.Chat;
                var chunkFileMaster = rdr.ExtractXmlBlockFromReportXml(TempFolder, ufdrOffset, modelType, processCancel);

                var chunk = chunkFileMaster.Chunk;

                if (chunk != null)
                {
                    if (!chunk.Failed)
                    {
                        if (chunk.Found)
                        {
                            var max = SplitXmlBlockIntoChunkFiles(modelType.ToString(), chunkFileMaster, OutputFolder, maximumItemsPerChunk, ICountReporter.CounterTypes.Chat, cumulativeMaximum, processCancel);
                            Log.Debug($"Moving Ufdr Position forward " +
                                             $"from {cumulativeMaximum} by {max} " +
                                             $"instant messages in chats");
                            cumulativeMaximum += max;
                            ufdrOffset = (ulong)chunkFileMaster.Chunk.ReportXmlLocationEnd;
                        }
                        else
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                    else
                    {
                        if (!chunk.Found)
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                }
            }

            //Just to see if anything got cancelled
            processCancel.ThrowIfCancellationRequested();
            if (Filters.HasFlag(ParsingFilters.InstantMessages))
            {
                modelType = CellebriteFormat.ModelTypes.InstantMessage;
                var chunkFileMaster = rdr.ExtractXmlBlockFromReportXml(TempFolder, ufdrOffset, modelType, processCancel);

                var chunk = chunkFileMaster.Chunk;

                if (chunk != null)
                {
                    if (!chunk.Failed)
                    {
                        if (chunk.Found)
                        {
                            var max = SplitXmlBlockIntoChunkFiles(modelType.ToString(), chunkFileMaster, OutputFolder, maximumItemsPerChunk, ICountReporter.CounterTypes.InstantMessage, cumulativeMaximum, processCancel);
                            Log.Debug($"Moving Ufdr Position forward " +
                                             $"from {cumulativeMaximum} by {max} " +
                                             $"instant messages");
                            cumulativeMaximum += max;
                            ufdrOffset = (ulong)chunkFileMaster.Chunk.ReportXmlLocationEnd;
                        }
                        else
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                    else
                    {
                        if (!chunk.Found)
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                }
            }

            //Just to see if anything got cancelled
            processCancel.ThrowIfCancellationRequested();

            // Voicemail is the last section, so the search offset is not advanced after it.
            if (Filters.HasFlag(ParsingFilters.VoiceMail))
            {
                modelType = CellebriteFormat.ModelTypes.Voicemail;
                var chunkFileMaster = rdr.ExtractXmlBlockFromReportXml(TempFolder, ufdrOffset, modelType, processCancel);

                var chunk = chunkFileMaster.Chunk;

                if (chunk != null)
                {
                    if (!chunk.Failed)
                    {
                        if (chunk.Found)
                        {
                            var max = SplitXmlBlockIntoChunkFiles(modelType.ToString(), chunkFileMaster, OutputFolder, maximumItemsPerChunk, ICountReporter.CounterTypes.VoiceMail, cumulativeMaximum, processCancel);
                            Log.Debug($"Moving Ufdr Position forward " +
                                             $"from {cumulativeMaximum} by {max} voicemails");
                            cumulativeMaximum += max;
                        }
                        else
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                    else
                    {
                        if (!chunk.Found)
                        {
                            Log.Warning($"There is no '{modelType.ToString()}' section in the report.xml");
                        }
                    }
                }
            }
            // Sum of items from every section split, used by the caller for logging.
            return cumulativeMaximum;

        }

        /// <summary>
        /// Streams the extracted section file record by record into numbered chunk files: each is
        /// written in TempFolder, then moved to outputFolder when full. The ufdrOffset parameter is
        /// the item number of the section's first item and becomes each chunk's UfdrItemStart.
        /// Returns the number of items in this section only.
        /// </summary>
        private ulong SplitXmlBlockIntoChunkFiles(string modelName, CellebriteChunkFile chunkFileMaster, string outputFolder, ulong maximumRecordsPerChunk, ICountReporter.CounterTypes counterType, ulong ufdrOffset, CancellationToken processCancel)
        {
            // A limit of 0 is rejected; any value of 1 or more is accepted.
            if(maximumRecordsPerChunk < 1)
            {
                throw new ArgumentException("maximumRecordsPerChunk is less than 1");
            }
            var currentChunkItemCount = (ulong)0;
            var chunkStarted = false;

            ulong cumulativeMax = 0;

            var lineCounter = new ParallelLineCounter(chunkFileMaster.FilePath, 100, 4194304, MaxDegreeOfParallelism);

            // The total line count is used only for the progress text logged when a chunk closes;
            // the call blocks on the async count.
            var linesTotal = lineCounter.CountLinesAsync(processCancel).Result;

            var reader = XmlReader.Create(chunkFileMaster.FilePath);

            reader.MoveToContent();

            // Line numbers from the reader give the progress position, so a reader without line
            // info stops the split.
            var lineInfoReader = reader as IXmlLineInfo ?? throw new InvalidOperationException();

            Log.Debug($"Split({chunkFileMaster.FilePath} -> " +
                          $"Model={modelName}, " +
                          $"RecsPerChunk={maximumRecordsPerChunk}, " +
                          $"LinesTotal={linesTotal})");

            var curSubFileNum = 0;
            var keyDigits = 8;
            // Names for chunk 0 are prepared up front so CloseCurrentChunk has valid paths even
            // before the first record starts a chunk.
            var curKeyName = CellebriteChunkFile.GenerateKeyName(modelName, curSubFileNum, keyDigits);
            var curSubFileNameTemp = Path.Combine(TempFolder, $"{curKeyName}.xml");
            var curSubFileNameTarget = Path.Combine(outputFolder, $"{curKeyName}.xml");

            // Captures the current locals, so it must run before curSubFileNum, ufdrOffset and
            // currentChunkItemCount are advanced. It closes the root tag, moves the temp file to
            // the target and records the chunk with its item count and start item. Every chunk
            // reuses the master's report start and end locations.
            void CloseCurrentChunk()
            {
                File.AppendAllText(curSubFileNameTemp, @"</modelType>");

                var progress = lineInfoReader.LineNumber;

                Log.Info($"Split '{modelName} ({linesTotal.FormatProgress(progress)})'");

                Log.Info($"Move({curSubFileNameTemp},{curSubFileNameTarget})");

                // File.Move throws if the target file already exists in the output folder.
                File.Move(curSubFileNameTemp, curSubFileNameTarget);

                var chunkFile = new CellebriteChunkFile
                {
                    Chunk = new XmlChunkInfo
                    {
                        ExtractionTime = chunkFileMaster.Chunk.ExtractionTime,
                        FilePath = curSubFileNameTarget,
                        Failed = false,
                        ChunkXmlFileSize = (ulong)curSubFileNameTarget.GetFileSize(),
                        Found = true,
                        ReportXmlLocationEnd = chunkFileMaster.Chunk.ReportXmlLocationEnd,
                        ReportXmlLocationStart = chunkFileMaster.Chunk.ReportXmlLocationStart,
                        Name = curKeyName,
                        SearchTime = chunkFileMaster.Chunk.SearchTime,
                        UfdrItemStart = ufdrOffset,
                        ItemCount = currentChunkItemCount
                    },
                    ModelType = chunkFileMaster.ModelType,
                    SequenceId = curSubFileNum
                };

                CellebriteChunkFiles.Add(curKeyName, chunkFile);
            }

            // Process the Xml reading until we reach the end of the buffered header and start of each record
            reader.Read();
            while (!reader.EOF)
            {
                processCancel.ThrowIfCancellationRequested();

                // ReadFrom leaves the reader on the next node, so Read() is called only on other
                // nodes.
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                // Split all records at each report level and place into their 'XDocument'
                if (!(XNode.ReadFrom(reader) is XElement element))
                    continue;

                // The check runs before writing the next record and uses strictly greater, so with
                // a limit of 2 and one item per record a chunk holds 3 records: counts 1, 2 and 3
                // are written, and the fourth record closes it. A single chat with many messages
                // can also push a chunk far past the limit.
                if (currentChunkItemCount > maximumRecordsPerChunk)
                {
                    CloseCurrentChunk();
                    curSubFileNum++;
                    // Advances the start item for the next chunk; for a section starting at 0, a
                    // first chunk of 3 items makes the next chunk start at 3.
                    ufdrOffset += currentChunkItemCount;
                    currentChunkItemCount = 0;
                    chunkStarted = false;
                }

                if (!chunkStarted)
                {
                    chunkStarted = true;
                    curKeyName = CellebriteChunkFile.GenerateKeyName(modelName, curSubFileNum, keyDigits);
                    curSubFileNameTemp = Path.Combine(TempFolder, $"{curKeyName}.xml");
                    curSubFileNameTarget = Path.Combine(outputFolder, $"{curKeyName}.xml");

                    // WriteAllText replaces any leftover temp file of the same name and opens the
                    // root element carrying the model name.
                    File.WriteAllText(curSubFileNameTemp, $"<modelType type=\"{modelName}\">\r\n");
                }

                // Each append reopens the temp file, so records are flushed one at a time rather
                // than held in memory.
                File.AppendAllText(curSubFileNameTemp, element.ToString());
                File.AppendAllText(curSubFileNameTemp, "\r\n");

                // special cases
                if (chunkFileMaster.ModelType == CellebriteFormat.ModelTypes.Chat)
                {
                    // A chat element counts as the number of its messages, so a chat holding 12
                    // messages adds 12 and a chat with none adds 0.
                    var chatMessageCount = CountChatMessages(element);
                    currentChunkItemCount += chatMessageCount;
                    cumulativeMax += chatMessageCount;
                    continue;
                }

                // default
                currentChunkItemCount++;
                cumulativeMax++;
            }

            // We're at the end of the document. Time to close out
            // and move the last temp file to final target
            CloseCurrentChunk();

            reader.Dispose();

            // The extracted section file is removed once it has been split; the reader is disposed
            // first, so the file is no longer open.
            File.Delete(chunkFileMaster.FilePath);

            return cumulativeMax;
        }

        /// <summary>
        /// Finds the first child whose name attribute matches MESSAGES in any letter case and
        /// counts its child elements; if no such child exists, the result is 0.
        /// </summary>
        private static ulong CountChatMessages(XElement element)
        {
            var messagesElement = element.Elements().FirstOrDefault(ele => ele.Attribute("name")?.Value.ToUpper() == "MESSAGES");

            return (ulong)(messagesElement?.Elements().Count() ?? 0);
        }

        /// <summary>
        /// Reopens the whole report from the start and reads only the leading header sections, then
        /// writes the project JSON including the already built chunk list.
        /// </summary>
        internal async Task ExtractReportLevelDetails(CancellationToken processCancel)
        {
            var settings = new XmlReaderSettings
            {
                Async = true
            };

            using (var reader = XmlReader.Create(FilePath, settings))
            {
                // Moves to the root element so the project attributes below are read from it.
                await reader.MoveToContentAsync();

                var name = reader.GetAttribute("name");
                var reportVersion = reader.GetAttribute("reportVersion");
                var modelCount = reader.GetAttribute("ModelCount");
                var xmlns = reader.GetAttribute("xmlns");

                var projectName = "project";

                var projectData = new JObject();
                projectData.Add("projectName", name);
                projectData.Add("reportVersion", reportVersion);
                projectData.Add("modelCount", modelCount);
                projectData.Add("xmlns", xmlns);
                AddNamedSectionToCellebriteMetadata(projectName, projectData);


                // Stops at the first element that is not one of the three header sections, so the
                // record sections after them are never read here.
                while (await reader.ReadAsync())
                {
                    processCancel.ThrowIfCancellationRequested();

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "caseInformation")
                        {
                            // ReadSubtree hands the handler a reader limited to this element;
                            // continue then lets ReadAsync move on past it.
                            await PreProcessCaseInformation(reader.ReadSubtree(), processCancel);
                            continue;
                        }

                        if (reader.Name == "sourceExtractions")
                        {
                            await PreProcessSourceExtractions(reader.ReadSubtree(), processCancel);
                            continue;
                        }

                        if (reader.Name == "metadata")
                        {
                            await PreProcessMetadata(reader.ReadSubtree(), processCancel);
                            continue;
                        }

                        break;
                    }
                }

                processCancel.ThrowIfCancellationRequested();

                // Serializes the chunk dictionary as it stands, so chunks appear only if the split
                // already ran on this instance.
                AddNamedSectionToCellebriteMetadata("decodedDataFiles", JObject.FromObject(CellebriteChunkFiles));

                // Writes CellebriteProject.json in the output folder, replacing any earlier file.
                WriteJsonToFile(OutputFolder, "CellebriteProject", CellebriteMetaData);
            }
        }

        /// <summary>
        /// Wraps the data in a one-element array under the given name, giving for example
        /// {"project":[{...}]}, and appends it to the shared list.
        /// </summary>
        private void AddNamedSectionToCellebriteMetadata(string name, JObject data)
        {
            var dataArray = new JArray(data);

            var section = new JObject { [name] = dataArray };

            CellebriteMetaData.Add(section);
        }

        /// <summary>
        /// Consumes the case information subtree without recording anything from it.
        /// </summary>
        private async Task PreProcessCaseInformation(XmlReader reader, CancellationToken processCancel)
        {
            Log.Warning("PreProcessCaseInformation TODO");
            await ReadNull(reader, processCancel);
        }

        /// <summary>
        /// Turns each child of one metadata element into a name and value pair via
        /// ReadCellebriteSimpleField and stores the set as a section named after the section
        /// attribute.
        /// </summary>
        private async Task PreProcessMetadata(XmlReader reader, CancellationToken processCancel)
        {
            // An empty element has no children and no end tag, so nothing is recorded for it.
            if (reader.IsEmptyElement)
                return;

            await reader.MoveToContentAsync();

            // A missing section attribute gives the section name "metadata - " with nothing after
            // it.
            var section = reader.GetAttribute("section") ?? "";

            var json = new JObject();

            // Moves inside the element so the loop starts at its first child.
            reader.ReadStartElement();

            // ReadFrom already moves to the next node, so an element or end tag is taken as it is.
            while (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement || await reader.ReadAsync())
            {
                processCancel.ThrowIfCancellationRequested();

                // The parent's end tag ends the loop; it is consumed by ReadEndElement below.
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;

                // ReadFrom runs on the thread pool; the token only stops a run that has not
                // started yet. Non-element nodes are skipped.
                if (!(await Task.Run(() => XNode.ReadFrom(reader), processCancel) is XElement element)) continue;

                var (elementName, elementValue) = element.ReadCellebriteSimpleField();

                // If a field name repeats, the first value is kept and later ones are dropped.
                if (!json.ContainsKey(elementName))
                    json.Add(elementName, elementValue);
            }

            processCancel.ThrowIfCancellationRequested();

            AddNamedSectionToCellebriteMetadata("metadata - " + section, json);

            reader.ReadEndElement();
        }

        /// <summary>
        /// Consumes the source extraction subtree without recording anything from it.
        /// </summary>
        private async Task PreProcessSourceExtractions(XmlReader reader, CancellationToken processCancel)
        {
            await ReadNull(reader, processCancel);
        }

        /// <summary>
        /// File.CreateText truncates an existing file; the list is written as one indented JSON
        /// array.
        /// </summary>
        private static void WriteJsonToFile(string folder, string section, List<JObject> jsonArray)
        {
            using (var file = File.CreateText(Path.Combine(folder, section + ".json")))
            {
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    JsonSerializer serializer = new JsonSerializer { Formatting = Newtonsoft.Json.Formatting.Indented };

                    serializer.Serialize(writer, jsonArray);
                }
            }
        }

        /// <summary>
        /// Reads and discards every child of the current element, leaving the reader after its end
        /// tag.
        /// </summary>
        private async Task ReadNull(XmlReader reader, CancellationToken processCancel)
        {
            // An empty element has no end tag, so ReadStartElement and ReadEndElement would fail
            // here.
            if (reader.IsEmptyElement)
                return;

            reader.ReadStartElement();

            // ReadFrom already moves to the next node, so an element or end tag is taken as it is.
            while (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement || await reader.ReadAsync())
            {
                processCancel.ThrowIfCancellationRequested();

                if (reader.NodeType == XmlNodeType.EndElement)
                    break;

                // The node that was read is discarded; the call only advances the reader past one
                // child.
                await Task.Run(() => XNode.ReadFrom(reader), processCancel);
            }

            reader.ReadEndElement();
        }
    }
}
