using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using VELMELIA.Logging;
using Newtonsoft.Json;

namespace PriviDor.QuaroVik.FileSystems.Cellebrite
{
    /// <summary>
    /// This class extracts modelType chunks from reports.xml files found in ufd and ufdx files.
    /// </summary>
    public class ReportXmlFile : XmlExtractor
    {
        /// <summary>
        /// Constructor for ReportXmlFile
        /// </summary>
        /// <param name="filePath">The path to the reports.xml file</param>
        /// <param name="chunkSize">The chunk size in bytes (default 1MB)</param>
        public ReportXmlFile(string filePath, ulong chunkSize = 1048576UL) : base(filePath, chunkSize)
        {
        }

        /// <summary>
        /// Extracts a specific modelType XML block from the report.xml file (using streaming)
        /// </summary>
        /// <param name="baseDir">The directory to extract the chunk into</param>
        /// <param name="reportLocationStartPosition">The position in the reports.xml file to start searching</param>
        /// <param name="modelType">The type of modelType to extract</param>
        /// <param name="processCancel">Cancellation token for the process</param>
        public CellebriteChunkFile ExtractXmlBlockFromReportXml(string baseDir, ulong reportLocationStartPosition,
            CellebriteFormat.ModelTypes modelType, CancellationToken processCancel)
        {
            // The chunk file is named after the enum member, so two calls for the same model type
            // into one directory write the same file.
            var chunkFile = new CellebriteChunkFile
            {
                ModelType = modelType,
                Chunk = new XmlChunkInfo { FilePath = Path.Combine(baseDir, $"{modelType}.xml") }
            };

            Log.Info($"Locating '{modelType}'");
            var chunkSearchTime = System.Diagnostics.Stopwatch.StartNew();
            // The marker must match the attribute text exactly, including double quotes and a
            // single space; a report written with other quoting or spacing is not found.
            var reportLocationFound = Search($"<modelType type=\"{modelType}\">", processCancel, reportLocationStartPosition);

            // A retry from zero happens only when the first search started later in the file, so a
            // miss from zero is final and no second full scan is made.
            if (!reportLocationFound.HasValue && reportLocationStartPosition > 0)
            {
                // Searching from the given position might have missed it, so try from the start.
                reportLocationStartPosition = 0;
                Log.Debug($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) searching from the beginning...");
                reportLocationFound = Search($"<modelType type=\"{modelType}\">", processCancel, reportLocationStartPosition);
            }

            if (!reportLocationFound.HasValue)
            {
                chunkFile.Chunk.Found = false;
                Log.Debug($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) failed to find start marker");
                return chunkFile;
            }

            Log.Debug($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) found Start at {reportLocationFound}");
            // From here the start offset points at the opening marker itself, so the extracted
            // block begins with the modelType element.
            reportLocationStartPosition = reportLocationFound.Value;

            processCancel.ThrowIfCancellationRequested();

            // The end search starts at the opening marker, so the first closing tag after it ends
            // the block; this relies on modelType elements not being nested.
            var reportLocationEndFound =
                Search("</modelType>", processCancel, reportLocationStartPosition);

            if (!reportLocationEndFound.HasValue)
            {
                Log.Debug($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) " +
                          $"failed to find end marker");
                // Found is left at its default here, so callers cannot tell a missing end marker
                // apart from a missing start marker except by the log.
                return chunkFile;
            }

            Log.Info($"Extracting '{modelType}'");

            chunkFile.Chunk.Found = true;
            chunkFile.Chunk.ReportXmlLocationStart = (long)reportLocationStartPosition;
            // Search returns where the closing tag begins, so its length is added to take the
            // whole tag; for example an end found at 5000 gives 5012.
            chunkFile.Chunk.ReportXmlLocationEnd = (long)reportLocationEndFound.Value + "</modelType>".Length;
            chunkFile.Chunk.SearchTime = chunkSearchTime.Elapsed;

            Log.Debug($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) " +
                      $"Found End at {chunkFile.Chunk.ReportXmlLocationEnd} in {chunkFile.Chunk.SearchTime}");

            processCancel.ThrowIfCancellationRequested();

