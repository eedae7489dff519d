/*
 * Has the same shape as the Relativity manager, but works with a RelativityOne configuration that
 * adds a staging URL, a client id and a client secret to the login credentials. Data calls go
 * straight to the RelativityOne repository, and the configuration is loaded and stored through the
 * credential repository. Login checks the credentials and the three extra values in a fixed order
 * and throws on the first blank one. CheckSavedCredentials screens the same values first and
 * returns an invalid result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DiscoveryPortal.Domain.RelativityOne;

namespace DiscoveryPortal.Domain.Relativity;

public class RelativityOneManager
{
	/// <summary>
	/// The same field-name strings as the RelativityManager constants, kept here as a separate
	/// copy.
	/// </summary>
	public static readonly string RelExtractedTextFieldName = "Extracted Text";

	public static readonly string RelFileNameFieldName = "PriviDorFileName";

	public static readonly string RelFileSizeFieldName = "PriviDorFileSize";

	public static readonly string RelFolderPathFieldName = "PriviDorExploreNativeFileFolder";

	public static readonly string RelImageFilePathsFieldName = "PriviDorIxvaroImageFilePaths";

	public static readonly string RelNativeFilePathFieldName = "PriviDorExploreNativeFilePath";

	private readonly ICredentialRepository credentialManager;

	private readonly IRelativityOneRepository relativityOneRepository;

	public RelativityOneManager(IRelativityOneRepository relativityOneRepository, ICredentialRepository credentialManager)
	{
		this.relativityOneRepository = relativityOneRepository;
		this.credentialManager = credentialManager;
	}

	/// <summary>
	/// Returns both the result and whatever configuration was loaded, even when it is partial or
	/// null.
	/// </summary>
	public (RelativityLoginResult Result, RelativityOneConfiguration? SavedConfiguration) CheckSavedCredentials()
	{
		RelativityOneConfiguration? configuration = GetConfiguration();
		// The credentials, staging URL, client id and secret are all tested here, so that Login
		// is only called with a complete configuration.
		if (!IsTestableConfig(configuration?.Credentials) || string.IsNullOrWhiteSpace(configuration?.StagingURL) || string.IsNullOrWhiteSpace(configuration?.ClientId) || string.IsNullOrWhiteSpace(configuration?.ClientSecret))
		{
			return (Result: new RelativityLoginResult
			{
				IsValid = false,
				ErrorMessage = "No configuration saved"
			}, SavedConfiguration: configuration);
		}
		// A saved configuration with credentials but no staging URL, client id or secret returns
		// an invalid result above instead of reaching this call.
		return (Result: Login(configuration), SavedConfiguration: configuration);
	}

	/// <summary>
	/// CheckSavedCredentials treats a null result from here as untestable.
	/// </summary>
	public RelativityOneConfiguration? GetConfiguration()
	{
		return credentialManager.Get<RelativityOneConfiguration>();
	}

	public IReadOnlyCollection<RelativityField> GetFields(int workspaceId)
	{
		return relativityOneRepository.GetFields(workspaceId);
	}

	public IReadOnlyCollection<RelativityFolder> GetFolderChildren(RelativityWorkspaceId workspaceId, RelativityFolderId folderId)
	{
		return relativityOneRepository.GetFolderChildren(workspaceId, folderId);
	}

	public RelativityQueryInformation GetQueryInformation(string searchUrl)
	{
		return relativityOneRepository.GetQueryInformation(searchUrl);
	}

	public RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId)
	{
		return relativityOneRepository.GetRootFolder(workspaceId);
	}

	public RelativitySearchArtifact GetSearchArtifacts(string searchUrl)
	{
		return relativityOneRepository.GetSearchArtifacts(searchUrl);
	}

	public IReadOnlyCollection<RelativityWorkspace> GetWorkspaces()
	{
		return relativityOneRepository.GetWorkspaces();
	}

	/// <summary>
	/// Validation order: null config, then login, password, URL, staging URL, client id and client
	/// secret. For example, a config with a blank password and a blank client id throws for
	/// Password only.
	/// </summary>
	public RelativityLoginResult Login(RelativityOneConfiguration config)
	{
		if (config == null)
		{
			throw new ArgumentNullException("Parameter 'config' must not be null");
		}
		// A null Credentials object throws a NullReferenceException here; CheckSavedCredentials
		// avoids this because IsTestableConfig returns false for null credentials.
		if (string.IsNullOrWhiteSpace(config.Credentials.Login))
		{
			throw new ArgumentException("'Login' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(config.Credentials.Password))
		{
			throw new ArgumentException("'Password' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(config.Credentials.Url))
		{
			throw new ArgumentException("'Url' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(config.StagingURL))
		{
			throw new ArgumentException("'StagingURL' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(config.ClientId))
		{
			throw new ArgumentException("'ClientId' value must be specified");
		}
		if (string.IsNullOrWhiteSpace(config.ClientSecret))
		{
			throw new ArgumentException("'ClientSecret' value must be specified");
		}
		// Reached only after all seven checks pass.
		return relativityOneRepository.Login(config);
	}

	/// <summary>
	/// Forwarded unchanged, including the cancellation token and the progress reporter.
	/// </summary>
	public IReadOnlyCollection<RelativityDocument> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress)
	{
		return relativityOneRepository.ReadDocuments(workspaceId, searchId, batchSize, startIndex, cancellationToken, progress);
	}

	/// <summary>
	/// Stores the whole configuration, client secret included, through the credential repository.
	/// </summary>
	public void SaveCredentials(RelativityOneConfiguration credentials)
	{
		credentialManager.Store(credentials);
	}

	public bool ValidateSearchUrl(string searchUrl)
	{
		return relativityOneRepository.ValidateSearchUrl(searchUrl);
	}

	/// <summary>
	/// Matches the RelativityManager check: null credentials, or a blank login, URL or password,
	/// give false. It tests only the nested credentials; the caller checks the other three values.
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
