/*
 * Serves portal requests for RelativityOne data by fetching it through clients from
 * RelativityOneApiFactory and turning the results into domain types with RelativityObjectFactory.
 * The factory receives GetRelativityLoginCredentials as a callback, so it gets credentials through
 * the stored credential repository. Login is the exception: it builds its auth client from a
 * configuration passed in by the caller. Every public method starts a Stopwatch and writes the
 * elapsed milliseconds at Debug level in its finally block, so the log entry appears whether the
 * call returns or throws. Exceptions reach the caller, except in Login and ValidateSearchUrl,
 * which turn failures into return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.RelativityOne;
using DiscoveryPortal.Infrastructure.RelativityOne;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.Relativity
{
    internal sealed class RelativityOneRepository : IRelativityOneRepository
    {
        #region Private Fields

        /// <summary>
        /// Credential store read only by GetRelativityLoginCredentials.
        /// </summary>
        private readonly ICredentialRepository credentialManager;

        private readonly RelativityOneApiFactory factory;

        #endregion Private Fields

        #region Public Constructors

        public RelativityOneRepository(ICredentialRepository credentialManager)
        {
            // The callback reads credentialManager, which is assigned on the next line. If the
            // factory constructor invoked the callback, it would still see null.
            factory = new RelativityOneApiFactory(GetRelativityLoginCredentials);
            this.credentialManager = credentialManager;
        }

        #endregion Public Constructors

        #region Public Methods

        public RelativitySearchArtifact GetSearchArtifacts(string searchUrl)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Exceptions from the export API propagate to the caller; the finally block still
                // logs the timing.
                return RelativityObjectFactory.FromApi(factory.GetExportApi().GetSearchArtifacts(searchUrl));

            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetSearchArtifacts() completed for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }
        public RelativityQueryInformation GetQueryInformation(string searchUrl)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                return RelativityObjectFactory.FromApi(factory.GetExportApi().GetQueryInfo(searchUrl));
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetQueryInformation() completed for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public IReadOnlyCollection<RelativityField> GetFields(RelativityWorkspaceId workspaceId)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // The argument 10 is passed through to WorkspaceFields unchanged. A field whose
                // name matches RelativityOneManager.RelExtractedTextFieldName in any casing is
                // dropped. ToList runs the whole query inside the try, so the logged time covers
                // the full enumeration.
                return factory.GetImportApi().WorkspaceFields((int)workspaceId, 10).Select(RelativityObjectFactory.FromApi).Where(f => !(f.Name.Equals(RelativityOneManager.RelExtractedTextFieldName, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetFields() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public IReadOnlyCollection<RelativityFolder> GetFolderChildren(RelativityWorkspaceId workspaceId, RelativityFolderId folderId)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Each child folder comes back with HasChildren false and Documents 0 because of
                // the factory mapping.
                return factory.GetFolderManagerApi().ChildFolders((int)workspaceId, (int)folderId).Select(RelativityObjectFactory.FromApi).ToList();
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetFolderChildren() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // The root folder's ParentId is null when the API reports a parent id of zero or
                // less.
                return RelativityObjectFactory.FromApi(factory.GetFolderManagerApi().WorkspaceRootFolder((int)workspaceId));
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetRootFolder() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public IReadOnlyCollection<RelativityWorkspace> GetWorkspaces()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Lists every workspace the import API returns, with no filtering.
                return factory.GetImportApi().Workspaces().Select(RelativityObjectFactory.FromApi).ToList();
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.GetWorkspaces() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public RelativityLoginResult Login(RelativityOneConfiguration configuration)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Validates the supplied configuration rather than the stored credentials.
                // CheckAuthInfo fills errorMessage, which is passed back only when the check
                // fails.
                if (RelativityOneApiFactory.GetAuthApi(configuration).CheckAuthInfo(out string errorMessage))
                {
                    return new RelativityLoginResult { IsValid = true };
                }
                return new RelativityLoginResult { IsValid = false, ErrorMessage = errorMessage };
            }
            catch (Exception ex)
            {
                // Any exception, including one from building the auth client, becomes an invalid
                // result carrying the exception message instead of being thrown.
                return new RelativityLoginResult { IsValid = false, ErrorMessage = ex.Message };
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.Login() completed in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        public IReadOnlyCollection<RelativityDocument> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress = null)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // The final 0 is passed through to ReadDocuments unchanged. Because of the
                // null-conditional, a null batch from the export API makes this method return null
                // rather than an empty collection.
                return factory.GetExportApi().ReadDocuments(workspaceId, searchId, batchSize, startIndex, cancellationToken, progress, 0)?.Select(RelativityObjectFactory.FromApi).ToList();
            }
            finally
            {
                Log.Debug($"RelativityOneRepository.ReadDocuments() completed in {stopwatch.ElapsedMilliseconds}ms.");
                // The paging parameters are logged separately, so failed and slow batches can be
                // traced to their position in the search.
                Log.Debug($"Parameters: workspaceId: {workspaceId}; searchId: {searchId}; batchSize: {batchSize}; startIndex: {startIndex}");
            }
        }

        public bool ValidateSearchUrl(string searchUrl)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            bool success = false;
            try
            {
                // Result blocks the calling thread until the asynchronous check finishes. If the
                // task faults, the exception is thrown here and the catch turns it into false.
                success = factory.GetExportApi().IsValidUrl(searchUrl).Result;
                return success;
            }
            catch
            {
                // Any failure gives false, and the log records only the URL and the elapsed time,
                // not the exception.
                Log.Debug($"RelativityOneRepository.ValidateSearchUrl() could not validate the searchUrl '{searchUrl}'. Elapsed time: {stopwatch.ElapsedMilliseconds}ms.");
                return false;
            }
            finally
            {
                // The completion message is written only when validation returned true. A URL that
                // is simply invalid, without an exception, produces no log entry at all.
                if (success) Log.Debug($"RelativityOneRepository.ValidateSearchUrl() completed successfully for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs whenever the factory asks for credentials and reads the RelativityOneConfiguration
        /// from the credential repository.
        /// </summary>
        private RelativityOneConfiguration GetRelativityLoginCredentials() => credentialManager.Get<RelativityOneConfiguration>();

        #endregion Private Methods
    }
}
