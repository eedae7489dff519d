/*
 * Fronts a Relativity connection: most calls pass straight to the Relativity repository, while
 * login details are validated before use and are saved or loaded through the credential
 * repository. CheckSavedCredentials loads the stored credentials and calls Login only when login,
 * password and URL are all non-blank. Otherwise it returns an invalid result along with whatever
 * it loaded. Login itself throws instead of returning a result when a field is blank, so callers
 * that may hold incomplete data should go through CheckSavedCredentials.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace DiscoveryPortal.Domain.Relativity;

public class RelativityManager
{
	/// <summary>
	/// Field names exposed as static values; RelativityOneManager holds a separate copy of the same
	/// strings.
	/// </summary>
	public static readonly string RelExtractedTextFieldName = "Extracted Text";

	public static readonly string RelFileNameFieldName = "PriviDorFileName";

	public static readonly string RelFileSizeFieldName = "PriviDorFileSize";

	public static readonly string RelFolderPathFieldName = "PriviDorExploreNativeFileFolder";

	public static readonly string RelImageFilePathsFieldName = "PriviDorIxvaroImageFilePaths";

	public static readonly string RelNativeFilePathFieldName = "PriviDorExploreNativeFilePath";

	private readonly ICredentialRepository credentialManager;

	private readonly IRelativityRepository relativityRepository;

	public RelativityManager(IRelativityRepository relativityRepository, ICredentialRepository credentialManager)
	{
		this.relativityRepository = relativityRepository;
		this.credentialManager = credentialManager;
	}

	/// <summary>
	/// Returns the login result and the loaded credentials together, so the stored values stay
	/// available even when the check fails.
	/// </summary>
	public (RelativityLoginResult Result, RelativityLoginCredentials? SavedCredentials) CheckSavedCredentials()
	{
		RelativityLoginCredentials? configuration = GetConfiguration();
		if (!IsTestableConfig(configuration))
		{
			return (Result: new RelativityLoginResult
			{
				IsValid = false,
				ErrorMessage = "No configuration saved"
			}, SavedCredentials: configuration);
		}
		// configuration is non-null here because IsTestableConfig returned true, so every null and
		// blank check in Login passes.
		return (Result: Login(configuration), SavedCredentials: configuration);
	}

	public RelativityLoginCredentials? GetConfiguration()
	{
		return credentialManager.Get<RelativityLoginCredentials>();
	}

	public IReadOnlyCollection<RelativityField> GetFields(int workspaceId)
	{
		return relativityRepository.GetFields(workspaceId);
	}

	public IReadOnlyCollection<RelativityFolder> GetFolderChildren(RelativityWorkspaceId workspaceId, RelativityFolderId folderId)
	{
		return relativityRepository.GetFolderChildren(workspaceId, folderId);
	}

	public RelativityQueryInformation GetQueryInformation(string searchUrl)
	{
		return relativityRepository.GetQueryInformation(searchUrl);
	}

	public RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId)
	{
		return relativityRepository.GetRootFolder(workspaceId);
	}

	public RelativitySearchArtifact GetSearchArtifacts(string searchUrl)
	{
		return relativityRepository.GetSearchArtifacts(searchUrl);
	}

	public IReadOnlyCollection<RelativityWorkspace> GetWorkspaces()
	{
		return relativityRepository.GetWorkspaces();
	}

	/// <summary>
	/// Checks run in order: null, then blank login, password and URL. The first failure throws, so
	/// credentials with a blank password and a blank URL report only the password.
	/// </summary>
	public RelativityLoginResult Login(RelativityLoginCredentials credentials)
	{
		if (credentials == null)
		{
			throw new ArgumentNullException("Parameter 'credentials' must not be null");
		}
		if (string.IsNullOrWhiteSpace(credentials.Login))
		{
			throw new ArgumentException("'Login' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(credentials.Password))
		{
			throw new ArgumentException("'Password' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(credentials.Url))
		{
			throw new ArgumentException("'Url' value must be specified");
		}
		return relativityRepository.Login(credentials);
	}

	/// <summary>
	/// Paging, cancellation and progress pass through unchanged; the repository interprets
	/// batchSize and startIndex.
	/// </summary>
	public IReadOnlyCollection<RelativityDocument> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress)
	{
		return relativityRepository.ReadDocuments(workspaceId, searchId, batchSize, startIndex, cancellationToken, progress);
	}

	public void SaveCredentials(RelativityLoginCredentials credentials)
	{
		credentialManager.Store(credentials);
	}

	public bool ValidateSearchUrl(string searchUrl)
	{
		return relativityRepository.ValidateSearchUrl(searchUrl);
	}

	/// <summary>
	/// True only when the credentials exist and login, URL and password are all non-blank; a
	/// whitespace-only value counts as blank.
	/// </summary>
	private static bool IsTestableConfig(RelativityLoginCredentials? credentials)
	{
		if (credentials == null)
		{
			return false;
		}
		if (!string.IsNullOrWhiteSpace(credentials.Login) && !string.IsNullOrWhiteSpace(credentials.Url))
		{
			return !string.IsNullOrWhiteSpace(credentials.Password);
		}
		return false;
	}
}
