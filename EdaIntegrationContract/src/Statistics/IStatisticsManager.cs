/*
 * Hands out statistics at three levels: the whole case, selected sources and selected import sets.
 */
using System.Collections.Generic;

namespace EdaIntegrationContract.Statistics
{
    public interface IStatisticsManager
    {
        ICaseStatistics CaseStatistics();

        /// <summary>
        /// The id list is optional and arrives as null when omitted.
        /// </summary>
        IEnumerable<ISourceStatistics> SourceStatistics(IEnumerable<int> sourceIds = null);

        IEnumerable<IImportSetStatistics> ImportSetSetStatistics(IEnumerable<int> importSetIds = null);
    }
}
