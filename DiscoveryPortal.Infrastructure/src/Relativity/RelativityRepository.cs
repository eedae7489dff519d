/*
 * Adapts a Relativity API factory to the domain repository, converting each API result into a
 * domain object with RelativityObjectFactory. The factory is given a delegate that reads stored
 * login credentials from the credential repository, while Login checks credentials passed in by
 * the caller. Each public method starts a stopwatch and logs its elapsed time at debug level,
 * usually in a finally block, so the timing is logged whether the call returns or throws.
 */
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Relativity;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Fields;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace DiscoveryPortal.Infrastructure.Relativity
{
	internal sealed class RelativityRepository:
		IRelativityRepository
	{
		public RelativityRepository(ICredentialRepository credentialManager)
		{
			// The method group reads credentialManager whenever it is invoked, not when the
			// delegate is created, so assigning the field on the next line still gives it the
			// current value.
			factory = new RelativityApiFactory(GetRelativityLoginCredentials);
			this.credentialManager = credentialManager;
		}

		/// <summary>
		/// Any exception from the API propagates to the caller; only the timing is logged.
		/// </summary>
		public RelativitySearchArtifact GetSearchArtifacts(string searchUrl)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				return RelativityObjectFactory.FromApi
					(
						factory.GetExportApi()
							.GetSearchArtifacts(searchUrl)
					);
			}
			finally
			{
				Log.Debug($"{nameof(RelativityRepository)}.{nameof(GetSearchArtifacts)}() completed for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		public RelativityQueryInformation GetQueryInformation(string searchUrl)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				return RelativityObjectFactory.FromApi
					(
						factory.GetExportApi()
							.GetQueryInfo(searchUrl)
					);
			}
			finally
			{
				Log.Debug($"{nameof(RelativityRepository)}.{nameof(GetQueryInformation)}() completed for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		public IReadOnlyCollection<RelativityField> GetFields
		(
			RelativityWorkspaceId workspaceId
		)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// Drops the extracted text field by name, case-insensitively, so callers never see
				// it in the workspace field list.
				return factory.GetImportApi()
					.WorkspaceFields((int)workspaceId)
					.Select(RelativityObjectFactory.FromApi)
					.Where
					(
						f =>
							!f.Name.Equals(RelativityManager.RelExtractedTextFieldName, System.StringComparison.OrdinalIgnoreCase)
					)
					.ToList();
			}
			finally
			{
				Log.Debug
				(
					$"{nameof(RelativityRepository)}.{nameof(GetFields)}" +
					$"() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms."
				);
			}
		}

		public IReadOnlyCollection<RelativityFolder> GetFolderChildren
		(
			RelativityWorkspaceId workspaceId,
			RelativityFolderId folderId
		)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// The typed ids are converted explicitly to int for the API calls.
				return factory.GetFolderManagerApi()
					.ChildFolders((int)workspaceId, (int)folderId)
					.Select(RelativityObjectFactory.FromApi)
					.ToList();
			}
			finally
			{
				Log.Debug
				(
					$"{nameof(RelativityRepository)}.{nameof(GetFolderChildren)}" +
					$"() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms."
				);
			}
		}

		public RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				return RelativityObjectFactory.FromApi
					(
						factory.GetFolderManagerApi()
							.WorkspaceRootFolder((int)workspaceId)
					);
			}
			finally
			{
				Log.Debug
				(
					$"{nameof(RelativityRepository)}.{nameof(GetRootFolder)}" +
					$"() completed for workspaceId {workspaceId} in {stopwatch.ElapsedMilliseconds}ms."
				);
			}
		}

		public IReadOnlyCollection<RelativityWorkspace> GetWorkspaces()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				return factory.GetImportApi()
					.Workspaces()
					.Select
					(
						RelativityObjectFactory.FromApi
					)
					.ToList();
			}
			finally
			{
				Log.Debug($"{nameof(RelativityRepository)}.{nameof(GetWorkspaces)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// Checks the supplied credentials with a separate auth API rather than the stored ones.
		/// Any failure, whether rejected credentials or an exception, becomes an invalid result
		/// carrying the error message instead of throwing.
		/// </summary>
		public RelativityLoginResult Login(RelativityLoginCredentials credentials)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				if (RelativityApiFactory.GetAuthApi(credentials).CheckAuthInfo(out string errorMessage))
				{
					return new RelativityLoginResult {IsValid = true};
				}
				return new RelativityLoginResult {IsValid = false, ErrorMessage=errorMessage};
			}
			catch (System.Exception ex)
			{
				return new RelativityLoginResult { IsValid = false, ErrorMessage = ex.Message };
			}
			finally
			{
				Log.Debug($"{nameof(RelativityRepository)}.{nameof(Login)}() completed in {stopwatch.ElapsedMilliseconds}ms.");
			}
		}

		/// <summary>
		/// If the export API returns null, the null-conditional operator skips both Select and
		/// ToList, so this method returns null rather than an empty collection. The progress
		/// reporter and the cancellation token are passed through unchanged.
		/// </summary>
		public IReadOnlyCollection<RelativityDocument> ReadDocuments
		(
			int workspaceId,
			int searchId,
			int batchSize,
			int startIndex,
			CancellationToken cancellationToken,
			System.IProgress<int> progress=null
		)
		{
			Stopwatch overallStopWatch = Stopwatch.StartNew();
			try
			{
				return factory.GetExportApi().ReadDocuments
					(
						workspaceId,
						searchId,
						batchSize,
						startIndex,
						cancellationToken,
						progress,
						0
					)
					?.Select(RelativityObjectFactory.FromApi)
					.ToList();
			}
			finally
			{
				VELMELIA.Logging.Log.Debug($"{nameof(RelativityRepository)}.{nameof(ReadDocuments)}() completed in {overallStopWatch.ElapsedMilliseconds}ms.");
				VELMELIA.Logging.Log.Debug($"Parameters: workspaceId: {workspaceId}; searchId: {searchId}; batchSize: {batchSize}; startIndex: {startIndex}");
			}
		}

		public bool ValidateSearchUrl(string searchUrl)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			bool result = false;
			try
			{
				// Result blocks until the validation task completes; a fault surfaces as an
				// exception and is handled by the catch below.
				result = factory.GetExportApi().IsValidUrl(searchUrl).Result;
				return result;
			}
			catch
			{
				Log.Debug($"{nameof(RelativityRepository)}.{nameof(ValidateSearchUrl)}() could not validate the searchUrl '{searchUrl}'. Elapsed time: {stopwatch.ElapsedMilliseconds}ms.");
				// Any exception counts as an invalid URL. An URL that is simply invalid without an
				// exception returns false and logs nothing, because the finally logs only on
				// success.
				return false;
			}
			finally
			{
				if(result)
				{
					Log.Debug($"{nameof(RelativityRepository)}.{nameof(ValidateSearchUrl)}() completed successfully for searchUrl '{searchUrl}' in {stopwatch.ElapsedMilliseconds}ms.");
				}
			}
		}

		/// <summary>
		/// Fetches credentials from the repository on every call, so the factory uses whatever
		/// credentials are stored when it invokes this delegate.
		/// </summary>
		private RelativityLoginCredentials GetRelativityLoginCredentials()
			=> credentialManager.Get<RelativityLoginCredentials>();

		private readonly ICredentialRepository credentialManager;
		private readonly RelativityApiFactory factory;
	}
}
