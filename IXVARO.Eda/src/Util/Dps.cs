using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;
using IXVARO.FileIdentification;
using IXVARO.LanguageRecognition;

namespace IXVARO.Eda.Util
{
    /// <summary>
    /// Static helpers for file type lookup, OCR eligibility and extracting single documents from
    /// containers and mail stores.
    /// </summary>
    public class Dps
    {
        /// <summary>
        /// Returns typed list of currently supported Image OCR file formats
        /// Those supported will change over time as we enhance the OCR engine
        /// and will need to be expanded in code as more enhancements are added.
        /// </summary>
        public static IEnumerable<int> ValidOcrFileTypes
        {
            // A new provider is created and the list rebuilt on every access, so callers that test
            // many types should keep the result.
            get
            {
                var fileProvider = FileIdentificationFactory.CreateFileIdentificationProvider();
                var validFileTypeIds = new List<int>();
                // Tiffs
                validFileTypeIds.AddRange(fileProvider.GetFileCatFileIds()[FileCategory.Img]);
                // Office 97-2003
                validFileTypeIds.AddRange(fileProvider.GetFileCatFileIds()[FileCategory.OfficeBin]);
                // Office 2007 or later OpenXML
                validFileTypeIds.AddRange(fileProvider.GetFileCatFileIds()[FileCategory.OfficeXml]);

                return validFileTypeIds;
            }
        }

        /// <summary>
        /// Where you want temporary file launch docs to go
        /// </summary>
        public static string FileLaunchCacheDirectory { get; private set; }

        /// <summary>
        /// The container type sets are computed once per process, when the type is first used.
        /// </summary>
        static Dps()
        {
            FileLaunchCacheDirectory = IXVARO.EdaCommon.Paths.EdaOtfCacheTempDir;
            // Container categories are archives, mail stores, forensic images, image segments and
            // UFDR.
            ContainerCats = FileCategoryExtensions.ArchiveCategories.Union(FileCategoryExtensions.MailStoreCategories).Union(FileCategoryExtensions.ForensicImageCategories).Union(FileCategoryExtensions.ForensicImageSegmentCategories).Union(FileCategoryExtensions.UfdrCategories);
            NonArchiveContainerFileTypes = GetFileTypesForFileCats(ContainerCats.Except(FileCategoryExtensions.ArchiveCategories));
            ContainerFileTypes = GetFileTypesForFileCats(ContainerCats);
            ArchiveFileTypes = GetFileTypesForFileCats(FileCategoryExtensions.ArchiveCategories);
        }

        public static IEnumerable<FileCategory> ContainerCats { get; private set; }

        public static IEnumerable<int> NonArchiveContainerFileTypes { get; private set; }
        public static IEnumerable<int> ContainerFileTypes { get; private set; }
        public static IEnumerable<int> ArchiveFileTypes { get; private set; }

        /// <summary>
        /// A HashSet is used so a file type listed under several categories appears only once.
        /// </summary>
        public static IEnumerable<int> GetFileTypesForFileCats(IEnumerable<FileCategory> fileCats)
        {
            var fileTypes = new HashSet<int>();

            var fileIdProvider = FileIdentificationFactory.CreateFileIdentificationProvider();

            foreach (var cat in fileCats)
            {
                fileTypes.UnionWith(fileIdProvider.GetFileCatFileIds()[cat]);
            }

            return fileTypes;
        }

        public static string GetLanguageFromLanguageId(int languageId)
        {
            return LanguageRecognitionResult.GetLanguageName((KnownLanguages)languageId);
        }

        /// <summary>
        /// Get a nice, human readable description for a passed file type
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static string GetFileTypeDescription(int fileType)
        {
            // The category output is discarded; only the description is returned.
            string fileCategory;
            return GetFileTypeCategoryAndDescription(fileType, out fileCategory);
        }

        /// <summary>
        /// Get a nice, human readable description for a passed file type
        /// </summary>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static string GetFileTypeCategoryAndDescription(int fileType, out string fileCategory)
        {
            // Identification failures become UnsupportedFileIdException, which keeps the original
            // exception as its inner one.
            try
            {
                var fileIdProvider = FileIdentificationFactory.CreateFileIdentificationProvider();

                var result = fileIdProvider.IdentifyFileType(fileType);

                fileCategory = result.FileCategory.ToString();

                return result.FileTypeDescription;
            }
            catch (FileIdentificationException fileIdException)
            {
                throw new UnsupportedFileIdException($"FileType {fileType} is unsupported or lacks a definition", fileIdException);
            }
        }

        /// <summary>
        /// Gets all file type descriptions
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, string> GetAllDescriptions()
        {
            return FileIdentificationFactory.CreateFileIdentificationProvider().GetAllDescriptions();
        }