            // A return value of zero is treated as failure, so an empty section counts as a failed
            // extract.
            if (FileEx.ExtractSectionOfFile(FilePath, chunkFile.Chunk.FilePath, 
                    (ulong)chunkFile.Chunk.ReportXmlLocationStart,
                    (ulong)chunkFile.Chunk.ReportXmlLocationEnd, processCancel) == 0)
            {
                Log.Error($"ReportXmlFile.ExtractXmlBlockFromReportXml({modelType}) " +
                          $"failed extract data to file {chunkFile.Chunk.FilePath}");
                return chunkFile;
            }

            // Failed is cleared only after the section file was written, so every early return
            // above leaves it at the default set by the chunk type.
            chunkFile.Chunk.Failed = false;
            chunkFile.Chunk.ChunkXmlFileSize = (ulong)FileEx.GetFileSize(chunkFile.Chunk.FilePath);
            // This elapsed time covers both searching and copying, so it is always at least
            // SearchTime.
            chunkFile.Chunk.ExtractionTime = chunkSearchTime.Elapsed;

            Log.Debug($"ReportXmlFile.Pre-Processed " +
                      $"Cellebrite Chunk '{modelType}' ({chunkFile.Chunk.ChunkXmlFileSize.FormatAsBytes()}) " +
                      $"in {chunkFile.Chunk.ExtractionTime}");

