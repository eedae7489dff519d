/*
 * Plain data holder for one date range filter: its ID, start and end dates, and include flag.
 */
using System;
using EdaIntegrationContract.Filters;

namespace Ixvaro.EdaIntegration.Filters
{
    public class DateRangeFilterDefinition : IDateRangeFilterDefinition
    {
        public DateTime? EndDate { get; set; }

        public int ID { get; set; }

        public bool? IncludeItems { get; set; }

        public DateTime? StartDate { get; set; }
    }
}
