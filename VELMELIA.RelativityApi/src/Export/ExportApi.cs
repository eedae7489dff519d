/*
 * Exports documents from a saved search: it parses a search URL into workspace and search ids,
 * queries the search's documents one page at a time through the object manager, and downloads each
 * document's native file into a temp folder per search and page. ReadDocuments drives the path: it
 * caches the search's total count for progress, gets one page from QueryDocumentsInSearch (which
 * caches the workspace's identity field name), and passes each object to ReadSingleDocument, which
 * fetches file info and downloads the native with exponential back-off on transient errors. Both
 * caches are instance fields, kept across calls. The async queries are blocked on with .Result or
 * GetResult, so the public methods return synchronously apart from IsValidUrl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using VELMELIA.RelativityApi.Fields;
using Relativity.Environment.V1.Workspace;
using Relativity.Kepler.Transport;
using Relativity.Services.Interfaces.Document;
using Relativity.Services.Interfaces.Document.Models;
using Relativity.Services.Objects;
using Relativity.Services.Objects.DataContracts;
using Relativity.Services.Search;
using Document = VELMELIA.RelativityApi.Common.Document;

namespace VELMELIA.RelativityApi.Export
{
    public class ExportApi : ServiceApiBase
    {
        /// <summary>
        /// Type id used for document queries; QueryIdentityField's row condition repeats the same
        /// value 10 as text.
        /// </summary>
        private const int DocumentArtifactTypeId = 10;
        private const int FieldArtifactTypeId = 14;
        /// <summary>
        /// Identity field name, valid for the workspace in _IdentityFieldWorkspaceId; it is looked
        /// up again when the name is blank or another workspace is queried.
        /// </summary>
        private string _IdentityField;
        private int _IdentityFieldWorkspaceId;
        /// <summary>
        /// Total count for the search held in _documentCountSearch; 0 also means not yet counted,
        /// so an empty search is counted again on each call.
        /// </summary>
        private int _documentCount;
        private (int, int) _documentCountSearch;
        /// <summary>
        /// Page size for counting only; ReadDocuments takes its page size from the caller.
        /// </summary>
        public int BatchSize { get; } = 1000;
        /// <summary>
        /// Used when ReadDocuments gets 0; a value of 5 allows up to 6 tries per file info read or
        /// download.
        /// </summary>
        private int RetryAttempts { get; } = 5; //Attempt to download is 5 by default.
        public ExportApi(RelAuthInfo authInfo) : base(authInfo)
        {
        }

        /// <summary>
        /// Returns null when the URL has no text after "?" or its id has no dash; parse errors and
        /// search name lookup errors are logged and rethrown as RelativityApiException.
        /// </summary>
        public SearchArtifact GetSearchArtifacts(string searchUrl)
        {
            try
            {
                // The proxy must stay open while the SearchArtifact getter runs its name lookup,
                // which happens when the property is read on the next lines inside this using
                // scope.
                using var proxy = ServiceFactory.CreateProxy<IObjectManager>();
                var relUrlParser = new RelativitySearchUrl(searchUrl, proxy);
                return relUrlParser.SearchArtifact;
            }
            catch (Exception ex)
            {
                Log.Critical("Error parsing Relativity search URL: " + ex.ToLogMessage());
                throw new RelativityApiException("Error parsing Relativity search URL", ex);
            }
        }
        /// <summary>
        /// Parses without a name lookup, then reads the saved search through the keyword search
        /// manager and returns true when its artifact id is non-zero. A URL that does not parse
        /// throws instead of returning false, because the exception thrown inside is caught and
        /// rewrapped.
        /// </summary>
        public async Task<bool> IsValidUrl(string searchUrl)
        {
            try
            {
                var relUrlParser = new RelativitySearchUrl(searchUrl, null);
                if (relUrlParser.SearchArtifact == null)
                {
                    throw new RelativityApiException("Invalid search URL");
                }
                using var proxy = ServiceFactory.CreateProxy<IKeywordSearchManager>();
                var savedSearch = await proxy.ReadSingleAsync(relUrlParser.SearchArtifact.WorkspaceId, relUrlParser.SearchArtifact.SearchId).ConfigureAwait(false);
                
                return savedSearch.ArtifactID != 0;
            }
            catch (Exception ex)
            {
                Log.Critical("Error parsing Relativity search URL: " + ex.ToLogMessage());
                throw new RelativityApiException("Error parsing Relativity search URL", ex);
            }
        }
        /// <summary>
        /// Builds temp/&lt;workspaceId&gt;-&lt;searchId&gt;/&lt;startIndex&gt;; e.g. workspace
        /// 1017, search 2045, start 1001 gives &lt;temp&gt;/1017-2045/1001, so each page of a
        /// search gets its own folder. Files inside are named by artifact id, so rerunning a page
        /// overwrites them.
        /// </summary>
        private string EnsureDir(int workspaceId, int searchId, int startIndex)
        {
            var directory = Path.Combine(Path.GetTempPath(), workspaceId + "-" + searchId, startIndex.ToString());
            var exportDirInfo = new DirectoryInfo(directory);
            if (!exportDirInfo.Exists)
            {
                exportDirInfo.Create();
            }

            return directory;
        }
        
        /// <summary>
        /// Returns one page of the search: up to batchSize documents from startIndex, which goes
        /// straight to QuerySlimAsync as the start position. Documents whose file info can't be
        /// read are left out, and cancellation ends the loop and returns what was read so far. The
        /// result is a finished list, not a lazy sequence.
        /// </summary>
        public IEnumerable<Document> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress = null, int retryAttempts = 0)
        {
            // The total is counted on the first call for a search and cached for progress
            // reporting on its later pages.
            if (this._documentCount == 0 || this._documentCountSearch != (workspaceId, searchId))
            {
                // Blocking with .Result wraps a failure in an AggregateException around the
                // RelativityApiException.
                this._documentCount = GetDocumentCount(workspaceId, searchId).Result;
                this._documentCountSearch = (workspaceId, searchId);
            }
            // 0 picks the default of 5; any other value is used as given, so a negative value
            // allows a single try.
            int retryAttemptsCount = retryAttempts == 0 ? RetryAttempts : retryAttempts;
            // Both proxies stay open for the whole page and are shared by every document read
            // below.
            using var objectManager = ServiceFactory.CreateProxy<IObjectManager>();
            using var fileManager = ServiceFactory.CreateProxy<IDocumentFileManager>();
            // Position within this page only, starting at 1 via ++i, used for progress.
            int i = 0;
            var documentBatch = new List<Document>();
            // On the first call for a workspace this also runs a blocking identity field query.
            var documents = QueryDocumentsInSearch(objectManager, workspaceId, searchId,
                batchSize, startIndex, cancellationToken).Result;
            var exportDirectory = EnsureDir(workspaceId, searchId, startIndex);
            // A null result gives an empty list.
            foreach (var document in documents?.Objects ?? Enumerable.Empty<RelativityObjectSlim>())
            {
                // Checked before each document; a download already under way is not interrupted.
                if (cancellationToken.IsCancellationRequested)
                    break;
                var doc = ReadSingleDocument(fileManager, exportDirectory, workspaceId, searchId, document, progress, ++i, retryAttemptsCount).Result;
                if (doc != null)
                    documentBatch.Add(doc);
            }
            return documentBatch;
        }

        /// <summary>
        /// Takes the Name value of the first field row matched; a null result gives null, while an
        /// empty Objects list throws and is rewrapped here.
        /// </summary>
        private string GetIdentityField(int workspaceArtifactId)
        {
            try
            {
                return QueryIdentityField(workspaceArtifactId).Result?.Objects[0]?.Values[0]?.ToString();
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspace fields: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspace fields", ex);
            }
        }
        private async Task<string> GetWorkspaceName(int workspaceId)
        {
            try
            {
                using var workspaceManager = ServiceFactory.CreateProxy<IWorkspaceManager>();
                return (await workspaceManager.ReadAsync(workspaceId).ConfigureAwait(false)).Name;
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspace name: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspace name", ex);
            }
        }

        /// <summary>
        /// Counts by paging through the search in BatchSize pages, stopping at the first page
        /// shorter than BatchSize. With 2,500 documents, pages at 1, 1001 and 2001 return 1000,
        /// 1000 and 500, giving 2,500 after three queries; exactly 2,000 needs a fourth, empty
        /// page.
        /// </summary>
        private async Task<int> GetDocumentCount(int workspaceId, int searchId)
        {
            try
            {
                using var objectManager = ServiceFactory.CreateProxy<IObjectManager>();
                var queryRequest = new QueryRequest
                {
                    ObjectType = new ObjectTypeRef { ArtifactTypeID = DocumentArtifactTypeId },
                    Condition = $"'ArtifactId' IN SAVEDSEARCH {searchId}",
                    IncludeIDWindow = false,
                    RelationalField = null,
                    SampleParameters = null,
                    SearchProviderCondition = null,
                    QueryHint = "waitfor:1",
                    IncludeNameInQueryResult = true
                };
                int index = 1;
                int totalDocuments = 0;
                QueryResultSlim queryResult;
                // Start positions go 1, 1001, 2001 with the default BatchSize; a null page also
                // ends the loop and keeps the count so far.
                do
                {
                    queryResult = await objectManager.QuerySlimAsync(workspaceId, queryRequest, index, BatchSize).ConfigureAwait(false);
                    index += BatchSize;
                    if (queryResult != null)
                    {
                        totalDocuments += queryResult.ResultCount;
                    }
                } while (queryResult != null && queryResult.ResultCount == BatchSize);
                return totalDocuments;
            }
            catch (Exception ex)
            {
                Log.Error("Error getting Relativity workspace name: " + ex.ToLogMessage());
                throw new RelativityApiException("Error getting Relativity workspace name", ex);
            }
        }

        /// <summary>
        /// Parses without a name lookup and runs the count and workspace name queries one after the
        /// other, blocking on each; the URL is parsed again on every SearchArtifact access.
        /// </summary>
        public RelativityQueryInfo GetQueryInfo(string searchUrl)
        {
            var relUrlParser = new RelativitySearchUrl(searchUrl, null);
            return new RelativityQueryInfo
            {
                DocumentCount = GetDocumentCount(relUrlParser.SearchArtifact.WorkspaceId, relUrlParser.SearchArtifact.SearchId).Result,
                WorkSpaceName = GetWorkspaceName(relUrlParser.SearchArtifact.WorkspaceId).Result
            };
        }
        /// <summary>
        /// Finds field definitions flagged as identifier on the document type (the same value as
        /// DocumentArtifactTypeId), asking only for Name, up to 100 rows from start 1.
        /// </summary>
        private async Task<QueryResultSlim> QueryIdentityField(int workspaceId)
        {
            try
            {
                using var objectManager = ServiceFactory.CreateProxy<IObjectManager>();
                var queryRequest = new QueryRequest
                {
                    ObjectType = new ObjectTypeRef { ArtifactTypeID = FieldArtifactTypeId },
                    RowCondition = "(('Is Identifier' == true) AND ('Object Type Artifact Type ID' == 10))",
                    Condition = "",
                    Fields = new List<FieldRef>()
                    {
                        new FieldRef { Name = "Name" }
                    }
                };
                return await objectManager.QuerySlimAsync(workspaceId, queryRequest, 1, 100).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Critical("Error querying Relativity Identity field: " + ex.ToLogMessage());
                throw new RelativityApiException("Error querying Relativity Identity field", ex);
            }
        }
        /// <summary>
        /// Requests one page with the identity field first and then ExportedFields.FieldList in
        /// order; ReadSingleDocument reads Values by these positions, so reordering the list shifts
        /// every mapped property.
        /// </summary>
        private async Task<QueryResultSlim> QueryDocumentsInSearch(IObjectManager objectManager, int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken)
        {
            try
            {
                var propertiesList = new List<FieldRef>();
                // The identity field name is looked up once per workspace and cached on this instance.
                if (string.IsNullOrWhiteSpace(this._IdentityField) || this._IdentityFieldWorkspaceId != workspaceId)
                {
                    // GetIdentityField blocks on its own query here, inside this async method.
                    this._IdentityField = GetIdentityField(workspaceId);
                    this._IdentityFieldWorkspaceId = workspaceId;
                }
                propertiesList.Add(new FieldRef { Name = this._IdentityField });
                
                foreach (var property in ExportedFields.FieldList)
                {
                    propertiesList.Add(new FieldRef { Name = property });
                }
                var queryRequest = new QueryRequest
                {
                    ObjectType = new ObjectTypeRef { ArtifactTypeID = DocumentArtifactTypeId },
                    Condition = $"'ArtifactId' IN SAVEDSEARCH {searchId}",
                    Fields = propertiesList,
                    IncludeIDWindow = false,
                    RelationalField = null,
                    SampleParameters = null,
                    SearchProviderCondition = null,
                    QueryHint = "waitfor:5"
                };
                // Only this query is given the cancellation token.
                return await objectManager.QuerySlimAsync(workspaceId, queryRequest, startIndex, batchSize, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Critical("Error querying Relativity documents: " + ex.ToLogMessage());
                throw new RelativityApiException("Error querying Relativity documents", ex);
            }
        }

        /// <summary>
        /// Returns null when file info can't be fetched after all retries or any other exception
        /// occurs, so ReadDocuments drops that document. A document with no native file still
        /// yields a Document holding only its identity value, and a failed download yields one with
        /// an empty SourcePath.
        /// </summary>
        private async Task<Document> ReadSingleDocument(IDocumentFileManager fileManager, string exportDirectory, int workspaceId, int searchId, RelativityObjectSlim docRelativityObject, IProgress<int> progress, int documentIndex, int retryAttempts)
        {
            try
            {
                var infoAttempt = 0;
                var infoDelay = TimeSpan.FromSeconds(1);

                List<DocumentFile> documentFiles;

                // One try plus up to retryAttempts retries, waiting 1, 2, 4, 8 seconds and so on,
                // capped at 30; with 5 retries the waits are 1, 2, 4, 8 and 16 seconds. A
                // non-transient exception leaves the loop and reaches the outer catch.
                while (true)
                {
                    try
                    {
                        documentFiles = await fileManager.GetFileInfoAsync(workspaceId, docRelativityObject.ArtifactID).ConfigureAwait(false);
                        break;
                    }
                    catch (Exception ex) when (IsTransientRetryException(ex))
                    {
                        Log.Info($"Transient error getting file info for artifact {docRelativityObject.ArtifactID} on attempt {infoAttempt + 1}: {ex.ToLogMessage()}");
                    }

                    // Reached only after a transient failure, since success breaks out of the
                    // loop.
                    if (infoAttempt >= retryAttempts)
                    {
                        Log.Critical($"Error getting file info for artifact {docRelativityObject.ArtifactID} after {infoAttempt + 1} attempt(s). Returning null for this document.");
                        return null;
                    }

                    infoAttempt++;
                    await Task.Delay(infoDelay).ConfigureAwait(false);
                    infoDelay = TimeSpan.FromMilliseconds(Math.Min(infoDelay.TotalMilliseconds * 2, 30000));
                }
                // Only the first native file entry is used.
                var nativeFileInfo = documentFiles.FirstOrDefault(f => f.FileType == DocumentFileType.NativeFile);
                if (nativeFileInfo == null)
                {
                    return new Document
                    {
                        IdentityField = docRelativityObject.Values.Count >= 1 ? docRelativityObject.Values[0]?.ToString() : ""
                    };
                }
                // The file is named by artifact id: 1234567 with native name report.final.PDF
                // becomes 1234567.PDF, and a name with no usable extension leaves the file without
                // one.
                var fileDestination = Path.Combine(exportDirectory, docRelativityObject.ArtifactID.ToString());
                var fileExtension = SanitizeFileExtension(SafeGetExtension(nativeFileInfo.Filename));
                fileDestination = string.IsNullOrWhiteSpace(fileExtension) ? fileDestination : Path.ChangeExtension(fileDestination, fileExtension);
                var hasNativeFile = await DownloadFile(fileManager, workspaceId, docRelativityObject.ArtifactID, fileDestination, retryAttempts).ConfigureAwait(false);
                // Reported after the download attempt and skipped while the count is 0; document
                // 50 with a total of 200 reports 100*50/200 = 25, using integer division.
                if (_documentCount > 0)
                {
                    progress?.Report(100 * documentIndex / _documentCount);
                }
                // Values[1] to Values[3] become file name, time zone and password flag by
                // position; a missing value becomes an empty string or false, and a password value
                // that is not a bool counts as false.
                var doc = new Document
                {
                    FileExtension = fileExtension,
                    FileName = docRelativityObject.Values.Count >= 2 ? docRelativityObject.Values[1]?.ToString() : "",
                    TimeZone = docRelativityObject.Values.Count >= 3 ? docRelativityObject.Values[2]?.ToString() : "",
                    IsPasswordProtected = docRelativityObject.Values.Count >= 4 && (docRelativityObject.Values[3] as bool? ?? false),
                    IdentityField = docRelativityObject.Values.Count >= 1 ? docRelativityObject.Values[0]?.ToString() : "",
                    ArtifactId = docRelativityObject.ArtifactID.ToString(),
                    SourcePath = hasNativeFile ? fileDestination : "",
                    NativeFileSize = nativeFileInfo.Size
                };
                return doc;
            }
            catch (Exception ex)
            {
                Log.Error($"Error reading Relativity document {docRelativityObject?.ArtifactID}: {ex.ToLogMessage()}");
                return null;
            }
        }

        /// <summary>
        /// Uses the same back-off as the file info loop and returns false after retryAttempts + 1
        /// tries. A failed save is retried like a transient error, while any other exception from
        /// the download propagates to ReadSingleDocument, which returns null for the document.
        /// </summary>
        private async Task<bool> DownloadFile(IDocumentFileManager fileManager, int workspaceId, int artifactId, string fileDestination, int retryAttempts)
        {
            int attempt = 0;
            var delay = TimeSpan.FromSeconds(1);

            while (true)
            {
                try
                {
                    // Both streams are disposed before any wait, so each try opens a fresh
                    // download.
                    using (IKeplerStream keplerStream = await fileManager.DownloadNativeFileAsync(workspaceId, artifactId).ConfigureAwait(false))
                    using (Stream stream = await keplerStream.GetStreamAsync().ConfigureAwait(false))
                    {
                        // A false result falls through to the retry check below.
                        if (SaveFileStream(fileDestination, stream))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex) when (IsTransientRetryException(ex))
                {
                    Log.Info($"Transient error downloading the native file for artifact {artifactId} on attempt {attempt + 1}: {ex.ToLogMessage()}");
                }

                if (attempt >= retryAttempts)
                {
                    Log.Critical($"Error downloading the native file for artifact {artifactId} after {attempt + 1} attempt(s).");
                    return false;
                }

                attempt++;
                await Task.Delay(delay).ConfigureAwait(false);
                delay = TimeSpan.FromMilliseconds(Math.Min(delay.TotalMilliseconds * 2, 30000));
            }
        }

        /// <summary>
        /// Treats timeouts and HTTP 429, 502, 503 and 504 as retryable. When the exception exposes
        /// a readable status code, that code alone decides, even if an inner exception would match;
        /// otherwise the inner exception chain is checked recursively.
        /// </summary>
        private static bool IsTransientRetryException(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            if (exception is TimeoutException)
            {
                return true;
            }

            if (TryGetStatusCode(exception, out var statusCode))
            {
                return statusCode == 429 || statusCode == 502 || statusCode == 503 || statusCode == 504;
            }

            return exception.InnerException != null && IsTransientRetryException(exception.InnerException);
        }

        /// <summary>
        /// Reads a StatusCode property or, failing that, an HttpStatusCode property by reflection,
        /// so any exception type exposing one works. A System.Net.HttpStatusCode value is cast; any
        /// other value is parsed from its text, so an enum of another type, whose text is a name,
        /// returns false.
        /// </summary>
        private static bool TryGetStatusCode(Exception exception, out int statusCode)
        {
            statusCode = 0;
            var statusProperty = exception.GetType().GetProperty("StatusCode") ?? exception.GetType().GetProperty("HttpStatusCode");
            if (statusProperty == null)
            {
                return false;
            }

            var rawValue = statusProperty.GetValue(exception);
            if (rawValue == null)
            {
                return false;
            }

            if (rawValue is System.Net.HttpStatusCode httpStatusCode)
            {
                statusCode = (int)httpStatusCode;
                return true;
            }

            return int.TryParse(rawValue.ToString(), out statusCode);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Any exception while writing returns false,
        /// which DownloadFile retries; a partly written file stays on disk until the next try
        /// overwrites it.
        /// </summary>
        private bool SaveFileStream(string path, Stream stream)
        {
            try
            {
                using var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                stream.CopyTo(fileStream);
            }
            catch (Exception e)
            {
                Log.Info("Error while saving the file stream to path " + path +", going to retry : " + e.ToLogMessage());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the text from the last dot, dot included, or empty when there is no dot or the
        /// dot is last: "a.tar.gz" gives ".gz" and "name." gives empty.
        /// </summary>
        public static string SafeGetExtension(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            var lastDotIndex = fileName.LastIndexOf('.');
            if (lastDotIndex >= 0 && lastDotIndex < fileName.Length - 1)
            {

                return fileName.Substring(lastDotIndex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Removes invalid file-name and path characters and control characters while keeping the
        /// leading dot, so ".p/df" becomes ".pdf"; a result that is blank or just "." becomes
        /// empty.
        /// </summary>
        private static string SanitizeFileExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
            {
                return string.Empty;
            }

            var invalidChars = Path.GetInvalidFileNameChars().Concat(Path.GetInvalidPathChars()).Distinct().ToArray();
            var sanitized = new string(extension.Where(ch => !invalidChars.Contains(ch) && !char.IsControl(ch)).ToArray());

            if (string.IsNullOrWhiteSpace(sanitized) || sanitized == ".")
            {
                return string.Empty;
            }

            return sanitized;
        }
    }

    /// <summary>
    /// Parses a search URL whose query string carries id=&lt;workspaceId&gt;-&lt;searchId&gt;, e.g.
    /// "?id=1017-2045" gives workspace 1017 and search 2045; the search name is looked up only when
    /// an object manager is given.
    /// </summary>
    internal class RelativitySearchUrl
    {
        private readonly string _url;
        private IObjectManager _objectManager;
        public RelativitySearchUrl(string url, IObjectManager objectManager)
        {
            this._url = url;
            this._objectManager = objectManager;
        }
        /// <summary>
        /// Parses again on every access, and with an object manager each access runs a blocking
        /// name query. Returns null when nothing follows "?" or the id has no dash; a part that is
        /// not a number makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public SearchArtifact SearchArtifact
        {
            get
            {
                var index = _url.IndexOf('?');
                if (index < 0 || index >= _url.Length - 1)
                {
                    return null;
                }
                var queryParamList = HttpUtility.ParseQueryString(_url.Substring(index + 1));
                if (queryParamList.Count < 0)
                    return null;
                var ids = queryParamList["id"];
                var i = ids.IndexOf('-');
                if (i < 0)
                {
                    return null;
                }
                var workspaceId = Convert.ToInt32(ids.Substring(0, i));
                var searchId = Convert.ToInt32(ids.Substring(i + 1));

                // An empty name means no lookup was done; a null name from a lookup is turned into
                // an exception.
                var searchName = _objectManager != null ? GetSearchNameFromId(searchId, workspaceId).GetAwaiter().GetResult() : "";
                if (searchName == null)
                {
                    throw new Exception($"Failed to read relativity search name from search Artifact Id {searchId}");
                }
                return new SearchArtifact(workspaceId, searchId, searchName);
            }
        }

        /// <summary>
        /// Queries the Search object type by artifact id for one row's Name; no match throws
        /// InvalidOperationException out of the SearchArtifact getter, which GetSearchArtifacts
        /// logs and wraps.
        /// </summary>
        private async Task<string> GetSearchNameFromId(int searchArtifactId, int workspaceId)
        {
            if (_objectManager == null)
            {
                return null;
            }
            var queryRequest = new QueryRequest
            {
                ObjectType = new ObjectTypeRef { Name = "Search" },
                Fields = new List<FieldRef>()
                {
                    new FieldRef { Name = "Name" }
                },
                Condition = $"'Artifact ID' == {searchArtifactId}"
            };
            var queryResult = await _objectManager.QuerySlimAsync(workspaceId, queryRequest, 1, 1).ConfigureAwait(false);
            if (queryResult.Objects == null || queryResult.Objects.Count == 0)
            {
                throw new InvalidOperationException($"Saved search {searchArtifactId} was not found.");
            }
            return queryResult?.Objects[0]?.Values[0]?.ToString();
        }
    }
}
