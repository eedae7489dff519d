/*
 * Declares queries over sources that return either ISource objects or ISourceInfo views, plus
 * deletion of many sources at once by id.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.Import
{
    public interface ISourceManager
    {
        IEnumerable<ISource> All();
        IEnumerable<ISourceInfo> AllSourceInfos();
        IEnumerable<ISource> ByCustodian(int custodianId);
        ISource ById(int id);
        /// <summary>
        /// custodianId is optional; callers that omit it pass 0.
        /// </summary>
        IEnumerable<ISource> ByImportSet(int importSetId, int custodianId = 0);
        ISource ByName(string name);
        void Delete(IEnumerable<int> sourceIdsToDelete);
        /// <summary>
        /// All three filters are strings, including import set and custodian, which the other
        /// lookups match by integer id.
        /// </summary>
        IEnumerable<ISourceInfo> FilteredSourceInfos(string sourceName, string importSet, string custodian, bool includePreviousSources);
    }
}
