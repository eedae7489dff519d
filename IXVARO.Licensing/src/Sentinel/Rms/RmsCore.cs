/*
 * Wraps a client of the licensing API. It fills the XML templates below with feature names,
 * versions, indexes or lock selectors, sends them through one shared application context, and
 * turns the XML replies into info objects or status codes. Most public methods first call
 * Initialize, which reuses or rebuilds that context for a server name and remembers the prior
 * name. On a library error many of them call ResetServerName, so later calls go back to that prior
 * server. Check-outs are tracked by a Guid handle mapped to their login session, and CheckIn and
 * Refresh look that handle up.
 */
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.DataObjects;
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using IXVARO.Licensing.Services.Deactivation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Rms
{
	/// <summary>
	/// Represent methods that have direct interactions with Sentinel RMS.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class RmsCore : IRmsCore, IDisposable
	{
		#region Constants

		// Action operations of scope
		private const string ActionCommuteCheckIn =
			"<returnCommuter>\r\n" +
			"	<featureName>{0}</featureName>{1}\r\n" +
			"</returnCommuter>";

		// Action operations of scope
		private const string ActionCommuteCheckOut =
			"<commute>\r\n" +
			"	<featureName>{0}</featureName>{1}\r\n" +
			"	<duration>{2}</duration>\r\n" +
			"</commute>";

		// Commuter feature version clause
		private const string CommuterFeatureVersionClause =
				"\r\n	<featureVersion>{0}</featureVersion>";

		// Feature version clause
		private const string FeatureVersionClause =
			"\r\n		<featureVersion>{0}</featureVersion>";

		// Getting more info on server's fingerprint query
		private const string FingerprintInfoQuery =
			"<?xml version=\"1.0\"?>\r\n" +
			"<sentinelQuery query=\"fingerprintInfo\" featureVersion=\"1.1\">\r\n" +
			"	<rawValue>Yes</rawValue>\r\n" +
			"</sentinelQuery>";

		// Specifies clients in the scope
		private const string ScopeClientInfo =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
			"<sentinelScope>\r\n" +
			"	<feature>\r\n" +
			"		<name>{0}</name>{1}\r\n" +
			"	</feature>\r\n" +
			"	<client index=\"{2}\"/>\r\n" +
			"</sentinelScope>";

		// Specifies first feature in the scope
		private const string ScopeFeatureInfo =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
			"<sentinelScope>\r\n" +
			"	<feature index=\"0\">\r\n" +
			"		<name>{0}</name>{1}\r\n" +
			"	</feature>\r\n" +
			"</sentinelScope>";

		// Specifies a feature by its index in the scope
		private const string ScopeFeatureInfoByIndex =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
			"<sentinelScope>\r\n" +
			"	<feature index=\"{0}\">\r\n" +
			"		<name></name>\r\n" +
			"		<version></version>\r\n" +
			"	</feature>\r\n" +
			"</sentinelScope>";

		// Specifies first feature and first license in the scope
		private const string ScopeLicenseInfo =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
			"<sentinelScope>\r\n" +
			"	<feature index=\"0\">\r\n" +
			"		<name>{0}</name>{1}\r\n" +
			"	</feature>\r\n" +
			"	<license index=\"0\">\r\n" +
			"		<hash/>\r\n" +
			"	</license>\r\n" +
			"</sentinelScope>";

		// Specifies server's info based on a lock code
		private const string ScopeLockCodeInfo =
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
			"<sentinelScope>\r\n" +
			"	<lockSelector>0x{0}</lockSelector>\r\n" +
			"</sentinelScope>";

		// Empty scope
		private const string ScopeServerInfo =
			"<sentinelScope></sentinelScope>";

		// Uninstall a license template
		private const string UninstallLicenseTemplate =
			"<uninstallData>\r\n" +
			"	<licenseHash>{0}</licenseHash>\r\n" +
			"	<license></license>\r\n" +
			"</uninstallData >";

		#endregion

		#region Properties

		// Current instance of Sentinel RMS ApplicationContext
		private com.fenrotia.licensing.ApplicationContext appContext;

		// Current instance of Sentinel RMS Attribute
		private com.fenrotia.licensing.Attribute attrAppContext;

		// Current instance of Sentinel RMS Attribute
		private com.fenrotia.licensing.Attribute attrLogin;

		// Current instance of Sentinel RMS Attribute
		private com.fenrotia.licensing.Attribute attrLogout;

		// Current instance of Sentinel RMS Attribute
		private com.fenrotia.licensing.Attribute attrRefresh;

		// Current instance of Sentinel RMS Attribute
		private com.fenrotia.licensing.Attribute attrTransfer;

		// Value holder for the current server name
		private string currentServerName;

		// Value holder for the prior server name
		private string previousServerName;

		// Current instance of Sentinel RMS LoginSession
		private com.fenrotia.licensing.LoginSession session;

		#endregion

		#region Variables

		// Accessor to products currently in use
		readonly private IDictionary<Guid, LicenseHandleObject> CheckedOutLicenses =
			new Dictionary<Guid, LicenseHandleObject>();

		public static long SentinelLicenseCountMax = 2097150;

		// Value of ENTITLEMENT_TRIAL_LICENSE_TYPE in Sentinel.h
		public static int TrialLicenseType = 1;

		#endregion

		#region Constructor

		// Represents client subcomponent of Sentinel RMS
		public RmsCore()
		{
			Log.Trace("RmsCore Constructor called");

			// Empty means no server has been chosen yet. Initialize only moves the current name
			// into previousServerName when it is non-empty, and ResetServerName does nothing while
			// previousServerName is empty.
			currentServerName = string.Empty;
			previousServerName = string.Empty;
		}

		#endregion

		#region Outsourced Methods

		/// <summary>
		/// Disposes the application context and the attribute objects, skipping any that were never
		/// assigned, and only then calls the library's global cleanup, so no context should be used
		/// after this.
		/// </summary>
		public void Dispose()
		{
			appContext?.Dispose();
			attrAppContext?.Dispose();
			attrLogin?.Dispose();
			attrLogout?.Dispose();
			attrRefresh?.Dispose();
			attrTransfer?.Dispose();

			com.fenrotia.licensing.LicensingAPI.cleanup();
		}

		// Checks in a license from a client and replenishes the availability
		// accordingly.  This method returns 0 on success, otherwise the Sentinel status code.
		public int CheckIn(string serverName, string comment, Guid handle, int unitsRequired, out int unitsRemaining)
		{
			// Set before the lookup so the out value is defined on every return. An unknown
			// handle, including the Guid.Empty left by a failed CheckOut, throws here with status
			// 210130 instead of returning a code.
			unitsRemaining = 0;

			if (!CheckedOutLicenses.ContainsKey(handle))
				throw new SentinelCoreLicensingException(
					new com.fenrotia.licensing.LicensingException(
						210130, "Nothing to check in."));

			var license = CheckedOutLicenses[handle];
			session = license.LoginSession;

			// Never releases more units than the handle holds. With 3 checked out and
			// unitsRequired 5, 3 are released and the entry is removed; with unitsRequired 1, 1 is
			// released and 2 remain.
			var unitsToRelease = Math.Min(unitsRequired, license.CheckOuts);

			try
			{
				attrLogout = new com.fenrotia.licensing.Attribute();
				attrLogout.set("logout_units_to_release",
					unitsToRelease.ToString());

				if (!string.IsNullOrEmpty(comment))
				{
					attrLogout.set("logout_vendor_usage_data", comment);
				}

				// The logout goes through the session stored at check-out, so serverName plays no
				// part here. If it throws, the tracked count and the dictionary entry stay as they
				// were.
				session.logout(attrLogout);

				license.CheckOuts -= unitsToRelease;

				unitsRemaining = Math.Max(0, license.CheckOuts);

				// A handle is forgotten once all its units are returned, so later CheckIn or
				// Refresh calls with it throw. Math.Max above keeps the reported remainder from
				// going below zero.
				if (license.CheckOuts <= 0)
				{
					CheckedOutLicenses.Remove(handle);
				}

				return 0;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				Log.Error($"Error when calling RmsCore.CheckIn(). Exception: {ex.ToLogMessage()}");

				// Failures come back as the library status code rather than as an exception, and
				// the handle stays tracked for another try.
				return ex.getStatusCode();
			}
			finally
			{
				attrLogout?.Dispose();
			}
		}

		// Checks out a license from the server and tamps down the amount of availability to indicate
		// that the license is in use, on loan, or reserved for product activation.
		public int CheckOut(string serverName, string featureName, string featureVersion, string comment, int unitsRequired,
			out Guid handle)
		{
			handle = Guid.Empty;
			// An empty serverName keeps the existing context if there is one. Otherwise a context
			// for that server is built and the prior server name is kept for rollback.
			Initialize(serverName);

			var license = new LicenseHandleObject();

			try
			{
				attrLogin = new com.fenrotia.licensing.Attribute();

				// Units, and the version and usage comment when given, travel as login attributes;
				// empty strings are left unset rather than sent.
				attrLogin.set("login_units_required", unitsRequired.ToString());

				if (!string.IsNullOrEmpty(featureVersion))
				{
					attrLogin.set("login_feature_version", featureVersion);
				}

				if (!string.IsNullOrEmpty(comment))
				{
					attrLogin.set("login_vendor_usage_data", comment);
				}

				// Each check-out gets its own session, kept in the dictionary under a fresh Guid.
				// The shared session field only holds the latest one and other calls overwrite it.
				session = new com.fenrotia.licensing.LoginSession();
				session.login(appContext, featureName, attrLogin);

				license.LoginSession = session;
				license.CheckOuts = unitsRequired;

				handle = Guid.NewGuid();
				// The handle is recorded only after login succeeds, so a failed check-out leaves
				// handle as Guid.Empty and adds no entry.
				CheckedOutLicenses.Add(handle, license);

				var plural = unitsRequired > 1 ? "s" : string.Empty;
				var versionMessage = string.IsNullOrEmpty(featureVersion) ? string.Empty : $" with featureVersion {featureVersion}";
				Log.Info($"Successfully checked out {unitsRequired} license{plural} for feature {featureName}{versionMessage} on {serverName}.");

				return 0;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				// Points the context back at the previous server so a failing server name does not
				// stick for later calls.
				ResetServerName();

				Log.Error($"Error when calling RmsCore.CheckOut(). Exception: {ex.ToLogMessage()}");

				return ex.getStatusCode();
			}
			finally
			{
				attrLogin?.Dispose();
			}
		}

		// Queries the server for all client infos
		public void GetAllClientInfos(string serverName, string featureName, string featureVersion,
			out IReadOnlyCollection<RmsClientInfo> clientInfos)
		{
			var tempList = new List<RmsClientInfo>();

			// Passing true also calls RmsPersistence.SetPersistence before the context is set up.
			Initialize(serverName, true);

			// Adds a featureVersion element after the name, or nothing when no version is given.
			// For example, version 2.0 places <featureVersion>2.0</featureVersion> on its own line
			// after <name>F</name>.
			var featureVersionClause = string.IsNullOrEmpty(featureVersion) ? string.Empty :
					string.Format(FeatureVersionClause, featureVersion);

			try
			{
				attrLogin = new com.fenrotia.licensing.Attribute();

				if (!string.IsNullOrEmpty(featureVersion))
				{
					attrLogin.set("login_feature_version", featureVersion);
				}

				session = new com.fenrotia.licensing.LoginSession();
				// A login for the feature is held open while the client list is read, and the
				// finally block logs it out.
				session.login(appContext, featureName, attrLogin);

				var errorCode = 0;
				var index = 0;

				// Clients are read by index 0, 1, 2 and so on until the query raises status
				// 210009, which ends the loop; any other status throws at once. With two clients,
				// indexes 0 and 1 succeed, index 2 raises 210009, and index ends at 3.
				while (errorCode != 210009)
				{
					var scopeInfo = string.Format(ScopeClientInfo, featureName, featureVersionClause, index);

					index++;

					try
					{
						var xClientInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo,
							com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_CLIENT_INFO_LATEST));

						tempList.Add(new RmsClientInfo(xClientInfo));
					}
					catch (com.fenrotia.licensing.LicensingException ex)
					{
						errorCode = ex.getStatusCode();

						if (errorCode != 210009)
						{
							Log.Error($"Error when calling RmsCore.GetAllClientInfos(). Exception: {ex.ToLogMessage()}");
							throw new SentinelCoreLicensingException(ex);
						}
					}
				}

				Log.Info($"Returned information on {index} clients.");

				clientInfos = tempList;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				// Status 214102 hands back the list gathered so far, which is empty if the login
				// itself failed, without rolling back the server. Clearing session stops the
				// finally block from logging out.
				if (ex.getStatusCode() == 214102)
				{
					Log.Debug($"Error when calling RmsCore.GetAllClientInfos() to retrieve feature named '{featureName}'. Exception: {ex.ToLogMessage()}");

					clientInfos = tempList;
					session = null;

					return;
				}

				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetAllClientInfos(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
			finally
			{
				// Logs out the session opened above, both on success and on every error path
				// except 214102.
				session?.logout();
			}
		}

		// Queries the server for all feature infos
		public void GetAllFeatureInfos(string serverName, out IReadOnlyCollection<RmsFeatureInfo> featureInfos)
		{
			// No login is made here. Features are walked by index with a scope whose name and
			// version are empty, until status 210010 ends the loop.
			Initialize(serverName);

			var errorCode = 0;
			var index = 0;

			var tempList = new List<RmsFeatureInfo>();

			while (errorCode != 210010)
			{
				var scopeInfo = string.Format(ScopeFeatureInfoByIndex, index);

				index++;

				try
				{
					var xFeatureInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo,
						com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_FEATURE_INFO_LATEST));
					tempList.Add(new RmsFeatureInfo(xFeatureInfo));
				}
				catch (com.fenrotia.licensing.LicensingException ex)
				{
					errorCode = ex.getStatusCode();

					// Any status other than 210010 drops the features gathered so far, rolls back
					// the server name and throws.
					if (errorCode != 210010)
					{
						ResetServerName();

						Log.Error($"Error when calling RmsCore.GetAllFeatureInfos(). Exception: {ex.ToLogMessage()}");

						throw new SentinelCoreLicensingException(ex);
					}
				}
			}

			Log.Info($"Returned information on {index} features.");

			featureInfos = tempList;
		}

		// Returns the name of the current contact server
		public void GetContactServer(out string contactServer)
		{
			// Uses the current context as it stands, or builds one with no contact server set if
			// none exists yet, so the answer reflects whatever server the last Initialize chose.
			Initialize();

			try
			{
				var rmsInfo = new RmsAppContextInfo(RmsHelper.ToXDocument(appContext.getInfo(
					ScopeServerInfo,
					com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_APPCONTEXT_INFO_LATEST)));

				contactServer = rmsInfo.ContactServer;

				// This query runs with an empty name and so shares the same context. A contact
				// server string equal to the server's IpAddress, compared ignoring case, is
				// swapped for its HostName; any other value is kept as is.
				GetServerInfo(out var serverInfo);

				contactServer = contactServer.Equals(serverInfo.IpAddress, StringComparison.OrdinalIgnoreCase) ? serverInfo.HostName : contactServer;

				Log.Debug($"Contact Server: {contactServer}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				Log.Error($"Error when calling RmsCore.GetContactServer(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Queries the server for feature information
		public int GetFeatureInfo(string serverName, string featureName, string featureVersion,
			out RmsFeatureInfo featureInfo)
		{
			Initialize(serverName);

			var featureVersionClause = string.IsNullOrEmpty(featureVersion) ? string.Empty :
				string.Format(FeatureVersionClause, featureVersion);

			// The scope selects feature index 0 matching the name and the optional version. Unlike
			// most queries here, failure returns a status code with an empty RmsFeatureInfo after
			// the server name is rolled back.
			var scopeInfo = string.Format(ScopeFeatureInfo, featureName, featureVersionClause);

			try
			{
				var xFeatureInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo,
					com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_FEATURE_INFO_LATEST));
				featureInfo = new RmsFeatureInfo(xFeatureInfo);

				Log.Debug($"Feature Info:\r\n{featureInfo}");

				return 0;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetFeatureInfo(). Exception: {ex.ToLogMessage()}");

				featureInfo = new RmsFeatureInfo();

				return ex.getStatusCode();
			}
		}

		// Queries the server for fingerprint info
		public void GetFingerprintInfo(string serverName, int lockSelector, out RmsFingerprintInfo fingerprintInfo)
		{
			Initialize(serverName);

			// A selector of 0 queries with the empty scope. Any other value is written as
			// uppercase hex after 0x, so 255 becomes 0xFF and -1 becomes 0xFFFFFFFF.
			var scopeInfo = lockSelector == 0 ? ScopeServerInfo :
				string.Format(ScopeLockCodeInfo, lockSelector.ToString("X"));

			try
			{
				// The query argument here is the FingerprintInfoQuery XML rather than one of the
				// library's query constants.
				var xFingerprintInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo, FingerprintInfoQuery));
				fingerprintInfo = new RmsFingerprintInfo(xFingerprintInfo);

				Log.Debug($"Fingerprint Info:\r\n{fingerprintInfo}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetFingerprintInfo(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Returns the path to the file where the licenses are stored
		public string GetLicenseFilePath(string serverName)
		{
			// Empty feature name and version make the scope ask for license index 0 under a
			// feature with an empty name. Only its storage path is used, and any failure throws
			// from GetLicenseInfo.
			GetLicenseInfo(serverName, string.Empty, string.Empty, out var licenseInfo);

			return licenseInfo.LicenseStorage;
		}

		// Queries the server for license information
		public void GetLicenseInfo(string serverName, string featureName, string featureVersion,
			out RmsLicenseInfo licenseInfo)
		{
			Initialize(serverName);

			var featureVersionClause = string.IsNullOrEmpty(featureVersion) ? string.Empty :
				string.Format(FeatureVersionClause, featureVersion);

			// Asks for license index 0 of feature index 0 matching the name and the optional
			// version.
			var scopeInfo = string.Format(ScopeLicenseInfo, featureName, featureVersionClause);

			try
			{
				var xLicenseInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo,
					com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_LICENSE_INFO_LATEST));
				licenseInfo = new RmsLicenseInfo(xLicenseInfo);

				Log.Debug($"License Info:\r\n{licenseInfo}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetLicenseInfo(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Queries the server for lock code info
		public void GetLockCodeInfo(string serverName, int lockSelector, out RmsLockCodeInfo lockCodeInfo)
		{
			Initialize(serverName);

			// Unlike GetFingerprintInfo, a selector of 0 gets no special case and is sent as 0x0.
			var scopeInfo = string.Format(ScopeLockCodeInfo, lockSelector.ToString("X"));

			try
			{
				var xLockCodeInfo = RmsHelper.ToXDocument(appContext.getInfo(scopeInfo,
					com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_LOCK_CODE_INFO_LATEST));
				lockCodeInfo = new RmsLockCodeInfo(xLockCodeInfo);

				Log.Debug($"Lock Code Info:\r\n{lockCodeInfo}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetLockCodeInfo(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Queries the server for its info
		public void GetServerInfo(string serverName, out RmsServerInfo serverInfo)
		{
			Initialize(serverName);

			try
			{
				// The empty scope selects the server itself. GetContactServer reaches this method
				// through the private overload, with an empty name.
				var xServerInfo = RmsHelper.ToXDocument(
					appContext.getInfo(ScopeServerInfo,
						com.fenrotia.licensing.LicensingConstants.FENROTIA_QUERY_SERVER_INFO_LATEST));
				serverInfo = new RmsServerInfo(xServerInfo);

				Log.Debug($"Server Info:\r\n{serverInfo}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.GetServerInfo(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Install licenses to the server
		public void InstallLicenses(string serverName, string licenseString)
		{
			// Splits on the platform newline with empty entries removed, and entries starting with
			// # or a bare line feed are skipped. Where the newline is CR LF,
			// "L1\r\n#note\r\n\r\nL2" installs L1 and then L2.
			var licenses = licenseString.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

			Initialize(serverName, true);

			foreach (var license in licenses)
			{
				if (string.IsNullOrEmpty(license) || license.StartsWith("\n") || license.StartsWith("#")) continue;

				try
				{
					appContext.install(license);

					Log.Info("Successfully installed a license.");
				}
				catch (com.fenrotia.licensing.LicensingException ex)
				{
					// The first failing license rolls back the server name and stops the loop;
					// licenses installed before it stay installed.
					ResetServerName();

					Log.Error($"Error when calling RmsCore.InstallLicenses(). Exception: {ex.ToLogMessage()}");

					throw new SentinelCoreLicensingException(ex);
				}
			}
		}

		// Redocks consumption from a license borrowed via the UnDock method.
		public int ReDock(string serverName, string featureName, string featureVersion, string comment,
			int unitsRequired, int lockMask)
		{
			Initialize(serverName, true);

			// Units, lock mask and the optional comment go in as transfer attributes. The lock
			// mask is sent as a decimal string, while the logs show it in hex.
			attrTransfer = new com.fenrotia.licensing.Attribute();
			attrTransfer.set("transfer_units_required",
				unitsRequired.ToString());
			attrTransfer.set("transfer_lock_mask", lockMask.ToString());

			if (!string.IsNullOrEmpty(comment))
			{
				attrTransfer.set("transfer_vendor_usage_data", comment);
			}

			try
			{
				var featureVersionClause = string.IsNullOrEmpty(featureVersion) ? string.Empty :
					string.Format(CommuterFeatureVersionClause, featureVersion);

				// The returnCommuter action names the feature and optional version. transfer
				// returns an acknowledgment code, which is then installed into this context to
				// complete the return.
				var commuteOptions = string.Format(ActionCommuteCheckIn, featureName, featureVersionClause);

				Log.Trace($"Calling RmsCore.ReDock() with serverName: '{serverName}'; featureName: '{featureName}'; featureVersion: {featureVersion}; unitsRequired: {unitsRequired}; lockMask: 0x{lockMask:X}.");

				var key = appContext.transfer(commuteOptions, null, attrTransfer, null);

				Log.Trace($"Commuter check in acknowledgment code:\r\n{key}");

				appContext.install(key);

				var plural = unitsRequired > 1 ? "s" : string.Empty;

				var versionMessage = string.IsNullOrEmpty(featureVersion) ? string.Empty : $", version {featureVersion}";

				Log.Info($"Successfully re-docked {unitsRequired} license{plural} for feature '{featureName}'{versionMessage} with lock mask 0x{lockMask:X} from server '{serverName}'.");

				return 0;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				var errorCode = ex.getStatusCode();

				// Status 210070, logged as a feature not checked out on this client, counts as
				// success: the server name is kept and 0 is returned.
				if (errorCode == 210070)
				{
					Log.Info($"Attempted to check in a license for the feature '{featureName}' that was not checked out on this client. Ignoring.");

					return 0;
				}

				ResetServerName();

				Log.Error($"Error when calling RmsCore.ReDock(). Exception: {ex.ToLogMessage()}");

				return errorCode;
			}
		}

		// Refreshes a checked-out license.
		public void Refresh(string serverName, Guid handle, int unitsRequired)
		{
			// Only handles from a successful CheckOut that still hold units are accepted; any
			// other handle throws with status 210130.
			if (!CheckedOutLicenses.ContainsKey(handle))
				throw new SentinelCoreLicensingException(
					new com.fenrotia.licensing.LicensingException(
						210130, "Nothing to refresh."));

			var license = CheckedOutLicenses[handle];
			session = license.LoginSession;

			attrRefresh = new com.fenrotia.licensing.Attribute();
			attrRefresh.set("refresh_units_required",
				unitsRequired.ToString());

			try
			{
				// Runs on the session stored for the handle. On failure the tracked units stay
				// unchanged and the server name is not rolled back.
				session.refresh(attrRefresh);
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				Log.Error($"Error when calling RmsCore.Refresh(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		// Revokes a license from and client and recreates a license for the server's use
		public void RevokeByPermissionTicket(string serverName, PermissionTicket permissionTicket, out string acknowledgement)
		{
			acknowledgement = string.Empty;

			Initialize(serverName, true);

			// Makes up to five install attempts. Status 210005 waits two seconds and retries; any
			// other status rolls back the server name and throws at once. Five results of 210005
			// in a row sleep ten seconds in total before the throw below.
			for (int i = 1; i <= 5; i++)
			{
				try
				{
					// The ticket bytes are passed to install as a Base64 string, and the string
					// that install returns becomes the acknowledgement.
					var xml = Convert.ToBase64String(permissionTicket.Ticket);

					Log.Trace($"Calling RmsCore.RevokeByPermissionTicket() with serverName: '{serverName}', {permissionTicket}");

					acknowledgement = appContext.install(xml);

					Log.Debug($"Successfully uninstalled license with key: {acknowledgement}.");

					return;
				}
				catch (com.fenrotia.licensing.LicensingException ex)
				{
					if (ex.getStatusCode() == 210005)
					{
						Log.Trace($"Attempt {i} of 5. RmsCore.RevokeByPermissionTicket() returned 'No Server Running' error. Waiting 2 seconds and retrying.");

						Thread.Sleep(2000);
					}
					else
					{
						ResetServerName();

						Log.Error($"Error when calling RmsCore.RevokeByPermissionTicket(). Exception: {ex.ToLogMessage()}");

						throw new SentinelCoreLicensingException(ex);
					}
				}
			}

			// Sentinel has failed to release the license. After 5 calls, the
			// deactivation error is thrown.
			throw new SentinelCoreLicensingException(
				new com.fenrotia.licensing.LicensingException(
					210005, "Maximum number of retries attempted."));
		}

		// Sets the license server name
		public void SetLicenseServer(string serverName)
		{
			// Only switches the context: an empty name keeps an existing one, and no persistence
			// step is taken.
			Initialize(serverName);
		}

		// Borrows license consumption from the server for a specified period of time.
		// This would lend consumption for a disconnected or unable to reach client.
		public int UnDock(string serverName, string featureName, string featureVersion, string comment,
			int unitsRequired, int expirationDays, int lockMask)
		{
			Initialize(serverName, true);

			attrTransfer = new com.fenrotia.licensing.Attribute();
			attrTransfer.set("transfer_units_required",
				unitsRequired.ToString());
			attrTransfer.set("transfer_lock_mask", lockMask.ToString());

			if (!string.IsNullOrEmpty(comment))
			{
				attrTransfer.set("transfer_vendor_usage_data", comment);
			}

			try
			{
				var featureVersionClause = string.IsNullOrEmpty(featureVersion) ? string.Empty :
					string.Format(CommuterFeatureVersionClause, featureVersion);

				// The commute action carries the feature, the optional version and expirationDays
				// as the duration, so 7 days gives <duration>7</duration>.
				var commuteOptions = string.Format(ActionCommuteCheckOut, featureName, featureVersionClause, expirationDays);

				Log.Trace($"Calling RmsCore.UnDock() with serverName: '{serverName}'; featureName: '{featureName}'; featureVersion: {featureVersion}; unitsRequired: {unitsRequired}; expirationDays: {expirationDays}; lockMask: 0x{lockMask:X}.");

				// transfer returns an authorization code, which is installed locally so the
				// borrowed units are held here. Unlike ReDock, every failure rolls back the server
				// name and returns its status.
				var key = appContext.transfer(commuteOptions, null, attrTransfer, null);

				Log.Trace($"Commuter check out authorization code:\r\n{key}");

				appContext.install(key);

				var plural = unitsRequired > 1 ? "s" : string.Empty;

				var versionMessage = string.IsNullOrEmpty(featureVersion) ? string.Empty : $", version {featureVersion}";

				Log.Info($"Successfully un-docked {unitsRequired} license{plural} for feature '{featureName}'{versionMessage} for {expirationDays} days with lock mask 0x{lockMask:X} from server '{serverName}'.");

				return 0;
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.UnDock(). Exception: {ex.ToLogMessage()}");

				return ex.getStatusCode();
			}
		}

		// Uninstalls a license from the server
		public void UninstallLicense(string serverName, string licenseHash)
		{
			Initialize(serverName, true);

			try
			{
				// The hash goes into the template with an empty license element. The reply is
				// parsed and logged only, and nothing is returned.
				var xml = string.Format(UninstallLicenseTemplate, licenseHash);

				var uninstallInfo = new RmsUninstallInfo(RmsHelper.ToXDocument(appContext.uninstall(xml)));

				Log.Debug($"Uninstall Info:\r\n{uninstallInfo}");
			}
			catch (com.fenrotia.licensing.LicensingException ex)
			{
				ResetServerName();

				Log.Error($"Error when calling RmsCore.UninstallLicense(). Exception: {ex.ToLogMessage()}");

				throw new SentinelCoreLicensingException(ex);
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Passes an empty name so the current context is reused rather than rebuilt.
		/// </summary>
		private void GetServerInfo(out RmsServerInfo serverInfo)
		{
			GetServerInfo(string.Empty, out serverInfo);
		}

		private void Initialize()
		{
			Initialize(string.Empty);
		}

		// Initializes the RMS client
		private void Initialize(string serverName, bool setPersistence = false)
		{
			// Persistence is set before the early return, so callers passing true get it even when
			// the context is reused.
			if (setPersistence)
				RmsPersistence.SetPersistence();

			// An empty name with a live context reuses it. A non-empty name, or a missing context,
			// builds a fresh context, even when the name equals the current one.
			if (string.IsNullOrEmpty(serverName) && appContext != null)
				return;

			// Only a non-empty current name moves into previousServerName. After calls with A and
			// then B, previous is A and current is B, so a failing call on B switches back to A.
			if (!string.IsNullOrEmpty(currentServerName))
			{
				previousServerName = currentServerName;
			}

			attrAppContext = new com.fenrotia.licensing.Attribute();

			// Every rebuilt context gets these same fixed settings. Only appcontext_contact_server
			// depends on the argument, and it is left unset for an empty name.
			attrAppContext.set("appcontext_auto_refresh", "no");
			attrAppContext.set("appcontext_control_remote_session", "allow-terminal-allow-rdp");
			attrAppContext.set("appcontext_enable_local_renewal", "no");
			attrAppContext.set("appcontext_network_timeout", "5");
			attrAppContext.set("appcontext_minimum_signing_key_index", "0");

			if (!string.IsNullOrEmpty(serverName))
			{
				attrAppContext.set("appcontext_contact_server", serverName);
			}

			appContext = new com.fenrotia.licensing.ApplicationContext(attrAppContext);

			// An empty name builds a context without touching currentServerName, so the last named
			// server is still the one that gets remembered.
			if (string.IsNullOrEmpty(serverName)) return;

			currentServerName = serverName;
		}

		// Sets the server name back to the previous server name used
		private void ResetServerName()
		{
			// There is nothing to roll back to until Initialize has been called with a name while
			// another name was already current.
			if (string.IsNullOrEmpty(previousServerName)) return;

			// Reuses the attribute object from the last Initialize with only the contact server
			// changed, so the other settings carry over. previousServerName stays the same, so a
			// second reset targets the same server.
			attrAppContext.set("appcontext_contact_server", previousServerName);

			appContext = new com.fenrotia.licensing.ApplicationContext(attrAppContext);

			currentServerName = previousServerName;
		}

		#endregion
	}
}
