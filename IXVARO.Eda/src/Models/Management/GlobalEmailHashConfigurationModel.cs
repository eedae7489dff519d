using System.Collections.Generic;
using System.Linq;
using IXVARO.Dps.Hashing;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.Management;
using IXVARO.Eda.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Management-side model for global email hash configuration templates; every add, modify,
    /// delete and default change it makes also writes a global audit record.
    /// </summary>
    internal sealed class GlobalEmailHashConfigurationModel : IGlobalEmailHashConfigurationModel
    {
        private readonly IEdaEnvironment EarlyDataAnalyzer;
        private readonly IGlobalEmailHashConfigurationRepository GlobalEmailHashConfigRepo;
        #region "Constructors"

        internal GlobalEmailHashConfigurationModel(IEdaEnvironment earlyDataAnalyzer, IGlobalEmailHashConfigurationRepository globalEmailHashConfigurationRepository)
        {
            EarlyDataAnalyzer = earlyDataAnalyzer;
            GlobalEmailHashConfigRepo = globalEmailHashConfigurationRepository;
        }
        #endregion "Constructors"


        #region "Public methods"

        /// <summary>
        /// Used in the datagrid of the management email hash config dialog.
        /// Returns a list of ALL of the default emails hash columns. The hash member needs both the tableName and the columnName
        /// to form the hash. The display name is not necessary but should be nice to have so that the friendly names can be displayed
        /// to the user. Additionally, the hash member attributes can be used to validate that a hash of a specifc configuration is not 
        /// incomplete, and indicate that a new configuration template should be made by the user.
        /// Returns: the default hash members with their proper table and column names and display names.
        /// </summary>
        /// <returns></returns>
        public IList<HashableEmailColumnDefinitionObject> GetAllHashMemberDisplayValues()
        {
            return GlobalEmailHashConfigRepo.GetAllHashMembers()
            .Select(x => new HashableEmailColumnDefinitionObject()
            {
                TableName = x.TableName,
                ColumnName = x.ColumnName,
                PropertyName = x.PropertyName,
                DisplayName = x.DisplayName,
            }).ToList();
        }

        /// <summary>
        /// Returns the email hash members' Database value and friendly display name
        /// in an unsorted manner (typically this version would be used after running another sort method)
        /// </summary>
        /// <returns></returns>
        public ICollection<EmailHashMemberValue> GetAllHashMembers()
        {
            return GlobalEmailHashConfigRepo.GetAllHashMembers();
        }

        /// <summary>
        /// Returns the email hash members' Database value and friendly display name
        /// Note: This method returns a sorted datatype:
        /// http://msdn.microsoft.com/en-us/library/vstudio/dd412070.aspx#Y13  (SortedSet backed by SortedDictionary)
        /// http://msdn.microsoft.com/en-us/library/f7fta44c.aspx
        /// 
        /// SortedSet<T> class represents a collection of objects that is 
        /// maintained in sorted order. Because SortedSet<T> does not accept duplicate elements, 
        /// you can use it to maintain a set of unique objects.
        /// </summary>
        /// <returns></returns>
        public SortedSet<HashMemberDisplayInfo> GetAllHashMembersSorted()
        {
            IEnumerable<EmailHashMemberValue> allMembers = GlobalEmailHashConfigRepo.GetAllHashMembers();
            IEnumerable<HashMemberDisplayInfo> allMemberDisplayInfo = allMembers
                .Select(x => new HashMemberDisplayInfo
                {
                    Id = x.Id,
                    DisplayName = x.DisplayName
                });

            // SortedSet drops any element its comparer ranks equal to another, so two members with
            // the same display name would leave only one of them in the result.
            var hashMembersSortedSet =
                new SortedSet<HashMemberDisplayInfo>(allMemberDisplayInfo, new CompareByDisplayName());
            return hashMembersSortedSet;
        }


        /// <summary>
        /// Used in the datagrid of the management email hash config dialog.
        /// Similar to the method GetAllHashMembersSorted()
        /// 
        /// Returns the email hash members specified by the configurationId, referencing the hash that unifies the
		/// configuration template (and ORDERED BY the sort Order)
		/// 
		/// Note: This method returns a sorted datatype:
		/// http://msdn.microsoft.com/en-us/library/vstudio/dd412070.aspx#Y13
		/// http://msdn.microsoft.com/en-us/library/f7fta44c.aspx
		/// 
		/// SortedSet<T> class represents a collection of objects that is 
		/// maintained in sorted order. Because SortedSet<T> does not accept duplicate elements, 
		/// you can use it to maintain a set of unique objects.
        /// </summary>
        /// <param name="configurationId">The identifier for the email hash configuration template</param>
        /// <returns>Hash members contained within a sorted datatype</returns>
        public SortedSet<HashMemberDisplayInfo> GetAllMembersInConfiguration(int configurationId)
        {
            IEnumerable<HashMemberDisplayInfo> allMembersInConfiguration
                = GlobalEmailHashConfigRepo.GetAllMembersInConfiguration(configurationId);

            // Ordering comes from CompareBySortOrder; members whose sort order compares equal
            // collapse to a single entry in the set.
            var sortedSetResult = new SortedSet<HashMemberDisplayInfo>(allMembersInConfiguration, new CompareBySortOrder());
            return sortedSetResult;
        }

        public int GetConfigurationCount()
        {
            return GlobalEmailHashConfigRepo.GetConfigurationCount();
        }

        public IList<EmailHashConfiguration> GetHashConfigurationList()
        {
            return GlobalEmailHashConfigRepo.GetHashConfigurationList();
        }

        public string GetMemberHashForConfiguration(int configurationId)
        {
            return GlobalEmailHashConfigRepo.GetMemberHashForConfiguration(configurationId);
        }

        public EmailHashConfiguration GetSingleHashConfigurationData(int configurationId)
        {
            return GlobalEmailHashConfigRepo.GetSingleHashConfigurationData(configurationId);
        }

        /// <summary>
        /// Adds the new hash configuration.
        /// </summary>
        /// <param name="configurationName">Name of the configuration.</param>
        /// <param name="configurationMemberIds">The configuration member ids, which reference ids in the
        /// tblEmailHashMemberValues table (in the dbo schema) that place the strings of value 
        /// "tableName.columnName" such as "tblEmailHeader.SenderEmailAddress"</param>
        /// <returns>the version number after inserting the new hash</returns>
        public int AddNewHashConfiguration(string configurationName, IList<int> configurationMemberIds)
        {
            // The hash is computed from the member id list before insert, so the stored hash
            // always matches the ids passed in the same call.
            string technologyHash = EmailHashingHelper.GenerateMemberListHash(configurationMemberIds);

            int newVersion = GlobalEmailHashConfigRepo.AddNewHashConfiguration(configurationName,
                technologyHash, configurationMemberIds);

            // Audited under the version number returned by the repository, not a configuration id;
            // Modify below audits under the configuration id instead.
            AddAuditRecord(GlobalAuditActions.Add, typeof(EmailHashConfiguration).ToString(),
                    newVersion, "Created '" + configurationName + "' email hash configuration template");

            return newVersion;
        }

        /// <summary>
        /// Deletes a hash configuration template. If it is the default configuration, the default
        /// is reset to the legacy configuration before the configuration is removed.
        /// </summary>
        /// <param name="configurationId"></param>
        /// <param name="configurationName"></param>
        public void DeleteHashConfiguration(int configurationId, string configurationName)
        {
            // Deleting the current default would leave new cases pointing at a removed template,
            // so the default is moved first and the move is audited on its own.
            if (configurationId == EarlyDataAnalyzer.SharedProperties.DefaultEmailHashConfigurationId)
            {
                // Id 1 is the template audited as "Legacy" below.
                int defaultIdToSet = 1;
                UpdateDefaultConfiguration(defaultIdToSet, "Legacy");
                // The name arrives with a " (default)" suffix when it is the default; LastIndexOf
                // returns -1 if the suffix is absent, and Remove(-1) throws
                // ArgumentOutOfRangeException, so callers must pass the suffixed name here.
                configurationName = configurationName.Remove(
                    configurationName.LastIndexOf(" (default)", System.StringComparison.CurrentCulture));
            }

            // The repository delete runs only after the default has been reset, so the default
            // never refers to the deleted id.
            GlobalEmailHashConfigRepo.DeleteHashConfiguration(configurationId);

            AddAuditRecord(GlobalAuditActions.Delete, typeof(EmailHashConfiguration).ToString(),
                configurationId, "Deleted '" + configurationName + "' email hash configuration template");
        }

        public void ModifyExistingHashConfiguration(int configurationId, string configurationName,
            IEnumerable<int> configurationMemberIds)
        {
            // Same hashing as Add, so a modified template can be compared with other templates by
            // member hash.
            string technologyHash = EmailHashingHelper.GenerateMemberListHash(configurationMemberIds);

            int newVersion = GlobalEmailHashConfigRepo.ModifyExistingHashConfiguration(configurationId,
                technologyHash, configurationMemberIds);

            AddAuditRecord(GlobalAuditActions.Modify, typeof(EmailHashConfiguration).ToString(), configurationId,
                    "Modified '" + configurationName + "' email hash configuration template - version number is now " +
                    newVersion);
        }

        /// <summary>
        /// Sets the default email hash configuration id within the shared properties
        /// and audits the change.
        /// </summary>
        /// <param name="configurationId"></param>
        /// <param name="configurationName"></param>
        public void UpdateDefaultConfiguration(int configurationId, string configurationName)
        {
            // Changes the shared default used for new cases; existing cases keep whatever
            // configuration they already have.
            EarlyDataAnalyzer.SharedProperties.DefaultEmailHashConfigurationId = configurationId;

            AddAuditRecord(GlobalAuditActions.UpdateDefaults, typeof(EdaSharedProperties).ToString(), configurationId,
                "Set '" + configurationName + "' email hash configuration template as default for new cases");
        }

        #endregion "Public methods"

        #region "Private methods"

        /// <summary>
        /// Passes null as the final argument to the environment's audit call for every record
        /// written by this class.
        /// </summary>
        private void AddAuditRecord(GlobalAuditActions action, string type, int configurationId, string description)
        {
            EarlyDataAnalyzer.AddAuditRecord(action, type, configurationId, description, null);
        }

        #endregion "Private methods"
    }
}
