/*
 * Declares paged lookup of people monikers by a match name, a total count, and an update of the
 * stored monikers.
 */
using System.Linq.Expressions;
using IXVARO.EdaData.PeopleMonikers;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IPeopleMonikersModel
    {
        PeopleMonikerList GetMonikers(string matchName, int pageNumber = 1, int pageSize = 10);
        int TotalMonikerCount();
        void UpdatePeopleMonikers();
    }
}
