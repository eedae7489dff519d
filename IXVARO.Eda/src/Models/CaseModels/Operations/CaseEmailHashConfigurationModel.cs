using System.Collections.Generic;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Data model for managing the relationship between a case and its emails including member naming rules
    /// and email header details.
    /// </summary>
    internal sealed class CaseEmailHashConfigurationModel : ICaseEmailHashConfigurationModel
    {
        private readonly IAuditRepository AuditRepo;
        private readonly ICaseEmailHashConfigurationRepository CaseEmailHashConfigRepo;
        private readonly IEdaCase EdaCase;
        internal CaseEmailHashConfigurationModel(ICaseEmailHashConfigurationRepository caseEmailHashConfigurationRepository,
            IAuditRepository auditRepository, IEdaCase edaCase)
        {
            EdaCase = edaCase;
            CaseEmailHashConfigRepo = caseEmailHashConfigurationRepository;
            AuditRepo = auditRepository;
        }
        /// <summary>
        /// Determines whether a hash configuration is the same as the current case configuration.
        /// </summary>
        /// <param name="caseConfigHash">Configuration MD5 hash string</param>
        /// <returns>
        /// Returns true if the hash configuration MD5 value is the same as the current global settings for that
        /// hash member.  Otherwise false is returned.
        /// </returns>
        public bool CaseConfigurationSameAsGlobal(string caseConfigHash)
        {
            // The template id stored on the case selects which global configuration the hash is
            // compared with.
            var currentTemplateId = EdaCase.Properties.EmailHashConfigTemplateId;
            return EdaCase.EdaEnvironment.GlobalEmailHashConfiguration.GetMemberHashForConfiguration(
                currentTemplateId) == caseConfigHash;
        }
        /// <summary>
        /// Writes the provided hash configuration members with their ID to the database.  If email hash member
        /// values for the case don't exist, the data will be initialized from the global configuration
        /// values.
        /// </summary>
        /// <remarks>
        /// If the case doesn't already have hash configuration members, then all values must be written to the
        /// database.  The configuration values for a case are loaded once for its lifetime in EDA; regardless of future
        /// changes at the global level.
        /// </remarks>
        /// <param name="hashConfigurationMembers">Selected members to are part of the configuration</param>
        /// <param name="memberHash">Hash value of member configuration</param>
        /// <param name="templateId">Template ID of the base configuration</param>
        public void CreateHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers,
            string memberHash, int templateId)
        {
            //  Only get the global value for the ID body separator and normalization settings if the case
            //  isn't initialized yet.
            ICollection<EmailHashMemberValue> globalValues = null;
            // Global values are fetched only when the case has no member values yet. Otherwise
            // null is passed, and the case's existing values are left as they are.
            if (!CaseEmailHashConfigRepo.HashMemberValuesExist())
            {
                globalValues = EdaCase.EdaEnvironment.GlobalEmailHashConfiguration.GetAllHashMembers();
            }
            CaseEmailHashConfigRepo.CreateHashConfiguration(hashConfigurationMembers, globalValues);
            //  Audit the creation of the configuration
            var auditMessage = "Created email hash configuration for this case.";
            // The version number is 0 in the creation audit. Only SaveHashConfiguration records an
            // incremented version.
            AddAuditRecord(AuditAction.EnumerationCreate, 0, auditMessage);
            // The case properties are updated only after the repository write and the audit
            // record. If either of those throws, the properties keep their earlier values.
            EdaCase.Properties.EmailHashConfigMemberHash = memberHash;
            EdaCase.Properties.EmailHashConfigTemplateId = templateId;
        }
        /// <summary>
        /// Gets the superset of all available hash member display info that can be displayed.  These members
        /// can be customized for case email communication hash formulation.
        /// </summary>
        /// <returns>
        /// Collection of hash member display details; these can be used for case email communication hash
        /// formulation.
        /// </returns>
        public SortedSet<HashMemberDisplayInfo> GetAllAvailableMembers()
        {
            //  Display name will be used as the keys to order the collection            
            return new SortedSet<HashMemberDisplayInfo>(CaseEmailHashConfigRepo.GetAllAvailableMembers(), new CompareByDisplayName());
        }
        /// <summary>
        /// Gets all email hash members included in the configuration sorted by the column order in the
        /// results container.
        /// </summary>
        /// <returns>
        /// Collection of email hash member display info sorted by the column order.
        /// See <see cref="HashMemberDisplayInfo.ColumnOrder" /> for details.
        /// </returns>
        public SortedSet<HashMemberDisplayInfo> GetAllMembersInConfiguration()
        {
            // Ordering uses CompareBySortOrder. Members that this comparer ranks as equal are
            // collapsed to one entry by the SortedSet.
            return new SortedSet<HashMemberDisplayInfo>(CaseEmailHashConfigRepo.GetAllMembersInConfiguration(), new CompareBySortOrder());
        }
        /// <summary>
        /// Default member ID body separator and email address normalization settings.
        /// </summary>
        /// <remarks>
        /// If this is a configuration that is created on the case for the first time, it is required to
        /// write all member values.
        /// </remarks>
        /// <returns>
        /// Formatted list member value objects that correspond to the email member hash definition parameters
        /// on how to split and concatenate email headers.  See
        /// <see cref="EmailHashMemberValue" /> for details.
        /// </returns>
        public IList<EmailHashMemberValue> GetEmailHashMemberValuesInSortOrder()
        {
            return CaseEmailHashConfigRepo.GetEmailHashMemberValuesInSortOrder();
        }
        /// <summary>
        /// Gets the configuration name for the default configuration assigned to the current case.
        /// </summary>
        /// <remarks>
        /// If this is a configuration defined in global settings, it is required to query
        /// the parent management repository for this lookup.
        /// </remarks>
        /// <returns>Name of the configuration</returns>
        public string GetGlobalConfigurationName()
        {
            var currentTemplateId = EdaCase.Properties.EmailHashConfigTemplateId;
            var config = EdaCase.EdaEnvironment.GlobalEmailHashConfiguration.GetSingleHashConfigurationData(
                currentTemplateId);
            // A template id with no global configuration gives an empty name instead of null.
            return config != null ? config.ConfigurationName : string.Empty;
        }
        /// <summary>
        /// Persists the provided email hash configuration selections as a custom configuration for the case.  The
        /// provided hash members will become the only members used in email condensing for communication FIL 
        /// files.
        /// </summary>
        /// <param name="hashConfigurationMembers">Selected members to form the hash comparison condensing</param>
        /// <param name="currentVersion">Current configuration version id</param>
        /// <param name="memberHash">Condensed MD5 hash of the member configurations</param>
        public void SaveHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers,
            int currentVersion, string memberHash)
        {
            var newVersion = currentVersion + 1;
            // The repository receives the version before the increment, while the audit record and
            // the case property receive currentVersion + 1. For example, 3 is passed here and 4 is
            // stored.
            CaseEmailHashConfigRepo.SaveHashConfiguration(hashConfigurationMembers, currentVersion);
            //  Audit the update of the configuration
            var auditMessage = $"Updated email hash configuration; version changed from {currentVersion} to {newVersion}";
            AddAuditRecord(AuditAction.EnumerationUpdate, newVersion, auditMessage);
            EdaCase.Properties.EmailHashConfigMemberHash = memberHash;
            EdaCase.Properties.EmailHashConfigurationVersion = newVersion;
        }
        /// <summary>
        /// Validates that a set of email hash members were initialized as part of case email resource load.
        /// </summary>
        /// <remarks>
        /// Case email hash member configurations should initialize during case initialization.  If the
        /// members don't exist, they will be populated from non-configurable data.
        /// </remarks>
        public void ValidateEmailHashConfiguration()
        {
            // Both the members and their values must exist. If either is missing, the case is
            // rebuilt from the environment's default template.
            if (CaseEmailHashConfigRepo.EmailHashMembersExist() && CaseEmailHashConfigRepo.HashMemberValuesExist())
                return;

            var defaultConfigTemplateId = EdaCase.EdaEnvironment.SharedProperties.DefaultEmailHashConfigurationId;
            var globalEmailHashConfigModel = EdaCase.EdaEnvironment.GlobalEmailHashConfiguration;
            var members = globalEmailHashConfigModel.GetAllMembersInConfiguration(defaultConfigTemplateId);
            var memberHash = globalEmailHashConfigModel.GetMemberHashForConfiguration(defaultConfigTemplateId);
            // CreateHashConfiguration loads global values only when the member values are missing,
            // so a case that lacks only the members keeps its values.
            CreateHashConfiguration(members, memberHash, defaultConfigTemplateId);
        }

        private void AddAuditRecord(AuditAction action, int versionNumber, string auditMessage)
        {
            // The two trailing audit fields are always passed as empty strings.
            AuditRepo.AddAudit(action, typeof(EmailHashConfigurationMemberMgmt).ToString(), versionNumber, auditMessage, "", "");
        }
    }
}
