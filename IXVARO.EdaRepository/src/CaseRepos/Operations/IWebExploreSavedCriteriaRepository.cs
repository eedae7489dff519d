/*
 * Declares storage for saved explore criteria keyed by user id and name; adding, fetching and
 * deleting use that pair, while updating goes by an integer item id instead.
 */
using IXVARO.EdaData.WebExplore;

using System;
using System.Collections.Generic;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	public interface IWebExploreSavedCriteriaRepository
	{
		void AddExploreSavedSearch(Guid userId, string name, WebExploreSavedCriteria newCriteria);

		void DeleteAllSearches();

		void DeleteExploreSavedSearch(Guid userId, string name);

		int GetCountOfSavedSearches();

		WebExploreSavedCriteria GetExploreSavedSearch(Guid userId, string name);

		ICollection<string> GetExploreSavedSearchNames(Guid userId);

		void UpdateExploreSavedSearch(int itemId, WebExploreSavedCriteria updatedCriteria);
	}
}
