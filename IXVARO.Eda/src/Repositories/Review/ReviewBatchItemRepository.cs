/*
 * Reads and writes review batch items with Dapper, using stored procedures and inline SQL, and
 * opens a fresh connection for each call. Several readers share GetReviewBatchItemObjects, which
 * always sends a filter on item states. A ReviewFilters value becomes that state list through
 * GetReviewItemStatesFromReviewFilter, and both state and id lists travel as IntList table-valued
 * parameters. Items follow a claim-then-review cycle: ClaimItem stamps ClaimTime and ClaimFlag,
 * and UpdateItemState later uses ClaimTime to work out Duration and then clears both.
 */
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using Dapper;
using IXVARO.Eda.Data;
using IXVARO.Eda.EarlyReview;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewBatchItemRepository : RepositoryQueryBase, IReviewBatchItemRepository, ICaseRepository
    {
        public ReviewBatchItemRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase))
        {
        }

        /// <summary>
        /// Adds the given inventory items to the batch through one stored procedure call, passing
        /// the ids as an IntList table.
        /// </summary>
        public void Create(int reviewBatchId, IEnumerable<int> reviewInventoryIds)
        {
            using (var connection = GetConnection())
            {
                var idList = reviewInventoryIds.CreateIdList();
                var parameters = new
                {
                    ReviewBatchId = reviewBatchId,
                    InventoryItemIds = idList
                };

                connection.Execute("[review].[ReviewBatchItems_Insert]", parameters, null, null,
                    CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Returns null when no row matches; if several rows match, only the first one returned is
        /// used.
        /// </summary>
        public ReviewBatchItemObject GetReviewBatchItem(int reviewBatchItemId)
        {
            return GetReviewBatchItemObjects(reviewBatchItemId).FirstOrDefault();
        }

        /// <summary>
        /// Central reader: any argument left null is sent as a SQL NULL, and the stored procedure
        /// decides how it filters on that. The inventory id goes out as a single nullable int under
        /// the name InventoryItemIds.
        /// </summary>
        private IEnumerable<ReviewBatchItemObject> GetReviewBatchItemObjects(int? reviewBatchItemId = null,
            int? reviewBatchId = null, int? inventoryItemId = null, IEnumerable<ReviewItemStates> reviewItemStates = null)
        {
            // Turns a null state list into an empty one so the Select and CreateIdList below
            // always get a sequence.
            reviewItemStates = reviewItemStates ?? new ReviewItemStates[] {};

            var parameters = new
            {
                ReviewBatchItemId = reviewBatchItemId,
                ReviewBatchId = reviewBatchId,
                InventoryItemIds = inventoryItemId,
                ReviewBatchItemStateIds = reviewItemStates.Select(i => (int)i).CreateIdList()
            };

            using (var connection = GetConnection())
            {
                // Results are buffered by Dapper's default, so callers can enumerate them after
                // the connection is closed.
                return connection.Query<ReviewBatchItemObject>("[review].[ReviewBatchItems_Select]", parameters,
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Finds the item for one inventory entry within one batch, or null.
        /// </summary>
        public ReviewBatchItemObject GetReviewBatchItemByInventoryId(int reviewBatchId, int inventoryId)
        {
            return GetReviewBatchItemObjects(reviewBatchId: reviewBatchId, inventoryItemId: inventoryId)
                    .FirstOrDefault();
        }

        /// <summary>
        /// Has no batch filter, so when the inventory item appears in several batches the first row
        /// returned wins.
        /// </summary>
        public ReviewBatchItemObject GetReviewBatchItemByInventoryId(int inventoryId)
        {
            return GetReviewBatchItemObjects(inventoryItemId: inventoryId)
                    .FirstOrDefault();
        }

        public ICollection<int> GetInventoryIds(int reviewBatchId)
        {
            using (var connection = GetConnection())
            {
                return
                    connection.Query<int>("[review].[ReviewBatchItems_Select_InventoryIds]",
                            new {ReviewBatchId = reviewBatchId}, commandType: CommandType.StoredProcedure)
                        .ToList();
            }
        }

        /// <summary>
        /// Unlike Create, this also passes an optional parent review id, sent as NULL when omitted.
        /// </summary>
        public void CreateWithInventoryIds(int reviewBatchId, ICollection<int> inventoryIds,
            int? parentReviewId = null)
        {
            using (var connection = GetConnection())
            {
                var idList = inventoryIds.CreateIdList();

                var parameters = new
                {
                    ReviewBatchId = reviewBatchId,
                    InventoryItemIds = idList,
                    ParentReviewId = parentReviewId
                };

                connection.Execute("[review].[ReviewBatchItems_Insert_InventoryIds]", parameters,
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// With ReviewFilters.All the state list is empty, and the stored procedure is left to
        /// treat that as no state filter.
        /// </summary>
        public IEnumerable<ReviewBatchItemObject> GetReviewBatchItems(int reviewBatchId,
            ReviewFilters reviewFilter)
        {
            var reviewItemStates = GetReviewItemStatesFromReviewFilter(reviewFilter);

            return GetReviewBatchItemObjects(reviewBatchId: reviewBatchId, reviewItemStates: reviewItemStates);
        }

        /// <summary>
        /// Marks one item as reviewed and ends its claim in a single statement.
        /// </summary>
        public void UpdateItemState(int reviewBatchItemId, string userName, System.Guid userId,
            ReviewItemStates reviewItemState)
        {
            using (var connection = GetConnection())
            {
                // SQL evaluates every SET expression against the row's old values, so Duration
                // uses the ClaimTime from before it is set to NULL. An item claimed 90 seconds
                // earlier gets 90000 ms, and an unclaimed item with a NULL ClaimTime gets 0.
                connection.Execute(@"UPDATE [review].[ReviewBatchItems]
                   SET [ReviewBatchItemStateId] = @ReviewBatchItemState
                      ,[ClaimTime] = NULL
                      ,[ClaimFlag] = NULL
                      ,[Duration] = COALESCE(DATEDIFF(MS, [ClaimTime], GETUTCDATE()), 0)
                      ,[ReviewedBy] = @ReviewedBy
                      ,[ReviewedByUserId] = @UserId
                      ,[ReviewedOn] = GETUTCDATE()
                 WHERE Id = @ReviewBatchItemId",
                    new {ReviewBatchItemState = reviewItemState, ReviewedBy = userName, ReviewBatchItemId = reviewBatchItemId, UserId = userId});
            }
        }

        /// <summary>
        /// Sets the same state on many items at once; unlike UpdateItemState it leaves Duration as
        /// it was.
        /// </summary>
        public void UpdateItemsState(IEnumerable<int> reviewBatchItemIds, string userName, System.Guid userId, ReviewItemStates reviewItemState)
        {
            using (var connection = GetConnection())
            {
                // Items are matched through the id table, so ids that do not exist are skipped
                // without error.
                connection.Execute(@"UPDATE [review].[ReviewBatchItems]
                   SET [ReviewBatchItemStateId] = @ReviewBatchItemState
                      ,[ClaimTime] = NULL
                      ,[ClaimFlag] = NULL
                      ,[ReviewedBy] = @ReviewedBy
                      ,[ReviewedByUserId] = @UserId
                      ,[ReviewedOn] = GETUTCDATE()
                 WHERE Id IN (SELECT [Value] FROM @ReviewBatchItemId)",
                    new
                    {
                        ReviewBatchItemState = reviewItemState,
                        ReviewedBy = userName,
                        ReviewBatchItemId = reviewBatchItemIds.CreateIdList(),
                        UserId = userId
                    });
            }
        }

        /// <summary>
        /// Returns true when no item in the batch has a state outside the given set. An empty batch
        /// gives true, and an empty state set gives true only for an empty batch.
        /// </summary>
        public bool AllItemsInState(int reviewBatchId, IEnumerable<ReviewItemStates> reviewItemStates)
        {
            const string sqlStatement =
                @"SELECT COUNT(ReviewBatchItems.Id) 
                FROM review.ReviewBatchItems
                WHERE ReviewBatchItems.ReviewBatchId = @ReviewBatchId
	                AND ReviewBatchItemStateId NOT IN (SELECT [Value] FROM @ReviewBatchItemStates)";

            var parameters = new
            {
                ReviewBatchId = reviewBatchId,
                ReviewBatchItemStates = reviewItemStates.Select(i => (int) i).CreateIdList()
            };

            using (var connection = GetConnection())
            {
                // A COUNT query always returns exactly one row, so FirstOrDefault reads that
                // count.
                return connection.Query<int>(sqlStatement, parameters).FirstOrDefault() == 0;
            }
        }

        /// <summary>
        /// Overwrites any earlier claim on the item without checking it, restarting the timer that
        /// UpdateItemState uses for Duration.
        /// </summary>
        public void ClaimItem(int reviewBatchItemId, string username)
        {
            using (var connection = GetConnection())
            {
                connection.Execute(@"UPDATE [review].[ReviewBatchItems]
                   SET [ClaimTime] = GETUTCDATE()
                      ,[ClaimFlag] = @Username
                 WHERE Id = @ReviewBatchItemId",
                    new {Username = username, ReviewBatchItemId = reviewBatchItemId});
            }
        }

        /// <summary>
        /// Loads the tag states of a single batch item, fully read into a list before the
        /// connection closes.
        /// </summary>
        public ICollection<ReviewBatchItemTagStateObject> GetReviewBatchItemTagStates(int reviewBatchItemId)
        {
            using (var connection = GetConnection())
            {
                return
                    connection.Query<ReviewBatchItemTagStateObject>("[review].[ReviewBatchItems_GetTagStates]",
                        new {ReviewBatchItemId = reviewBatchItemId}, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Paging and state filtering happen inside the stored procedure; the filter is turned into
        /// state ids the same way as in GetReviewBatchItems.
        /// </summary>
        public ICollection<ReviewBatchInventoryItemObject> GetReviewBatchInventoryItems(
            int reviewBatchId, int page, int pageSize, ReviewFilters reviewFilters)
        {
            using (var connection = GetConnection())
            {
                var items =
                    connection.Query<ReviewBatchInventoryItemObject>("[review].[ReviewBatchInventroyItems_SelectDocList]",
                        new
                        {
                            ReviewBatchId = reviewBatchId,
                            Page = page,
                            PageSize = pageSize,
                            ReviewBatchItemStateIds = GetReviewItemStatesFromReviewFilter(reviewFilters).Select(i=>(int)i).CreateIdList()
                        }, commandType: CommandType.StoredProcedure

                        );


                return items.ToList();
            }
        }

        /// <summary>
        /// Must count with the same filter as GetReviewBatchInventoryItems so that the page count
        /// matches the pages that can be fetched.
        /// </summary>
        public int GetReviewBatchInventoryItemsPageCount(int reviewBatchId, int pageSize, ReviewFilters reviewFilter)
        {
            // With All, the clause is dropped and every item in the batch is counted. Any other
            // filter keeps only the mapped states, and a filter that maps to no states counts 0.
            var whereClause = reviewFilter == ReviewFilters.All
                ? "" : " AND ReviewItemDocList.ReviewBatchItemStateId IN (SELECT [Value] FROM @ReviewBatchItemStateIds) ";

            var sqlStatement = @"
                    SELECT COUNT([ReviewItemDocList].[InventoryItemId])
	                FROM review.[ReviewItemDocList_View] [ReviewItemDocList]
	                WHERE ReviewBatchId = @ReviewBatchId " + whereClause;

            using (var connection = GetConnection())
            {
                var count = connection.Query<int>(sqlStatement, new
                {
                    ReviewBatchId = reviewBatchId,
                    PageSize = pageSize,
                    ReviewBatchItemStateIds =
                        GetReviewItemStatesFromReviewFilter(reviewFilter).Select(i => (int)i).CreateIdList()
                }).FirstOrDefault();

                // Ceiling division: 45 items with pageSize 20 gives (45 + 19) / 20 = 3 pages, and
                // 0 items gives 0. pageSize must be positive, since 0 throws
                // DivideByZeroException.
                return (count + pageSize - 1) / pageSize;
            }
        }

        public static IReviewBatchItemRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewBatchItemRepository(edaCase);
        }

        #region Private Methods

        /// <summary>
        /// Maps a UI filter to the item states it stands for. Coded means a primary yes or no
        /// decision.
        /// </summary>
        private IEnumerable<ReviewItemStates> GetReviewItemStatesFromReviewFilter(ReviewFilters reviewFilter)
        {
            switch (reviewFilter)
            {
                case ReviewFilters.Coded:
                    return new[] {ReviewItemStates.PrimaryYes, ReviewItemStates.PrimaryNo};
                case ReviewFilters.Uncoded:
                    return new[] {ReviewItemStates.Pending};
                case ReviewFilters.Skipped:
                    return new[] {ReviewItemStates.Skipped};
                // Used for All and any other value; the callers above treat the empty list as "no
                // state filter".
                default:
                    return new ReviewItemStates[] {};
            }
        }

        #endregion
    }
}