            return chunkFile;
        }

        /// <summary>
        /// Gets the path where the tagged files lookup should be saved/loaded
        /// </summary>
        /// <param name="outputFolder">The output folder path</param>
        /// <returns>The file path for the tagged files lookup</returns>
        public static string GetTaggedFilesLookupPath(string outputFolder)
        {
            return Path.Combine(outputFolder, "taggedFilesLookup.json");
        }

        /// <summary>
        /// Extracts taggedFiles section without extracting all other modelType sections.
        /// This creates a temporary taggedFiles chunk and loads it into memory as a lookup dictionary.
        /// </summary>
        /// <param name="tempFolder">Temporary folder to use for creating the taggedFiles chunk</param>
        /// <param name="outputFolder">The output folder where the lookup will be persisted</param>
        /// <param name="processCancel">Cancellation token for the process</param>
        /// <returns>The last known good chunk offset</returns>
        public ulong BuildTaggedFilesLookup(string tempFolder, string outputFolder, CancellationToken processCancel)
        {
            Log.Info("Locating 'taggedFiles'");
            var taggedFilesStartPosition = 0UL;
            // The search always starts at the beginning of the file, so it finds the first
            // taggedFiles element even when others occur later.
            var readerOffsetFound = Search("<taggedFiles>", processCancel, taggedFilesStartPosition);

            if (!readerOffsetFound.HasValue)
            {
                Log.Debug($"ReportXmlFile.BuildTaggedFilesLookup() failed to find start marker for taggedFiles");
                return 0UL;
            }

            Log.Debug($"ReportXmlFile.BuildTaggedFilesLookup() found Start at {readerOffsetFound}");
            taggedFilesStartPosition = readerOffsetFound.Value;

            processCancel.ThrowIfCancellationRequested();

            var taggedFilesEndFound = Search("</taggedFiles>", processCancel, taggedFilesStartPosition);

            if (!taggedFilesEndFound.HasValue)
            {
                Log.Debug($"ReportXmlFile.BuildTaggedFilesLookup() failed to find end marker");
                return 0UL;
            }

            Log.Info("Extracting 'taggedFiles'");

            processCancel.ThrowIfCancellationRequested();

            // Create taggedFiles chunk
            taggedFilesEndFound += (ulong)"</taggedFiles>".Length;
            var taggedFilesPath = Path.Combine(tempFolder, "taggedFiles.xml");
            
            if (FileEx.ExtractSectionOfFile(FilePath, taggedFilesPath, 
                    readerOffsetFound.Value, taggedFilesEndFound.Value, processCancel) == 0)
            {
                Log.Error($"ReportXmlFile.BuildTaggedFilesLookup() failed extract data to file {taggedFilesPath}");
                return 0UL;
            }

            // Parse and build lookup dictionary
            var taggedFilesLookup = new Dictionary<Guid, string>();
            // Parse errors are logged and swallowed, so a malformed chunk still saves whatever
            // entries were read before the failure, possibly none.
            try
            {
                var doc = XDocument.Load(taggedFilesPath);
                var root = doc.Root;
                
                if (root != null)
                {
                    foreach (var fileElement in root.Elements("file"))
                    {
                        var idAttr = fileElement.Attribute("id");
                        if (idAttr != null && Guid.TryParse(idAttr.Value, out var fileId))
                        {
                            var metadataElement = fileElement.Element("metadata");
                            if (metadataElement != null)
                            {
                                // Only the first item under metadata is checked; a Local Path item
                                // that is not first is skipped for that file.
                                var localPathElement = metadataElement.Element("item");
                                if (localPathElement?.Attribute("name")?.Value == "Local Path")
                                {
                                    var localPath = localPathElement.Value;
                                    if (!string.IsNullOrWhiteSpace(localPath))
                                    {
                                        // Indexer assignment means a repeated id keeps the last
                                        // path seen instead of throwing.
                                        taggedFilesLookup[fileId] = localPath;
                                    }
                                }
                            }
                        }
                    }
                    
                    Log.Info($"ReportXmlFile.BuildTaggedFilesLookup() extracted {taggedFilesLookup.Count} tagged files");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"ReportXmlFile.BuildTaggedFilesLookup() error parsing taggedFiles.xml: {ex.Message}");
            }

            // Save the lookup dictionary to the output folder
            SaveTaggedFilesLookup(outputFolder, taggedFilesLookup);

            // The returned offset is just past the closing taggedFiles tag, and zero means nothing
            // was extracted, so zero cannot be told apart from a section at the start.
            return taggedFilesEndFound.Value;
        }

        /// <summary>
        /// Loads a previously persisted tagged files lookup from disk
        /// </summary>
        /// <param name="outputFolder">The output folder containing the persisted lookup</param>
        /// <returns>The tagged files lookup dictionary, or an empty dictionary if not found</returns>
        public static Dictionary<Guid, string> LoadTaggedFilesLookup(string outputFolder)
        {
            var lookupPath = GetTaggedFilesLookupPath(outputFolder);
            
            if (!File.Exists(lookupPath))
            {
                Log.Warning($"ReportXmlFile.LoadTaggedFilesLookup() tagged files lookup not found at {lookupPath}");
                return new Dictionary<Guid, string>();
            }

            try
            {
                var json = File.ReadAllText(lookupPath);
                var lookup = JsonConvert.DeserializeObject<Dictionary<Guid, string>>(json);
                Log.Info($"ReportXmlFile.LoadTaggedFilesLookup() " +
                         $"loaded {lookup?.Count ?? 0} tagged files from {lookupPath}");
                // JSON that deserializes to null, such as the literal null, yields an empty lookup
                // rather than null.
                return lookup ?? new Dictionary<Guid, string>();
            }
            catch (Exception ex)
            {
                Log.Error($"ReportXmlFile.LoadTaggedFilesLookup() error loading tagged files lookup: {ex.Message}");
                // Unlike a missing file, a file that exists but cannot be read or parsed is
                // rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Saves the tagged files lookup dictionary to disk
        /// </summary>
        /// <param name="outputFolder">The output folder where the lookup should be saved</param>
        /// <param name="taggedFilesLookup">The lookup dictionary to persist</param>
        public static void SaveTaggedFilesLookup(string outputFolder, Dictionary<Guid, string> taggedFilesLookup)
        {
            var lookupPath = GetTaggedFilesLookupPath(outputFolder);
            
            try
            {
                var json = JsonConvert.SerializeObject(taggedFilesLookup, Formatting.Indented);
                // Any existing lookup file is overwritten, so a failed parse replaces an earlier
                // lookup with an empty one.
                File.WriteAllText(lookupPath, json);
                Log.Info($"ReportXmlFile.SaveTaggedFilesLookup() " +
                         $"saved {taggedFilesLookup.Count} tagged files to {lookupPath}");
            }
            catch (Exception ex)
            {
                Log.Error($"ReportXmlFile.SaveTaggedFilesLookup() error saving tagged files lookup: {ex.ToLogMessage(20)}");
                throw;
            }
        }
    }
}