        /// <summary>
        /// Gets Dict of all extensions 
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, string[]> GetAllExtensions()
        {
            return FileIdentificationFactory.CreateFileIdentificationProvider().GetAllExtensions();
        }

        public static bool IsValidOcrFileType(int fileType)
        {
            return ValidOcrFileTypes.Contains(fileType);
        }

        /// <summary>
        /// Extracts a document from its container when it lives in one and returns the full path
        /// of the file on disk.
        /// </summary>
        /// <returns>The full path of the extracted or copied file, or the original path when
        /// no extraction is needed.</returns>
        public static string ExtractFile(IEdaCase currentCase, int inventoryId, DpsDocument doc=null, string outputDirectory = "", Func<bool> canceller = null, bool forceCopy = false)
        {
            // With no output directory, a fresh unique extraction directory is generated so
            // concurrent extractions do not overwrite each other.
            if (string.IsNullOrEmpty(outputDirectory))
            {
                outputDirectory = FileExpander.GenerateUniqueExtractionDirectory();
            }

            string filename = string.Empty; //Holds name of actual file.
            string ancestryUri = string.Empty; //String identifying UniqueID, type and such
            string extractedFile = string.Empty; //string holding only the filename of the extracted file on success
            string ancestryFilename = string.Empty;

            int startingPointIndex = 0;
            bool isOst2013;
            bool isExtendedDecrypt = false;

            InventoryItem item = currentCase.InventoryItemModel.GetInventoryItem(inventoryId);
            // Throws for an unknown id rather than returning a path.
            if (item == null)
            {
                throw new ArgumentException($"Document @id: {inventoryId} not found. The document has likely been deleted");
            }
            filename = currentCase.DirectoryEntryModel.GetFullFilePathForRootItem(item.InventoryPid);

            ancestryUri = item.CompositeUri ?? "";
            ancestryFilename = item.CompositeName ?? "";
            // The target name is shortened to 32 characters and made Windows-safe; any container
            // it comes from is extracted to this path.
            extractedFile = Path.Combine(outputDirectory, item.Filename.ShortenFileName(32).ToSafeWindowsFileName("_"));

            // if our item is a root to a mail store, we need to determine if the mail store has been cached.
            // if it has, we need to extract from the cached pst file instead.
            MailStoreCacheData cacheData = currentCase.MailStoreModel.GetMailStoreCacheData(item.ContainerId);
            // The cached mail store is used only for items inside the store, not the store item
            // itself, and only once caching has completed.
            if (cacheData != null && item.Id != item.ContainerId && cacheData.IsCached)
            {
                filename = Path.Combine(currentCase.HomeDir, cacheData.CachePath);

                // Get the composite Uri level of the inventory item
                // This value might be different with the cached pst from ost2013 since there will be an additional parent in the 
                // items composite uri
                InventoryItem ancestor = currentCase.InventoryItemModel.GetInventoryItem(item.ContainerId);
                // Navigation starts at the store's level in the composite URI, because a cached
                // OST 2013 store adds an extra parent to it.
                startingPointIndex = ancestor.Lvl;
                isExtendedDecrypt = ancestor.Decrypted;
            }

            InventoryItem parentItem = item;
            // Walks up the parent chain to find whether any ancestor, including the item itself,
            // is an OST 2013 store; the walk ends at the root when Pid finds no item.
            do
            {
                isOst2013 = FileCategoryExtensions.IsOst2013(parentItem.FileType);
                parentItem = currentCase.InventoryItemModel.GetInventoryItem(parentItem.Pid);
            }
            while (!isOst2013 && (parentItem != null));

            if (string.IsNullOrEmpty(extractedFile))
            {
                throw new ArgumentException("No output file was specified for the extractor!");
            }

            // Extracting from archive
            if (!string.IsNullOrWhiteSpace(ancestryUri))
            {
                var uriNavigator = UriNavigator.CreateNavigator(ancestryUri, ancestryFilename, extractedFile);
                    //lets us drill into specific points of generic classes and find out what
                //type of container the file is in. Used to call the correct expander on the file
                uriNavigator.CurrentPointIndex = startingPointIndex; //Indexed at 0, so 0 = the file.
                uriNavigator.CurrentPoint.IsDecrypted = isExtendedDecrypt; // seed the decrypted property to know if the file should be extractable
                try
                {
                    ExtractFile(filename, uriNavigator, currentCase.Properties.PstIngestionTool, canceller, isOst2013: isOst2013);
                    //if the doc has a date, update it with the extracted dates (even if the extracted date is the earliest mac date)
                    doc?.UpdateDates(
                        uriNavigator.CurrentPoint.Created,
                        uriNavigator.CurrentPoint.LastMod,
                        uriNavigator.CurrentPoint.DateSource
                    );
                }
                catch (Exception ex)
                {
                    // Only the decryption case in PowerPoint attachments gets a replacement
                    // exception; every other failure is rethrown unchanged.
                    var additionalException = HandlePPtDecryptionIssue(currentCase, inventoryId, ex);
                    if (additionalException == null)
                    {
                        throw;
                    }

                    throw additionalException;
                }
            }
            else if (filename.IsLongPath() | forceCopy) //Need to copy the file to this location now because the file is at a long path
            {
                //and we will be deleting the extraction directory temporarily later.
                Directory.CreateDirectory(outputDirectory);
                FileExtensions.Copy(filename, extractedFile, true);
            }
            else //nothing special needs to be done with this file
            {
                // The original path is returned, so callers must not delete or change it as if it
                // were a temporary copy.
                extractedFile = filename;
            }

            return extractedFile;
        }

