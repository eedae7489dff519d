/*
 * Writes and reads service client log rows. One method batches many entries into a single INSERT.
 * GetLogEntriesQuery builds a filtered count and a paged listing that share the same join and
 * WHERE text and parameters. The count runs at once, and the page query runs only when the caller
 * invokes the returned function with a page number and size. TruncateServiceLog removes rows older
 * than a given number of days, measured against the current UTC time.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management
{
    internal sealed class EdaServiceClientLogRepository : IEdaServiceClientLogRepository
    {
        private readonly QueryExecutor Qex;

        internal EdaServiceClientLogRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public void AddServiceClientLogEntries(IEnumerable<EdaServiceClientLog> entries)
        {
            // A null or empty sequence returns before any database call. Note that the entries are
            // enumerated twice: once here to count and once in the loop.
            var countOfEntries = entries?.Count() ?? 0;
            if (countOfEntries == 0) { return; }
            var exe = Qex.ReturnsNothing();

            var parameterValues = new List<String>(countOfEntries);
            var i = 0;
            // Each entry gets its own numbered parameter set. For two entries this produces
            // "(@serviceUid0, @type0, …)" and "(@serviceUid1, @type1, …)", and those tuples are
            // joined into one VALUES list.
            foreach (var entry in entries)
            {
                var counter = i.ToString();
                var parameterValue = $"(@serviceUid{counter}, @type{counter}, @event{counter}, @message{counter}, @detail{counter})";
                parameterValues.Add(parameterValue);
                exe = exe
                    .AddStringParameter($"@serviceUid{counter}", entry.ServiceUid)
                    .AddStringParameter($"@type{counter}", entry.Type)
                    .AddStringParameter($"@event{counter}", entry.Event)
                    .AddStringParameter($"@message{counter}", entry.Message)
                    .AddStringParameter($"@detail{counter}", entry.Detail);
                i++;
            }

            var allEntries = string.Join($", {Environment.NewLine}", parameterValues);
            var text = $@"
INSERT INTO [dbo].[EdaServiceClientLog]
       ([ServiceUid], [Type], [Event], [Message], [Detail])
VALUES {allEntries}
";
            exe.WithText(text).Execute();
        }

        public (int totalRecords, Func<int, int, ICollection<EdaServiceClientLog>> nextPage)
            GetLogEntriesQuery(DateTime? startTime, DateTime? endTime, IEnumerable<string> eventTypes, IEnumerable<string> serviceClients)
        {
            // Two builders receive the same filter parameters so that the count and the page query
            // match exactly the same rows.
            var countQuery = Qex.ReturnsScalar<int>();
            var lazySqlQuery = Qex.ReturnsCollection<EdaServiceClientLog>(ParseEdaServiceClientLog);

            var joins = new List<string>();
            var whereClause = string.Empty;

            // A date filter is applied only when both bounds are given, and both bounds are
            // inclusive. If only one bound is given, no date filter is used at all.
            if (startTime != null && endTime != null)
            {
                whereClause = "WHERE escl.[Created] >= @startDate AND escl.[Created] <= @endDate";
                countQuery
                    .AddDateTimeParameter("@startDate", startTime.Value)
                    .AddDateTimeParameter("@endDate", endTime.Value);

                lazySqlQuery
                    .AddDateTimeParameter("@startDate", startTime.Value)
                    .AddDateTimeParameter("@endDate", endTime.Value);
            }

            // Event type and service client filters are inner joins against list parameters, so
            // only rows whose value appears in the list survive. An empty or null list adds no
            // join and no filter.
            if (!eventTypes.IsNullOrEmpty())
            {
                joins.Add("INNER JOIN @eventTypes ets ON ets.[Value] = escl.[Type]");
                countQuery.AddStringListParameter("@eventTypes", eventTypes, 4000);
                lazySqlQuery.AddStringListParameter("@eventTypes", eventTypes, 4000);
            }

            if (!serviceClients.IsNullOrEmpty())
            {
                joins.Add("INNER JOIN @serviceClients sc ON sc.[Value] = escl.[ServiceUid]");
                countQuery.AddStringListParameter("@serviceClients", serviceClients, 4000);
                lazySqlQuery.AddStringListParameter("@serviceClients", serviceClients, 4000);
            }

            // When no filter is given, the empty join list and WHERE clause leave blank lines, and
            // the query counts the whole table.
            var countText = $@"
SELECT {"COUNT(*)"}
FROM [dbo].[EdaServiceClientLog] escl
{string.Join(Environment.NewLine, joins)}
{whereClause}
  {string.Empty}
";

            var count = countQuery.WithText(countText).Execute();

            var sqlText = $@"
SELECT {"escl.[Id], escl.[ServiceUid], escl.[Type], escl.[Event], escl.[Message], escl.[Detail], escl.[Created]"}
FROM [dbo].[EdaServiceClientLog] escl
{string.Join(Environment.NewLine, joins)}
{whereClause}
ORDER BY escl.[Created] DESC
  {"OFFSET @startingIndex ROWS\r\n  FETCH NEXT @countOfRows ROWS ONLY"}
";

            lazySqlQuery.WithText(sqlText);

            // The count reflects the data at this moment. Pages fetched later through the returned
            // function may see rows added or removed since.
            return (count, LazyQex);

            // Page numbers start at 1. For example, page 3 with 20 items gives startingIndex 40,
            // so rows 41 to 60 in newest-first order are returned.
            ICollection<EdaServiceClientLog> LazyQex(int pageNumber, int numberOfItemsPerPage)
            {
                var startingIndex = (pageNumber - 1) * numberOfItemsPerPage;
                return lazySqlQuery
                    .AddIntParameter("@startingIndex", startingIndex)
                    .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                    .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                    .Execute();
            }
        }

        /// <summary>
        /// DATEDIFF counts calendar-day boundaries crossed between Created and now, not elapsed
        /// 24-hour periods. With days = 30, a row is deleted once 31 or more midnights lie between
        /// its Created value and now.
        /// </summary>
        public int TruncateServiceLog(int days)
        {
            return Qex.ReturnsNothing().WithText(@"
DELETE FROM [dbo].[EdaServiceClientLog]
WHERE DATEDIFF(DAY, [Created], @now) > @numberOfDays
")
                .AddDateTimeParameter("@now", DateTime.UtcNow)
                .AddIntParameter("@numberOfDays", days)
                .Execute();
        }

        /// <summary>
        /// Every column, including Message and Detail, is read with a non-nullable reader.
        /// </summary>
        private static EdaServiceClientLog ParseEdaServiceClientLog(System.Data.Common.DbDataReader r) =>
            new EdaServiceClientLog
            {
                Id = r.GetInt32("Id"),
                ServiceUid = r.GetString("ServiceUid"),
                Type = r.GetString("Type"),
                Event = r.GetString("Event"),
                Message = r.GetString("Message"),
                Detail = r.GetString("Detail"),
                Created = r.GetDateTime("Created")
            };
    }
}
