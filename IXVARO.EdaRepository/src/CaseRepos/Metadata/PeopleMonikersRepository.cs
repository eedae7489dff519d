/*
 * Stores people monikers and their links to inventory items in SQL Server, running every statement
 * through one shared QueryExecutor. Writes use bulk copy. Plain moniker strings go through a
 * single-value reader. Link rows go through a nested CustomDataReader that turns a column name
 * into an index and an index into a property value. Most reads join the link table to
 * InventoryItems and PeopleMonikers and keep only items with IsFilteredFamily set. The exact-text
 * lookup reads PeopleMonikers alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.PeopleMonikers;
using VELMELIA.GenUtils.Sql.SqlServer;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed class PeopleMonikersRepository : IPeopleMonikersRepository
    {
        #region Constructors

        /// <summary>
        /// The executor is kept for the object's lifetime, and every method below sends its
        /// statements through it.
        /// </summary>
        internal PeopleMonikersRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        #endregion Constructors

        #region Public methods

        public void AddInventoryItemPeopleMonikers(IList<InventoryItemPeopleMoniker> iiPmsToAdd)
        {
            // Only these three source columns are mapped, so the ID value that the reader exposes
            // at index 0 is not among the columns sent to the table.
            var monikers = new InventoryItemPeopleMonikerReader(iiPmsToAdd);
            // Rows are sent in batches of 10,000, so a list of 25,000 links goes as three batches.
            Qex
                .AsBulkCopy()
                .WithDestinationTableName("[dbo].[InventoryItemPeopleMonikers]")
                .WithBatchSize(10000)
                .AddColumnMapping("InventoryItemID", "InventoryItemID")
                .AddColumnMapping("PeopleMonikerID", "PeopleMonikerID")
                .AddColumnMapping("MonikerSource", "MonikerSource")
                .Execute(monikers);
        }

        public void AddMonikers(IList<string> monikersToAdd)
        {
            // Each string becomes a one-column row, and only Moniker is mapped, so the table's
            // other columns are not written by this copy.
            var monikers = new SingleValueCustomDataReader<string>(monikersToAdd);
            Qex
                .AsBulkCopy()
                .WithDestinationTableName("[dbo].[PeopleMonikers]")
                .WithBatchSize(10000)
                .AddColumnMapping("Moniker", "Moniker")
                .Execute(monikers);
        }

        /// <summary>
        /// Returns one page of monikers whose text contains matchName, together with a total count
        /// that ignores paging; pageNumber counts from 1.
        /// </summary>
        public PeopleMonikerList GetPagedMonikersList(string matchName, int pageNumber = 1, int pageSize = 10)
        {

            const string query = @"
SELECT COUNT(DISTINCT pm.[Moniker])
FROM [dbo].[InventoryItemPeopleMonikers] iipm
    INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = iipm.[InventoryItemID]
    INNER JOIN [dbo].[PeopleMonikers] pm ON pm.[ID] = iipm.[PeopleMonikerID]
WHERE(pm.[Moniker] LIKE @matchName) AND (ii.[IsFilteredFamily] = 1)
";

            // The surrounding % signs make this a substring match, and any % or _ inside matchName
            // still acts as a LIKE wildcard.
            var fullMatchName = "%" + matchName + "%";
#pragma warning disable S1854 // Unused assignments should be removed
            // This count uses the same joins and filter as the page query but no OFFSET, so
            // callers can work out how many pages exist.
            var resultCount =
#pragma warning restore S1854 // Unused assignments should be removed
                Qex.ReturnsScalar<int>().WithText(query)
                    .AddStringParameter("@matchName", fullMatchName)
                    .Execute();


            const string pagedQuery = @"
SELECT DISTINCT pm.[ID], pm.[Moniker]
FROM [dbo].[InventoryItemPeopleMonikers] iipm
    INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = iipm.[InventoryItemID]
    INNER JOIN [dbo].[PeopleMonikers] pm ON pm.[ID] = iipm.[PeopleMonikerID]
WHERE (pm.[Moniker] LIKE @matchName) AND (ii.[IsFilteredFamily] = 1)
ORDER BY pm.[Moniker]
    OFFSET @startingIndex ROWS
    FETCH NEXT @countOfRows ROWS ONLY
";

            // Example: page 3 with size 10 gives an offset of 20, so rows 21 to 30 in Moniker
            // order are fetched; page 0 would give a negative offset, which SQL Server rejects.
            var startingIndex = (pageNumber - 1) * pageSize;
            var result =
                Qex.ReturnsCollection<PeopleMoniker>(ParsePeopleMoniker).WithText(pagedQuery)
                    .AddIntParameter("@startingIndex", startingIndex)
                    .AddIntParameter("@countOfRows", pageSize)
                    .AddStringParameter("@matchName", fullMatchName)
                    .WithEstimatedNumberReturnedRows(pageSize)
                    .Execute();
            return new PeopleMonikerList { PageSize = pageSize, PageNumber = pageNumber, ResultCount = resultCount, PeopleMonikers = result };

        }

        /// <summary>
        /// Matches monikers by exact text through a table-valued string list parameter; texts with
        /// no row are left out, so the result can be shorter than the input.
        /// </summary>
        public IList<PeopleMoniker> GetPeopleMonikers(ICollection<string> monikersToLookup)
        {
            const string query = @"
SELECT pm.[ID], pm.[Moniker]
FROM [dbo].[PeopleMonikers] pm
    JOIN @stringList SL ON pm.[Moniker] = SL.[Value]
";

            return Qex.ReturnsCollection<PeopleMoniker>(ParsePeopleMoniker).WithText(query)
                .AddStringListParameter("@stringList", monikersToLookup, 4000) //4000 because these monikers can't be bigger than 255 chars
                .WithEstimatedNumberReturnedRows(monikersToLookup.Count)
                .Execute();
        }

        /// <summary>
        /// Counts link rows rather than distinct monikers, so a moniker linked to three items with
        /// IsFilteredFamily = 1 adds three.
        /// </summary>
        public int TotalMonikerCount()
        {
            const string query = @"
SELECT COUNT(*)
FROM [dbo].[InventoryItemPeopleMonikers] iipm
    INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = iipm.[InventoryItemID]
    INNER JOIN [dbo].[PeopleMonikers] pm ON pm.[ID] = iipm.[PeopleMonikerID]
WHERE ii.[IsFilteredFamily] = 1
";
            return Qex.ReturnsScalar<int>().WithText(query)
                .Execute();
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Reads columns by name, so any query that uses this parser must return columns named ID
        /// and Moniker.
        /// </summary>
        private static PeopleMoniker ParsePeopleMoniker(DbDataReader reader)
        {
            return new PeopleMoniker
            {
                ID = reader.GetInt32("ID"),
                Moniker = reader.GetString("Moniker")
            };
        }

        #endregion Private methods

        #region Fields

        private readonly QueryExecutor Qex;

        #endregion Fields

        #region Private classes

        /// <summary>
        /// Exposes each InventoryItemPeopleMoniker as a four-column row so bulk copy can read the
        /// list like a data reader.
        /// </summary>
        private sealed class InventoryItemPeopleMonikerReader : CustomDataReader<InventoryItemPeopleMoniker>
        {
            #region Constructors

            internal InventoryItemPeopleMonikerReader(IList<InventoryItemPeopleMoniker> sourceData) : base(sourceData)
            {
            }

            #endregion Constructors

            #region Protected properties

            /// <summary>
            /// Must equal the number of cases handled in both switches below.
            /// </summary>
            protected sealed override int PropertyCount => 4;

            #endregion Protected properties

            #region Protected methods

            /// <summary>
            /// An unknown name throws, so a column mapping with a mistyped name fails when the copy
            /// runs instead of copying wrong data.
            /// </summary>
            protected sealed override int GetPropertyIndex(string name)
            {
                switch (name)
                {
                    case "ID":
                        return 0;
                    case "PeopleMonikerID":
                        return 1;
                    case "InventoryItemID":
                        return 2;
                    case "MonikerSource":
                        return 3;
                    default:
                        throw new Exception("Property name for InventoryItemPeopleMoniker bulk copy is not known: " + name);
                }
            }

            /// <summary>
            /// The indexes must match those from GetPropertyIndex; for example "InventoryItemID"
            /// maps to 2, which returns sourceObject.InventoryItemID.
            /// </summary>
            protected sealed override object GetPropertyValue(InventoryItemPeopleMoniker sourceObject, int propertyIndex)
            {
                switch (propertyIndex)
                {
                    case 0: return sourceObject.ID;
                    case 1: return sourceObject.PeopleMonikerID;
                    case 2: return sourceObject.InventoryItemID;
                    case 3: return sourceObject.MonikerSource;
                    default:
                        throw new Exception("PropertyIndex for InventoryItemPeopleMoniker bulk copy is not known: " + propertyIndex);
                }
            }

            #endregion Protected methods
        }
        #endregion Private classes
    }
}
