using IXVARO.EdaData;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Reads and writes named case properties. Each value is stored as a raw string.
    /// </summary>
    public interface ICasePropertiesRepository
    {
        /// <summary>
        /// Adds a set of case properties in one call.
        /// </summary>
        void AddProperties(ICollection<CaseProperty> propertiesToAdd);

        /// <summary>
        /// Gets all properties for a case
        /// </summary>
        /// <returns>Collection of case properties</returns>
        ICollection<CaseProperty> GetAllProperties();

        /// <summary>
        /// Returns the case properties whose names are in the given list. A name that does not
        /// match any property produces no entry in the result.
        /// </summary>
        ICollection<CaseProperty> GetProperties(IEnumerable<string> propertyNames);

        /// <summary>
        /// Returns the raw value of the Case Property with the supplied case property name from the database.
        /// </summary>
        /// <param name="propertyName">The property name to search for.</param>
        /// <returns>The property value.</returns>
        string GetRawPropertyValue(string propertyName);
        /// <summary>
        /// Stores propertyValue as the raw string value of the named case property.
        /// </summary>
        void SetPropertyValue(string propertyName, string propertyValue);
    }
}
