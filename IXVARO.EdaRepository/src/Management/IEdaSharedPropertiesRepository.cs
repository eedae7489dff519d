using IXVARO.EdaData.Management;

using System;
using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for shared name and value settings, including the required service version.
	/// </summary>
	public interface IEdaSharedPropertiesRepository
	{
		/// <summary>
		/// Adds a collection of properties to the shared properties table in the database
		/// MAY CAUSE PAINFUL FOREIGN KEY ERRORS IF YOU DONT USE IT EXPECTIONLY PROPERLY.
		/// </summary>
		/// <param name="propertiesToAdd">Collection of properties to add.</param>
		void AddProperties(ICollection<EdaSharedProperty> propertiesToAdd);

		/// <summary>
		/// Gets all properties stored in the shared properties table.
		/// </summary>
		/// <returns>Returns a collection of EdaSharedProperty objects.</returns>
		ICollection<EdaSharedProperty> GetAllProperties();

		/// <summary>
		/// Checks the given version against the shared requirement for that service value.
		/// </summary>
		bool ServiceVersionMeetsRequirement(Version serviceVersion, int newServiceValue);

		void SetPropertyValue(string propertyName, string propertyValue);

		/// <summary>
		/// Stores the version only when it is newer; the result says whether it was stored.
		/// </summary>
		bool SetRequiredServiceVersionIfNewer(Version serviceVersion, int newServiceValue);
	}
}
