/*
 * Imports a batch of documents into an IXVARO case. It opens the case, makes sure the tag field
 * exists, and then handles each document in turn. For each one it creates a case document, fills
 * in its metadata and file-type data, saves it, and moves the source file to the case's native
 * location. File-type data comes from identifying the file and then looking up its application
 * name in a database whose connection string the caller passes in. A single progress object
 * collects completed sizes and per-document errors, and the last report marks the batch complete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro.Document;
using VELMELIA.Logging;
using IXVARO.FileIdentification;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Fields;

namespace DiscoveryPortal.Ixvaro.Api
{
    public class IxvaroImporter : IIxvaroImporter
    {
        /// <summary>
        /// Query template where {0} takes the identified file type; the subquery maps that index to
        /// an app code, and the outer query returns that app's name.
        /// </summary>
        private const string GetAppNameQuery = @"SELECT [_AppName] FROM [tblApps] WHERE [_AppCode] = 
                                                (SELECT [_fiAppID] FROM [tblFileTypes] WHERE [_fiIndex] = {0})";

        /// <summary>
        /// Reads the shared property IxvaroFileTypeDatabase; GetEncryptedFtmConnectionString
        /// returns the stored value unchanged.
        /// </summary>
        private const string GetFtmConfigurationStringQuery = "SELECT [Value] FROM [EdaSharedProperties] WHERE [Name] = 'IxvaroFileTypeDatabase'";

        /// <summary>
        /// Created once in the constructor and reused for every file identified across calls.
        /// </summary>
        private readonly IFileIdentificationProvider fileIdProvider;
        private readonly IxvaroIntegration ixvaroIntegration;

        public IxvaroImporter()
        {
            this.ixvaroIntegration = new IxvaroIntegration();
            this.fileIdProvider = FileIdentificationFactory.CreateFileIdentificationProvider();
        }

        #region Private Methods

        /// <summary>
        /// Returns false without changing anything if a field with that name already exists,
        /// compared ignoring case under the current culture; otherwise it creates a tag field and
        /// returns true.
        /// </summary>
        private bool CreateTag(IXVARO.IxvaroInterop.IxvaroCase ixvaroCase, string tagName)
        {
            var field = ixvaroCase.Fields.FirstOrDefault(x => string.Equals(x.Name, tagName, StringComparison.CurrentCultureIgnoreCase));
            if (field is not null)
                return false;

            ixvaroCase.Fields.Create(new FieldDefinition(tagName, FieldType.Tag, 0, false, string.Empty, string.Empty));
            return true;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Documents are handled in list order. Cancellation is checked before each one and throws,
        /// so documents handled earlier stay in the case and their files stay moved.
        /// </summary>
        public void AddDocumentsToIxvaroCase(string caseConfigurationPath, string ixvaroDbConnectionString, string newVirtualPath, string ftmDbConnectionString, IList<IxvaroImportDocument> documents,
            string tagName, CancellationToken cancellationToken, IProgress<IxvaroWriterProgress>? progress = null)
        {
            var stopwatch = Stopwatch.StartNew();
            var progressObject = new IxvaroWriterProgress() { DocumentCount = documents.Count };

            // open the case (using settings from the ixvaro.settings file)
            var ixvaroCase = ixvaroIntegration.CaseManager.Open(caseConfigurationPath, null);

            // log case name from the case for debug purposes
            var loggedCaseName = ixvaroCase.Properties["CaseName"];

            // Must run before the loop, because each added document sets this field by name; the
            // true or false result is not needed here.
            CreateTag(ixvaroCase, tagName);

            foreach (var document in documents)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A document without a source path gets an error entry and is never added to the
                // case.
                if (string.IsNullOrWhiteSpace(document.SourcePath))
                {
                    progressObject.Errors.Add((document.DocId, $"Skipped this document from the export as it doesn't have native"));
                    if (progress is not null)
                        progress.Report(progressObject);

                    continue;
                }

                // create a new doc and fill out its properties
                var newDoc = ixvaroCase.Documents.NewDocument(newVirtualPath);
                newDoc.Filename = document.FileName;
                newDoc.Filesize = document.FileSize;
                // IXVARO stores the extension without its dot, so ".pdf" becomes "pdf" while "pdf" is
                // kept as is.
                newDoc.DocExt = document.DocExtension.StartsWith(".") ? document.DocExtension.Substring(1) : document.DocExtension;
                newDoc.DocID = document.DocId;

                // set the source path for this document
                newDoc.SourceFile = document.SourcePath;
                // A failure here only records an error; the document is still created, just
                // without source app, file type and description.
                if(!AddTiffEnableFields(newDoc, document.SourcePath, ftmDbConnectionString, out var error))
                {
                    progressObject.Errors.Add((newDoc.DocID, error));
                }

                // save the document to get the document reference
                var addedDoc = ixvaroCase.Documents.Create(newDoc);

                // get the intended native file path
                var justNativeFile = ixvaroCase.Documents.GetNativeFilePathForDocument(addedDoc);
                var nativeFilePath = new FilePath(justNativeFile);

                // Create the directory it's going to be placed in
                var directory = nativeFilePath.Directory;

                // the source file to move
                var inputFile = new FilePath(document.SourcePath);

                // Each imported document gets a fresh GUID on its saved record.
                var docImportId = System.Guid.NewGuid().ToString();
                addedDoc._GUID = docImportId;

                // Records the destination path before the file is actually moved there.
                addedDoc.NativeFile = nativeFilePath.FullPath;

                addedDoc.Fields[tagName].Value = true;

                // Convert.ToByte(true) is 1, so the native flag field is stored as byte 1.
                addedDoc.Fields["_PS_NATIVEX"].Value = Convert.ToByte(true);

                // save the document
                ixvaroCase.Documents.Update(addedDoc, true);

                // The record is already updated before the move. A failed move is recorded as an
                // error, but the saved document stays in the case.
                try
                {
                    directory.EnsureExists();

                    // move the natives to the correct directory
                    inputFile.MoveTo(nativeFilePath);

                    Log.Trace($"Successfully added native file '{document.FileName}' to IXVARO case {loggedCaseName} in {stopwatch.ElapsedMilliseconds}ms.");
                    // The file size is passed in, so the progress object receives byte totals as
                    // well as completions.
                    progressObject.AddCompletedDocument(document.FileSize);
                    if (progress is not null)
                        progress.Report(progressObject);
                }
                catch (Exception ex)
                {
                    Log.Error($"Could not move file '{document.FileName}' to new native file location '{nativeFilePath.FullPath}'. Exception: {ex.ToLogMessage()}");
                    progressObject.Errors.Add((document.DocId, $"Could not move native file '{document.FileName}' to the case native location"));
                    if (progress is not null)
                        progress.Report(progressObject);
                    continue;
                }
            }

            // This final report is sent even when every document was skipped or failed.
            progressObject.BatchIsComplete = true;
            if (progress is not null)
                progress.Report(progressObject);

            Log.Info($"Added batch of {documents.Count} documents to IXVARO case {loggedCaseName}, in {stopwatch.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// If WithDatabase yields null, or the query returns null, the result is an empty string.
        /// The finally block logs the elapsed time whether the query succeeds or throws.
        /// </summary>
        public string GetEncryptedFtmConnectionString(IxvaroConfiguration ixvaroConfiguration)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                return VELMELIA.GenUtils.Sql.QueryStart.WithDatabase(IxvaroAdapter.GetSqlDatabase(ixvaroConfiguration))
                    ?.ReturnsScalar<string>()
                    .WithText(GetFtmConfigurationStringQuery)
                    .Execute() ?? string.Empty;
            }
            finally
            {
                Log.Debug($"{nameof(IxvaroImporter)}.GetEncryptedConnectionString() completed in {sw.ElapsedMilliseconds}ms.");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A null or empty connection string fails at once. Exceptions from identification or
        /// lookup are caught and turned into the error message, so the method returns false instead
        /// of throwing. errorMessage is empty on success.
        /// </summary>
        private bool AddTiffEnableFields(IxvaroDocument newDoc, string nativeFilePath, string ftmDbConnectionString, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(ftmDbConnectionString))
            {
                errorMessage = $"Could not get valid FTM database connection string. New file '{newDoc.Filename}' cannot be TIFFed.";
                Log.Error(errorMessage);
                return false;
            }

            try
            {
                var fileTypeData = GetFileTypeDataForAddedFile(ftmDbConnectionString, nativeFilePath);

                newDoc.SourceApp = fileTypeData.SourceApp;
                newDoc.FileType = fileTypeData.FileTypeId;
                newDoc.FileDescription = fileTypeData.FileDescription;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Could not retrieve file type data for new file '{newDoc.Filename}'. File cannot be TIFFed.";
                Log.Error($"{errorMessage} Exception: {ex.ToLogMessage()}");
                return false;
            }
        }

        /// <summary>
        /// Identifies the file's type and puts that type value into the query template. If
        /// identification gives 12, the inner query selects the app code for index 12 and the outer
        /// query returns that app's name as SourceApp.
        /// </summary>
        private FileTypeData GetFileTypeDataForAddedFile(string ftmDbConnectionString, string filePath)
        {
            var fileType = fileIdProvider.IdentifyFileType(filePath);

            var query = string.Format(GetAppNameQuery, fileType.FileType);
            var sourceApp = VELMELIA.GenUtils.Sql.QueryStart.WithDatabase(new VELMELIA.GenUtils.Sql.DbConnector(ftmDbConnectionString))
                    .ReturnsScalar<string>()
                    .WithText(query)
                    .Execute();

            return new FileTypeData()
            {
                FileDescription = fileType.FileTypeDescription,
                FileTypeId = fileType.FileType,
                SourceApp = sourceApp
            };
        }

        #endregion Private Methods
    }
}
