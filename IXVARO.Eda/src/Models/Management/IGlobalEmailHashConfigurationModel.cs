using System.Collections.Generic;
using IXVARO.Dps.Hashing;
using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the email hash configuration.
    /// All methods contain database interactions.
    /// </summary>
    public interface IGlobalEmailHashConfigurationModel
    {
        /// <summary>
        /// Gets all hash configurations from the database.
        /// </summary>
        /// <returns>A List of hash configuration objects.</returns>
        IList<EmailHashConfiguration> GetHashConfigurationList();

        /// <summary>
        /// Gets a particular hash configuration from the database.
        /// </summary>
        /// <param name="configurationId">The id of the configuration to get.</param>
        /// <returns>The object of the specified configuration.</returns>
        EmailHashConfiguration GetSingleHashConfigurationData(int configurationId);

        /// <summary>
        /// Gets the number of hash configurations for this case.
        /// </summary>
        /// <returns>The number of hash configurations for this case.</returns>
        int GetConfigurationCount();

        /// <summary>
        /// Gets the list of all hash members.
        /// </summary>
        /// <returns>A list of all hash members.</returns>
        ICollection<EmailHashMemberValue> GetAllHashMembers();

        /// <summary>
        /// Gets a list of hash members with the display names specified ordered based on specified order.
        /// This will use the select specified in IxvaroObjectDefinitions.emailhashablecolumns
        /// </summary>
        /// <returns>the list of hash members with the display names specified, sorted based on the specified order</returns>
        SortedSet<HashMemberDisplayInfo> GetAllHashMembersSorted();

        /// <summary>
        /// Gets list of members that will be in the specifed configuration.
        /// </summary>
        /// <param name="configurationId">The configuration to look up the members for.</param>
        /// <returns>List of members</returns>
        SortedSet<HashMemberDisplayInfo> GetAllMembersInConfiguration(int configurationId);

        /// <summary>
        /// Gets the list of all hash member display values.
        /// </summary>
        /// <returns>A list of all hash members columns with true or false for being a valid indicator and the member label.</returns>
        IList<HashableEmailColumnDefinitionObject> GetAllHashMemberDisplayValues();

        /// <summary>
        /// Updates the default configuration with the new configuration name.
        /// </summary>
        /// <param name="configurationId">The new hash configuration id.</param>
        void UpdateDefaultConfiguration(int configurationId, string configurationName);

        /// <summary>
        /// Gets the members string for the specified configuration.
        /// </summary>
        /// <param name="configurationId">The specified configuration id.</param>
        /// <returns>A string containing all of the members of the configuration sorted by label.</returns>
        string GetMemberHashForConfiguration(int configurationId);

        /// <summary>
        /// Deletes a hash configuration for the case.
        /// </summary>
        /// <param name="configurationId">The configuration to be deleted.</param>
        /// <param name="configurationName">The name of the configuration to delete.</param>
        void DeleteHashConfiguration(int configurationId, string configurationName);

        /// <summary>
        /// Adds a new hash configuration for the specified case.
        /// </summary>
        /// <param name="configurationName">The name of the configuration.</param>
        /// <param name="configurationMemberIds">The hash member ids that will define this hash configuration.</param>
        int AddNewHashConfiguration(string configurationName, IList<int> configurationMemberIds);

        /// <summary>
        /// Modifies a hash configuration with a new name and new members based on the specified configuration.
        /// </summary>
        /// <param name="configurationId">The configuration to update.</param>
        /// <param name="configurationName">The configuration name to update.</param>
        /// <param name="configurationMemberIds">The new members to update the configuration with.</param>
        void ModifyExistingHashConfiguration(int configurationId, string configurationName, IEnumerable<int> configurationMemberIds);
    }
}
