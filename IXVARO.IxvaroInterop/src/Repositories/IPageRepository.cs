/*
 * Loads, saves and deletes the pages of one document, keyed by document id.
 */
using System.Collections.Generic;
using IXVARO.IxvaroInterop.Pages;

namespace IXVARO.IxvaroInterop.Repositories
{
	public interface IPageRepository
	{
		IList<Page> GetPagesForDocument(int docId);

		IList<Page> SavePages(int docId, string imgExt, List<Page> pageList);

		void DeletePages(int docId);
	}
}