        /// <summary>
        /// The expander is disposed after each extraction; the optional canceller is polled through
        /// its CheckForCancel event.
        /// </summary>
        private static void ExtractFile(string rootFilename, UriNavigator navigator, PstIngestionTools pstIngestionTool, Func<bool> canceller = null, bool isOst2013 = false)
        {
            using (var fileExpander = new FileExpander())
            {
                fileExpander.PstExpanderOptions.PstIngestionTool = pstIngestionTool;

                if (canceller != null)
                {
                    fileExpander.CheckForCancel += () => { return canceller(); };
                }

                fileExpander.ExtractFile(rootFilename, null, navigator, true, isOst2013);
            }
        }

        /// <summary>
        /// Returns a replacement exception only for an InvalidDataException with this exact message
        /// whose parent is a decrypted PowerPoint file; otherwise returns null so the caller
        /// rethrows the original.
        /// </summary>
        public static Exception HandlePPtDecryptionIssue(IEdaCase currentCase, int inventoryId, Exception ex)
        {
            //Looking for this exception
            // InvalidDataException: Found invalid data while decoding.
            // Lit.Error = IXVAROException Invalid Data
            if (!(ex is InvalidDataException))
            {
                return null;
            }

            // The check matches the full message text, so a differently worded message from the
            // decoder is not recognized.
            if (ex.Message != "Found invalid data while decoding.") //There is no more specific message we can base this on
            {
                return null;
            }


            InventoryItem invItem = currentCase.InventoryItemModel.GetInventoryItem(inventoryId);
            if (invItem == null)
            {
                return null;
            }

            invItem = currentCase.InventoryItemModel.GetInventoryItem(invItem.Pid);
            if (invItem == null)
            {
                return null;
            }

            if (invItem.FileType != WellKnownFileType.MsPowerPointSlidesOle
             && invItem.FileType != WellKnownFileType.MsPowerPointSlidesXml
             && invItem.FileType != WellKnownFileType.MsPowerPointSlidesMacBinary)
            {
                return null;
            }

            if (!invItem.Decrypted)
            {
                return null;
            }

            // The parent's entry asks for the document to be decrypted again; the original
            // exception is kept as the inner one.
            var newEx = new Exception("Reprocessing is required to resolve issues with attachment extraction", ex);

            //log an exception. Unfortunately, this exception will be beaten out by the extraction error if the extraction was from nested data.
            ExceptionItem foundExItem = currentCase.ExceptionsModel.GetExceptionItem(invItem.Id, EdaExceptionType.ReprocessingRequired);
            // Only one ReprocessingRequired exception is recorded per parent, so repeated failed
            // extractions do not add duplicates.
            if (foundExItem == null)
            {
                var exItem = new ExceptionItem()
                {
                    InventoryId = invItem.Id,
                    SourceId = invItem.SourceId,
                    Activity = Activities.DataExtraction,
                    Category = EdaExceptionCategory.ExpansionError,
                    ExceptionType = EdaExceptionType.ReprocessingRequired,
                    Message = newEx.Message,
                    Detail = $"This document needs to be decrypted again to be able to extract its attachments\n\n{ex.ToLogMessage()}",
                    ProcSessId = 0
                };

                currentCase.ExceptionsModel.AddException(exItem);
            }

            return newEx;
        }

        /// <summary>
        /// Determines if the item is a child of a mailstore
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool IsInventoryItemFromMailStore(InventoryItem item)
        {
            return FileCats.IsMailStore(item.Originator);
        }

        /// <summary>
        /// Determines if file exists if given a long path name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool ExtendedFileExists(string fileName)
        {
            return FileExtensions.Exists(fileName);
        }
    }
}
