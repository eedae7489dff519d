using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Util;
using IXVARO.Dps;
using IXVARO.Dps.Extractors;
using IXVARO.Dps.Mail;
using IXVARO.Dps.Mail.Meta;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Inventory;
using IXVARO.FileIdentification;
using IoPath = System.IO.Path;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Pulls single items out of their evidence files into temp files, choosing an extractor by the
    /// mail store category or the first URI provider, and saves message content as HTML or MHTML.
    /// Temp files build up in TempFiles until DeleteTempFiles or Dispose runs.
    /// </summary>
    public class FileExtractor : IDisposable
    {
        private readonly ExtractorBase _genericExtractor;
        private readonly ExtractorBase _pstExtractor;
        private readonly ExtractorBase _nsfExtractor;
        private readonly ExtractorBase _mimeStoreExtractor;
        private readonly ExtractorBase _msgExtractor;
        private readonly ExtractorBase _mimeFileExtractor;
        private readonly ExtractorBase _imageExtractor;
        private readonly ExtractorBase _archiveExtractor;
        private int _currentInventoryPid;
        private string _currentSourceFile;

        /// <summary>
        /// Pushed by each ExtractFile call with every navigator point that left a temp file behind;
        /// drained in LIFO order by DeleteTempFiles.
        /// </summary>
        public Stack<string> TempFiles { get; private set; }

        public bool WriteStubsOnly { get; set; }

        public IEdaCase ParentCase { get; private set; }

        public string TempDirectory { get; private set; }

        public string OutputFileTitle { get; set; }

        /// <summary>
        /// Passes straight through to the NSF extractor, so it only affects Notes store extraction.
        /// </summary>
        public bool IncludeLotusNotesDxl
        {
            get { return _nsfExtractor.ExtractDxlWithMessageContent; }
            set { _nsfExtractor.ExtractDxlWithMessageContent = value; }
        }

        #region Message content support

        /// <summary>
        /// Cache the mailstore-related data to avoid excessive database hits
        /// </summary>
        private Dictionary<int, CachedContainer /*FileCategory, ContainerId, FileName*/> _containerCache = new Dictionary<int, CachedContainer>();

        /// <summary>
        /// Cache the most recently query container data (subject to be removed on a FIFO basis)
        /// </summary>
        private CachedContainer _currentContainer = new CachedContainer();

        /// <summary>
        /// PST Expander for fallback use cases
        /// </summary>
        private readonly PstNetPstExpander _fallbackPstExpander = new PstNetPstExpander();

        #endregion // Message content support

        /// <summary>
        /// A blank tempDirectory falls back to Paths.EdaExportTempDir, and the directory is created
        /// if missing. Every extractor gets the same temp directory, case passwords and PST
        /// ingestion tool.
        /// </summary>
        public FileExtractor(IEdaCase parentCase, string tempDirectory = "")
        {
            TempFiles = new Stack<string>();

            ParentCase = parentCase;

            OutputFileTitle = "";

            if (string.IsNullOrWhiteSpace(tempDirectory))
            {
                tempDirectory = Paths.EdaExportTempDir;
            }

            // Check to make sure the directory doesn't already exist
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }

            TempDirectory = tempDirectory;

            _genericExtractor = new GenericExtractor
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _pstExtractor = new PstExtractor // Outlook PST and/or OST file (extracts MsgExpander, MimeFileExpander, CompoundDoc, and ICal)
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _nsfExtractor = new NsfExtractor // Notes NSF (extracts NsfExpander and MimeFileExpander)
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _mimeStoreExtractor = new MimeStoreExtractor // MBOX/EML/Mail dir (extracts MimeExpander and MimeFileExpander)
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _msgExtractor = new MsgExtractor // Individual MSG (extracts MsgExpander, MimeFileExpander, and CompoundDoc)
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _mimeFileExtractor = new MimeFileExtractor // Individual EML/MHT file (extracts MimeFileExpander and MimeSubFileExpander) MIME_FILE_EXPANDER
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _imageExtractor = new ForensicImageExtractor // Raw forensic image (extracts ForensicImageExpander)
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
            _archiveExtractor = new ArchiveExtractor // Zip/Tar/Rar/Cab
            {
                TempDirectory = tempDirectory,
                Passwords = parentCase.Properties.Passwords,
                PstIngestionTool = ParentCase.Properties.PstIngestionTool
            };
        }

        /// <summary>
        /// Resolves the evidence path only when InventoryPid changes, so runs of items from the
        /// same root file skip the directory lookup. An item that is its own container is passed
        /// containerId 0, which sends it down the non-store branch.
        /// </summary>
        public string ExtractFile(InventoryItem item)
        {
            // Check to see if we're extracting a different family/file
            if (_currentInventoryPid != item.InventoryPid)
            {
                // Get the file path and load its expander
                _currentSourceFile = GetInventoryPidPath(item.InventoryPid);
                _currentInventoryPid = item.InventoryPid;
            }

            try
            {
                return ExtractFile(_currentSourceFile, item.CompositeUri, item.CompositeName, item.ContainerId == item.Id ? 0 : item.ContainerId);
            }
            catch (Exception ex)
            {
                // A decryption-related failure may be swapped for the exception returned here;
                // otherwise the original is rethrown with its stack trace intact.
                var pgEx = Util.Dps.HandlePPtDecryptionIssue(ParentCase, item.Id, ex);
                if (pgEx != null)
                {
                    throw pgEx;
                }

                throw;
            }
        }

        /// <summary>
        /// A blank OutputFileTitle gives a new GUID name, so calls never collide; a set title
        /// reuses one fixed path and later extractions overwrite it.
        /// </summary>
        public string ExtractFile(string sourceFileName, string compositeUri, string compositeName, int containerId)
        {
            // If the output name wasn't set, just use the sourceFile's name
            string outputName;

            if (String.IsNullOrWhiteSpace(OutputFileTitle))
            {
                outputName = IoPath.Combine(TempDirectory, Guid.NewGuid().ToString());
            }
            else
            {
                outputName = IoPath.Combine(TempDirectory, OutputFileTitle);
            }

            // The temp directory is checked again here because it may have been removed since
            // construction.
            if (!Directory.Exists(TempDirectory))
            {
                Directory.CreateDirectory(TempDirectory);
            }

            return ExtractFile(sourceFileName, compositeUri, compositeName, containerId, outputName);
        }

        /// <summary>
        /// Returns the navigator's OutputFile, which the chosen extractor may set to a path other
        /// than outputFileName.
        /// </summary>
        public string ExtractFile(string sourceFileName, string compositeUri, string compositeName, int containerId, string outputFileName)
        {
            var navigator = UriNavigator.CreateNavigator(compositeUri, compositeName, outputFileName);
            // Stub mode writes placeholder text and skips extraction and temp-file tracking
            // altogether.
            if (WriteStubsOnly)
            {
                File.WriteAllText(outputFileName, "Blah");
                return outputFileName;
            }

            CachedContainer cachedContainerData = null;
            if (containerId > 0)
            {
                cachedContainerData = GetCachedContainer(containerId);
            }

            /*
             * One important caveat here is that extract file gets the whole proprietary store passed to it (e.g., nsfx or psti) and the extraction from that
             * point must me performed at a specific level. This requires us to set the UriPoint to that level before proceding. The navigator already extracts
             * those levels but we must take into account the sourceFileName and the cached container (i.e., for proprietary stores)
             */

            // Proprietary store
            if (cachedContainerData != null)
            {
                // Starts navigation at the store's level in the URI, because the extractor is
                // handed the whole store file and the levels above it have already been resolved.
                navigator.CurrentPointIndex = cachedContainerData.Level;
                navigator.CurrentPoint.IsDecrypted = cachedContainerData.IsDecrypted;
                if (cachedContainerData.FileCat.IsOutlookStore())
                {
                    try
                    {
                        // On a NullReferenceException the PST is read again with the fallback
                        // expander. Any other exception propagates.
                        _pstExtractor.Extract(cachedContainerData.FileName, navigator);
                    }
                    catch (NullReferenceException)
                    {
                        _fallbackPstExpander.ExtractFile(cachedContainerData.FileName, null, navigator);
                    }
                }
                else if (cachedContainerData.FileCat.IsNotesStore())
                {
                    _nsfExtractor.Extract(cachedContainerData.FileName, navigator);
                }
                else if (cachedContainerData.FileCat.IsMimeMailStore())
                {
                    _mimeStoreExtractor.Extract(cachedContainerData.FileName, navigator);
                }
                else if (cachedContainerData.FileCat.IsArchive())
                {
                    _archiveExtractor.Extract(cachedContainerData.FileName, navigator);
                }
                else
                {
                    // A container whose category is not a known store or archive is read from
                    // sourceFileName, not from the container's own file.
                    _genericExtractor.Extract(sourceFileName, navigator);
                }
            }
            // MSG or MIME File
            else if (navigator.First().Provider == Expanders.MsgExpander)
            {
                _msgExtractor.Extract(sourceFileName, navigator);
            }
            else if (navigator.First().Provider == Expanders.MimeMessageExpander)
            {
                _mimeFileExtractor.Extract(sourceFileName, navigator);
            }
            // Forensic image
            else if (navigator.First().Provider == Expanders.E01EncaseExpander)
            {
                _imageExtractor.Extract(sourceFileName, navigator);
            }
            else if (navigator.First().Provider == Expanders.RawForensicImageExpander)
            {
                _imageExtractor.Extract(sourceFileName, navigator);
            }
            else if (IsArchiveExpander(navigator.First().Provider))
            {
                _archiveExtractor.Extract(sourceFileName, navigator);
            }
            // Everything else
            else
            {
                _genericExtractor.Extract(sourceFileName, navigator);
            }

            // Queue the temp files for deletion when done
            foreach (var point in navigator.Where(p => !string.IsNullOrEmpty(p.TempFile)))
            {
                TempFiles.Push(point.TempFile);
            }

            return navigator.OutputFile;
        }

        public void DeleteTempFiles()
        {
            // A failed delete is dropped and not retried; the path has already been popped, so it
            // is no longer tracked.
            while (TempFiles.Count > 0)
            {
                // Remove the file and try to delete it
                string tempFile = TempFiles.Pop();
                if (File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception)
                    {
                        //NOOP: This will be logged to the main agentprocessorbase
                    }
                }
            }
        }

        /// <summary>
        /// Caches the source path per InventoryPid in the same way as ExtractFile(InventoryItem).
        /// </summary>
        internal MessageContent ExtractMessageContent(InventoryItem item)
        {
            // Check to see if we're extracting a different family/file
            if (_currentInventoryPid != item.InventoryPid)
            {
                // Get the file path and load its expander
                _currentSourceFile = GetInventoryPidPath(item.InventoryPid);
                _currentInventoryPid = item.InventoryPid;
            }

            return ExtractMessageContent(_currentSourceFile, (FileCategory)item.FileCat, item.CompositeUri, item.CompositeName, item.MailStoreId);
        }

        /// <summary>
        /// When an already extracted native file exists, it is parsed in place of the source and
        /// navigation starts past the last URI point. Email and Msg use the MSG extractor and every
        /// other category the MIME file extractor. Without one, the category picks the extractor:
        /// Msg, Mht, then mailstore, then Email. Any other category with mailstoreId 0 throws.
        /// </summary>
        internal MessageContent ExtractMessageContent(string sourceFileName, FileCategory fileCat, string compositeUri, string compositeName, int mailstoreId, string extractedNativeFilePath = "")
        {
            var hasExtractedNativeFile = File.Exists(extractedNativeFilePath);
            var nativeFile = hasExtractedNativeFile ? extractedNativeFilePath : sourceFileName;

            ExtractorBase extractor = null;
            UriNavigator navigator;
            if (!string.IsNullOrEmpty(compositeUri))
            {
                navigator = UriNavigator.CreateNavigator(compositeUri, compositeName);
            }
            else
            {
                navigator = UriNavigator.CreateNavigator();
            }

            if (hasExtractedNativeFile)
            {
                // Setting the index to Count means no URI levels are left to walk; the file itself
                // is the message.
                navigator.CurrentPointIndex = navigator.Count;
                extractor = fileCat == FileCategory.OutlookItem || fileCat == FileCategory.MailFileMsg ? _msgExtractor : _mimeFileExtractor;
            }
            else
            {
                if (fileCat == FileCategory.MailFileMsg)
                {
                    // Individual MSG
                    extractor = _msgExtractor;
                    navigator.CurrentPointIndex = navigator.Count;
                }
                else if (fileCat == FileCategory.MailFileMime)
                {
                    // Individual MHT
                    extractor = _mimeFileExtractor;
                    navigator.CurrentPointIndex = navigator.Count;
                }
                else if (mailstoreId > 0)
                {
                    // GetCachedContainer returns null for an unknown mailstore id, and the
                    // property reads below would then throw.
                    CachedContainer cachedContainerData = GetCachedContainer(mailstoreId);
                    //Extract the email
                    if (cachedContainerData.FileCat == FileCategory.OutlookStore)
                    {
                        extractor = _pstExtractor;
                    }
                    else if (cachedContainerData.FileCat == FileCategory.LotusNotesStore)
                    {
                        extractor = _nsfExtractor;
                    }
                    else if (cachedContainerData.FileCat.IsMimeMailStore())
                    {
                        extractor = _mimeStoreExtractor;
                    }
                    navigator.CurrentPointIndex = cachedContainerData.Level;
                    // The store file replaces the source file, since navigation starts at the
                    // store's level.
                    nativeFile = cachedContainerData.FileName;
                }
                // If it was an MSG, then MSG is both the standard and extended metadata, so skip the level
                else if (fileCat == FileCategory.OutlookItem)
                {
                    navigator.CurrentPointIndex = navigator.Count;
                    extractor = _msgExtractor;
                }
            }

            if (extractor == null)
            {
                throw new ArgumentException($"There is no message content extract associated with file category: {fileCat}");
            }
            if (string.IsNullOrEmpty(nativeFile))
            {
                throw new ArgumentException("Could not locate the root container to extract the message content");
            }

            try
            {
                return extractor.ExtractMessageContent(nativeFile, navigator);
            }
            catch (NullReferenceException)
            {
                // There was an issue parsing the message content, so we'll need to fallback and do an HTML extraction to get the body
                if (extractor is PstExtractor && fileCat != FileCategory.MailFileMsg)
                {
                    return FallbackExtractPstMessageContent(nativeFile, navigator, compositeUri, compositeName, mailstoreId);
                }

                throw;
            }
        }

        /// <summary>
        /// Writes the body to a temp file with the fallback expander, then re-parses it as an MSG,
        /// so it goes through the extracted-native-file path. The navigator's output file is
        /// restored and the temp file deleted even when parsing fails.
        /// </summary>
        private MessageContent FallbackExtractPstMessageContent(string sourcePstName, UriNavigator navigator, string compositeUri, string compositeName, int mailstoreId)
        {
            string tempHtmlFile = IoPath.GetTempFileName();
            string origOutputFile = navigator.OutputFile;
            try
            {
                // Extract the HTML body from the PST
                navigator.OutputFile = tempHtmlFile;
                _fallbackPstExpander.ExtractFile(sourcePstName, null, navigator);

                // Re-Parse the extracted HTML body
                return ExtractMessageContent(navigator.OutputFile, FileCategory.MailFileMsg, compositeUri, compositeName, mailstoreId);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                navigator.OutputFile = origOutputFile; // Pop the temp html body off
                File.Delete(tempHtmlFile);
            }
        }

        /// <summary>
        /// Overwrites the standard metadata with the export document's values and shifts dates from
        /// UTC into the case time zone. DateTime.MinValue marks an absent date and is left
        /// unconverted. A null Sent becomes MinValue. The MessageContent passed in is changed in
        /// place.
        /// </summary>
        internal string SaveMessageContent(ExportDocument exportDoc, MessageContent messageContent, MessageFormats targetFormat, bool useStandardHeaders = false)
        {
            #region Update standard metadata

            MessageContent msgContent = messageContent;
            var stdMeta = new Standard
            {
                From = exportDoc.From,
                Subject = exportDoc.EmailSubject,
                Sent = exportDoc.Sent == null ? DateTime.MinValue : exportDoc.Sent.Value.UtcToTimeZone(ParentCase.Properties.TimeZoneId),
                To = exportDoc.To,
                Cc = exportDoc.CC,
                Bcc = exportDoc.BCC,
                Attachments = exportDoc.Attach
            };
            MetaContainerBase md;

            msgContent.StandardMetadata = stdMeta;
            messageContent.MessageClass = exportDoc.MsgClass;
            md = messageContent.ExtendedMetadata;

            if (md != null)
            {
                if (md is Appointment)
                {
                    var apptMeta = md as Appointment;
                    if (apptMeta.StartTime != DateTime.MinValue)
                    {
                        apptMeta.StartTime = apptMeta.StartTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    if (apptMeta.EndTime != DateTime.MinValue)
                    {
                        apptMeta.EndTime = apptMeta.EndTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                }
                else if (md is Journal)
                {
                    var journalMeta = md as Journal;
                    if (journalMeta.StartTime != DateTime.MinValue)
                    {
                        journalMeta.StartTime = journalMeta.StartTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    if (journalMeta.EndTime != DateTime.MinValue)
                    {
                        journalMeta.EndTime = journalMeta.EndTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                }
                else if (md is IXVARO.Dps.Mail.Meta.Task)
                {
                    var taskMeta = md as IXVARO.Dps.Mail.Meta.Task;
                    if (taskMeta.DueDate != DateTime.MinValue)
                    {
                        taskMeta.DueDate = taskMeta.DueDate.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    if (taskMeta.StartDate != DateTime.MinValue)
                    {
                        taskMeta.StartDate = taskMeta.StartDate.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    if (taskMeta.CompletedDate != DateTime.MinValue)
                    {
                        taskMeta.CompletedDate = taskMeta.CompletedDate.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    // Occurence dates
                    if (taskMeta.CommonStartTime != DateTime.MinValue)
                    {
                        taskMeta.CommonStartTime = taskMeta.CommonStartTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                    if (taskMeta.CommonEndTime != DateTime.MinValue)
                    {
                        taskMeta.CommonEndTime = taskMeta.CommonEndTime.UtcToTimeZone(ParentCase.Properties.TimeZoneId);
                    }
                }
            }

            #endregion // Update standard metadata

            return SaveMessageContent(messageContent, targetFormat, useStandardHeaders);
        }

        /// <summary>
        /// Only Html and Mhtml are accepted; any other format throws before a file is written.
        /// </summary>
        internal string SaveMessageContent(MessageContent messageContent, MessageFormats targetFormat, bool useStandardHeaders = false)
        {
            var messageClassMapping = DpsEmail.GetMessageClassMapping(messageContent.MessageClass);
            var tempOutput = GetOutputFilename();

            if (targetFormat == MessageFormats.Html)
            {
                MessageConverter.ConvertToHtml(tempOutput, messageClassMapping, messageContent, useStandardHeaders);
            }
            else if (targetFormat == MessageFormats.Mhtml)
            {
                MessageConverter.ConvertToMhtml(tempOutput, messageClassMapping, messageContent, useStandardHeaders);
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid MessageFormat ({0}) passed to SaveMessageContent", targetFormat));
            }

            return tempOutput;
        }

        /// <summary>
        /// Uses the same naming rule as ExtractFile: a GUID when the title is blank, otherwise a
        /// fixed path that repeated saves overwrite.
        /// </summary>
        private string GetOutputFilename()
        {
            if (string.IsNullOrWhiteSpace(OutputFileTitle))
            {
                return IoPath.Combine(TempDirectory, Guid.NewGuid().ToString());
            }

            return IoPath.Combine(TempDirectory, OutputFileTitle);
        }

        #region Temp Extraction Code

        /// <summary>
        /// Only these providers are sent to the archive extractor; a provider missing from this
        /// list falls through to the generic extractor.
        /// </summary>
        private bool IsArchiveExpander(Expanders expander)
        {
            // If we often find ourselves in a situation where an IsArchiveExpander check is required, 
            // that may be a flag that this method should be moved to extension method
            if (expander == Expanders.RarExpander)
            {
                return true;
            }
            if (expander == Expanders.PkExpander) // intentionally in caps
            {
                return true;
            }
            if (expander == Expanders.SevenZipExpander)
            {
                return true;
            }
            if (expander == Expanders.TarExpander)
            {
                return true;
            }
            if (expander == Expanders.SevenZipExpander)
            {
                return true;
            }
            if (expander == Expanders.SevenZipExpander)
            {
                return true;
            }
            if (expander == Expanders.TarBzExpander)
            {
                return true;
            }
            if (expander == Expanders.Bz2Expander)
            {
                return true;
            }
            if (expander == Expanders.GzExpander) // intentionally in caps
            {
                return true;
            }
            if (expander == Expanders.TarGzExpander)
            {
                return true;
            }
            if (expander == Expanders.TarGzExpander)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Uses the root item's full path from the directory model instead of joining hierarchy
        /// segments, so UNC roots are kept intact.
        /// </summary>
        private string GetInventoryPidPath(int inventoryPid)
        {
            /*
             * Evidence item (path + file)
             * To account for UNC paths, we need to walk up the tree from the node that we pulled up, because we don't actually have
             * a valid path to it via the hierarchy/directory model. So if we have rootdestpath path + aucaseid.dat + some random facility,
             * we can't let DpsPath.Combine mess it up for us.
             */
            return ParentCase.DirectoryEntryModel.GetFullFilePathForRootItem(inventoryPid);
        }

        #endregion Temp Extraction Code

        #region Message content support

        /// <summary>
        /// Retrieves and caches the mailstore details based on the supplied containerId
        /// </summary>
        /// <param name="containerId">Model id referencing a mailstore asset</param>
        /// <returns></returns>
        private CachedContainer GetCachedContainer(int containerId)
        {
            // If it's the "special id" ignore it and return the default current container object
            if (_currentContainer != null && _currentContainer.ContainerId == containerId)
            {
                return _currentContainer;
            }

            // Try to get it from the collection
            CachedContainer cachedContainerData;
            // A hit also becomes the current container, so repeated lookups of the same id skip
            // the dictionary.
            if (_containerCache.TryGetValue(containerId, out cachedContainerData))
            {
                _currentContainer = cachedContainerData;
                return cachedContainerData;
            }

            // Otherwise, cache it
            cachedContainerData = CacheContainer(containerId);
            // But only mark it as current if it worked (we don't want to null it out, if we fail)
            if (cachedContainerData != null)
            {
                // A failed lookup is not cached, so the same id queries the database again on the
                // next call.
                _currentContainer = cachedContainerData;
            }

            return cachedContainerData;
        }

        /// <summary>
        /// Queries the database and caches mailstore data for later use
        /// </summary>
        /// <param name="containerId">MailstoreId in the model</param>
        /// <returns>Sql data of the mailstore</returns>
        private CachedContainer CacheContainer(int containerId)
        {
            // Cache it (do it in the code, not the DB since it makes it easier to read)
            MailStoreData mailStoreData = ParentCase.MailStoreModel.GetMailStoreData(containerId);
            // In case another agent wrote the mailstore data, but the session container id actually has nothing to do with the case db
            if (mailStoreData == null)
            {
                return null;
            }

            var data = new CachedContainer
            {
                Level = mailStoreData.Level,
                FileCat = (FileCategory)mailStoreData.FileCategory,
                ContainerId = mailStoreData.ContainerId,
                IsDecrypted = mailStoreData.IsDecrypted
            };

            // Return the cached file
            if (mailStoreData.IsCached)
            {
                // A cached store is read from its copy under the case home directory, not from its
                // original location.
                data.FileName = IoPath.Combine(ParentCase.HomeDir, mailStoreData.CachePath);
            }
            else
            {
                // Add a trailing slash if needed
                var directory = IoPath.IsPathRooted(mailStoreData.Directory) && !mailStoreData.Directory.Contains(IoPath.DirectorySeparatorChar) ? mailStoreData.Directory + IoPath.DirectorySeparatorChar : mailStoreData.Directory;
                data.FileName = IoPath.Combine(directory, mailStoreData.FileName);
            }

            // Dictionary.Add throws if the id is already present; ids are only added after a cache
            // miss.
            _containerCache.Add(data.ContainerId, data);
            return data;
        }

        #endregion // Message content support

        /// <summary>
        /// Store details needed to reopen an item: the file to open, the URI level it sits at, and
        /// its decryption state.
        /// </summary>
        private class CachedContainer
        {
            public string FileName { get; set; }
            public int ContainerId { get; set; }
            public FileCategory FileCat { get; set; }
            public int Level { get; set; }
            public bool IsDecrypted { get; set; }
        }

        #region Dispose

        // Dispose pattern was implemented per http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
        public void Dispose()
        {
            Dispose(true);

            // Suppress GC finalizer since we've already cleaned up anything that needs to be disposed
            GC.SuppressFinalize(this);
        }

        // Implement a destructor /or finalizer that can clean up the object if Dispose is not called beforehand
        ~FileExtractor()
        {
            // The finalizer passes false, so it neither disposes extractors nor deletes temp
            // files.
            Dispose(false);
        }

        // NOTE: Do not make this method public, as this is not where you dispose of the object from
        //       Always dispose using Dispose()
        protected virtual void Dispose(bool disposing)
        {
            // The generic extractor is not disposed here. Temp files are deleted only after the
            // extractors are disposed, since the extractors may still hold them open.
            if (disposing)
            {
                // Dispose all unmanaged types
                if (_pstExtractor != null)
                {
                    _pstExtractor.Dispose();
                }
                if (_nsfExtractor != null)
                {
                    _nsfExtractor.Dispose();
                }
                if (_mimeStoreExtractor != null)
                {
                    _mimeStoreExtractor.Dispose();
                }
                if (_archiveExtractor != null)
                {
                    _archiveExtractor.Dispose();
                }
                if (_msgExtractor != null)
                {
                    _msgExtractor.Dispose();
                }
                if (_mimeFileExtractor != null)
                {
                    _mimeFileExtractor.Dispose();
                }
                if (_imageExtractor != null)
                {
                    _imageExtractor.Dispose();
                }

                // Dispose managed resources
                DeleteTempFiles();
            }
        }

        #endregion
    }
}
