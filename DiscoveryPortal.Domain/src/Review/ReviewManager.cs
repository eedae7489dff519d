/*
 * Domain entry point for review work, built over a review repository, a credential store, machine
 * settings and config settings. Most members forward straight to one of these. The saved host list
 * lives in machine settings under a fixed key; if reading it as ReviewHost objects throws, it is
 * read as plain host names, converted, and written back in the new shape. Saving the list reads it
 * first to choose between Set and Update, and storing credentials merges the new user name and
 * token onto whatever record is already stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using DiscoveryPortal.Domain.Configuration;
using VELMELIA.Logging;

namespace DiscoveryPortal.Domain.Review
{
    public sealed class ReviewManager
    {
        private readonly ICredentialRepository credentialManager;
        private readonly IReviewRepository reviewRepository;
        private readonly IMachineSettingsRepository machineSettingsRepository;
        private readonly IConfigSettings configSettings;

        public ReviewManager(IReviewRepository reviewRepository,
            ICredentialRepository credentialManager,
            IMachineSettingsRepository machineSettingsRepository,
            IConfigSettings configSettings)
        {
            this.reviewRepository = reviewRepository;
            this.credentialManager = credentialManager;
            this.machineSettingsRepository = machineSettingsRepository;
            this.configSettings = configSettings;
        }
        public string AuthenticationUrl => reviewRepository.AuthenticationUrl;

        public bool AddQuaroVikToLANROZOWorkflow => reviewRepository.AddQuaroVikToLANROZOWorkflow;

        public ReviewCredentials GetCredentials()
        {
            return credentialManager.Get<ReviewCredentials>();
        }

        public IReadOnlyCollection<ReviewProjectField> GetProjectFields(int projectId)
        {
            return reviewRepository.GetFieldsForProject(projectId);
        }

        public IReadOnlyCollection<ReviewFieldType> GetSavedFieldsList(string reviewFieldsFilePath)
        {
            return reviewRepository.GetSavedFieldsList(reviewFieldsFilePath);
        }

        public List<ReviewHost> GetSavedHostsList()
        {
            // The same key is used in SavedHostsList; the two must match or saves and reads would
            // go to different entries.
            string reviewHostName = "DalveVanHostList";
            List<ReviewHost> returnList = new List<ReviewHost>();
            try
            {
                // The null-conditional ToList yields null when the store returns null; the final
                // return turns that into an empty list.
                returnList = machineSettingsRepository.Get<IReadOnlyCollection<ReviewHost>>(reviewHostName)?.ToList();
            }
            catch (Exception)
            {
                Log.Info("Store read failed, trying the old format");
                // Each stored name becomes a host with an empty upload path, so ["alpha", "beta"]
                // becomes two ReviewHost entries named alpha and beta.
                returnList = (machineSettingsRepository.Get<IReadOnlyCollection<string>>(reviewHostName)?.ToList())
                                    .Select(hostName => new ReviewHost { Name = hostName, SmbUploadPath = string.Empty })
                                    .ToList();
                // Rewriting the key in the new shape lets the next read succeed on the first
                // attempt instead of falling back again.
                MigrateHostListToNewFormat(reviewHostName, returnList);
            }
            return returnList ?? new List<ReviewHost>();
        }

        /// <summary>
        /// Deletes the key before setting it; any failure is only logged, so the caller still gets
        /// the converted list even if the store was not rewritten.
        /// </summary>
        private void MigrateHostListToNewFormat(string key, List<ReviewHost> hostsInFewFormat)
        {
            try
            {
                this.machineSettingsRepository.DeleteKey(key);
                this.machineSettingsRepository.Set(key, hostsInFewFormat);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to migrate review host list to new format. {ex}");
            }
        }

        public bool SavedHostsList(IReadOnlyCollection<ReviewHost> reviewHostList)
        {
            try
            {
                string reviewHostName = "DalveVanHostList";
                // Reading first may itself trigger the old-format migration before the save
                // happens.
                List<ReviewHost> returnList = GetSavedHostsList();

                // A missing or empty list is created with Set; otherwise the existing entry is
                // changed with Update.
                if (returnList == null || returnList.Count <= 0)
                {
                    machineSettingsRepository.Set(reviewHostName, reviewHostList);
                }
                else
                {
                    // The update function ignores the current value and returns the given list, so
                    // stored hosts are replaced, not merged.
                    machineSettingsRepository.Update<IReadOnlyCollection<ReviewHost>>(reviewHostName, (host) => reviewHostList);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the read above, is logged and reported as
                // false instead of being thrown.
                Log.Error($"Failed to save review host list. {ex}");

                return false;
            }
        }



        /// <summary>
        /// Tests write access by creating and then deleting a small temporary file; any failure,
        /// such as a missing folder, a denied write or a failed delete, returns false.
        /// </summary>
        public bool CanWriteToFolder(string folderPath)
        {
            try
            {
                // The N format gives 32 hex digits without hyphens, so probes running at the same
                // time use different file names.
                string testFilePath = Path.Combine(folderPath, $"write-test-{Guid.NewGuid():N}.tmp");
                File.WriteAllText(testFilePath, "test");
                File.Delete(testFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void SetActiveHost(string hostName, string value)
        {
            // The value is written under the key passed as hostName; SetActiveUploadPath and
            // SetActiveUploadType do the same, so callers choose the config key through that
            // argument.
            configSettings.SetKey(hostName, value);
        }

        public void SetActiveUploadPath(string hostName, string value)
        {
            configSettings.SetKey(hostName, value);
        }

        public void SetActiveUploadType(string hostName, string value)
        {
            configSettings.SetKey(hostName, value);
        }

        public string SaveReviewFields(IReadOnlyCollection<ReviewFieldType> reviewFieldList, string reviewFieldsFilePath, out long reviewFieldsFileSize)
        {
            return reviewRepository.SaveReviewFields(reviewFieldList, reviewFieldsFilePath, out reviewFieldsFileSize);
        }

        public void StoreCredentials(ReviewCredentials credentials)
        {
            // Starts from the stored record, or a default one if none is stored, and changes only
            // Username and AccessToken, so any other stored fields are kept.
            var current = GetCredentials() ?? new ReviewCredentials();
            credentialManager.Store(current with { Username = credentials.Username, AccessToken = credentials.AccessToken });
        }
    }
}
