/*
 * Stores the default file-type filters, one row per file type with an include flag, through an
 * injected QueryExecutor. Reads return the whole table. Writes replace the whole table in one
 * command: delete all rows, then insert the new set.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Management;
using System.Data.Common;

namespace IXVARO.EdaRepository.Management
{
    internal sealed class EdaDefaultFileTypeFilterRepository : IEdaDefaultFileTypeFilterRepository
    {
        private readonly QueryExecutor Qex;

        internal EdaDefaultFileTypeFilterRepository(QueryExecutor qex) 
        {
            Qex = qex;
        }

        public ICollection<EdaDefaultFileTypeFilter> GetDefaultFilters()
        {
            return Qex.ReturnsCollection(ParseEdaDefaultFileTypeFilter)
                .WithText(@"SELECT [Id], [FileTypeId], [Include] FROM [dbo].[EdaDefaultFileTypeFilters]")
                .Execute();
        }

        /// <summary>
        /// An empty input returns early. The table is then left as it was, and no VALUES clause
        /// with no tuples is ever sent.
        /// </summary>
        public void SetDefaultFilters(IEnumerable<EdaDefaultFileTypeFilter> defaultFileTypeFilters)
        {
            if (defaultFileTypeFilters.IsNullOrEmpty())
                return;

            // Each filter becomes a literal tuple of its integer id and 1 or 0. For example, {5,
            // true} and {9, false} give "(5, 1),(9, 0)" after the join.
            var valuesText = defaultFileTypeFilters
                .Select(x => $"({x.FileTypeId}, {(x.Include ? "1" : "0")})");
            
            var fullValuesText = string.Join(",", valuesText);
            
            // The delete and the insert go as one batch, so the new rows fully replace the old set
            // rather than adding to it.
            var sql = $@"
DELETE FROM [dbo].[EdaDefaultFileTypeFilters];
INSERT INTO [dbo].[EdaDefaultFileTypeFilters] ([FileTypeId], [Include])
VALUES {fullValuesText}
";
            
            Qex.ReturnsNothing()
                .WithText(sql)
                .Execute();
        }

        private static EdaDefaultFileTypeFilter ParseEdaDefaultFileTypeFilter(DbDataReader r)
        {
            return new EdaDefaultFileTypeFilter()
            {
                Id         = r.GetInt32("Id"),
                FileTypeId = r.GetInt32("FileTypeId"),
                Include    = r.GetBoolean("Include")
            };
        }
    }
}
