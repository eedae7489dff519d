using System.Collections.Generic;

using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Special interface data model for accessing Property table data (aka 'CaseProperties')
    /// </summary>
    public interface ICaseAdministrationModel
    {
        /// <summary>
        /// Reads only the named properties, not the whole table.
        /// </summary>
        ICollection<CaseProperty> GetCaseProperties(IEnumerable<string> propertyNames);

        void WriteAllPropertiesToRepository(CaseProperties properties);

        /// <summary>
        /// Is reports whether the limit for the activity is already passed. Will reports whether
        /// one more agent would pass it.
        /// </summary>
        bool IsAgentMaxExceededForActivity(Activities activity);

        bool WillAgentMaxBeExceededForActivity(Activities activity);

        /// <summary>
        /// Files/folders can be missing if a case is moved
        /// </summary>
        void ValidateDirectories();

        /// <summary>
        /// Returns the stored text as it is, without parsing it into a CaseProperty.
        /// </summary>
        string GetRawPropertyValue(string propertyName);
    }
}
