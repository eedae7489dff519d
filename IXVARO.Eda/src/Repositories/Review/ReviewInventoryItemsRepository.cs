/*
 * Links inventory items to a review and reads those links back, using stored procedures. Inserts
 * and deletes send the ids as an int table-valued parameter, split into groups via Batch with a
 * size of 5000. Each group runs on its own connection, and no transaction spans the groups, so a
 * failure midway leaves earlier groups applied.
 */
using Dapper;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewInventoryItemsRepository : RepositoryQueryBase, IReviewInventoryItemsRepository, ICaseRepository
    {
        /// <summary>
        /// Group size passed to Batch when sending ids to the insert and delete procedures.
        /// </summary>
        private int InsertBatchSize { get; } = 5000;

        public ReviewInventoryItemsRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase)) { }        

        public IEnumerable<int> GetInventoryIds(int reviewId)
        {
            using var connection = this.GetConnection();
            return connection.Query<int>("review.ReviewInventoryItems_Select", 
                new { ReviewId = reviewId }, 
                commandType: System.Data.CommandType.StoredProcedure
            );
        }

        /// <summary>
        /// Same select procedure as GetInventoryIds, given review inventory item ids instead of a
        /// review id, to return the matching inventory item ids.
        /// </summary>
        public IEnumerable<int> GetInventoryItemIdsFromReviewInventoryItemIds(IEnumerable<int> reviewInventoryItemIds)
        {
            using var connection = this.GetConnection();
            return connection.Query<int>("[review].[ReviewInventoryItems_Select]",
                new { ReviewInventoryItemIds = reviewInventoryItemIds.CreateIdList() },
                commandType: System.Data.CommandType.StoredProcedure
            );
        }

        /// <summary>
        /// Create and Delete share one path that differs only in the procedure name.
        /// </summary>
        public void Create(int reviewId, IEnumerable<int> inventoryIds)
        {
            ExecuteStoredProcedure(reviewId, inventoryIds, "review.ReviewInventoryItems_Insert");
        }

        public void Delete(int reviewId, IEnumerable<int> inventoryIds)
        {
            ExecuteStoredProcedure(reviewId, inventoryIds, "review.ReviewInventoryItems_Delete");
        }

        public IEnumerable<int> GetIds(int reviewId)
        {
            using var connection = this.GetConnection();
            return connection.Query<int>("[review].[ReviewInventoryItems_Select_Ids]", new { ReviewId = reviewId }, commandType: System.Data.CommandType.StoredProcedure);
        }

        public static IReviewInventoryItemsRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewInventoryItemsRepository(edaCase);
        }

        /// <summary>
        /// Builds a one-column "Value" table of ints in input order, keeping duplicates, sent as
        /// the [dbo].[IntList] table type.
        /// </summary>
        private static Dapper.SqlMapper.ICustomQueryParameter CreateInventoryIdTable(IEnumerable<int> inventoryIds)
        {
            var batchDataTable = new DataTable
            {
                Columns = { { "Value", typeof(int) } }
            };

            foreach (var inventoryId in inventoryIds)
            {
                batchDataTable.Rows.Add(inventoryId);
            }

            return batchDataTable.AsTableValuedParameter("[dbo].[IntList]");
        }

        private void ExecuteStoredProcedure(int reviewId, IEnumerable<int> inventoryIds, string procedureName)
        {
            // Materialising once avoids enumerating the input again per group; the
            // null-conditional keeps a null input null so the assert below can catch it.
            var inventoryIdsList = inventoryIds?.ToList();

            Trace.Assert(inventoryIdsList != null && inventoryIdsList.Count > 0, "[inventoryIds] cannot be null or empty.");

            // Each group gets a fresh connection and table parameter; the review id is repeated
            // for every group.
            foreach (var currentBatch in inventoryIdsList.Batch(InsertBatchSize))
            {
                using var connection = this.GetConnection();
                var inventoryIdsTable = CreateInventoryIdTable(currentBatch);
                var parameters = new
                {
                    ReviewId = reviewId,                    
                    InventoryIds = inventoryIdsTable
                };

                connection.Execute(procedureName,
                    parameters,
                    commandType: CommandType.StoredProcedure
                );
            }
        }
    }
}
