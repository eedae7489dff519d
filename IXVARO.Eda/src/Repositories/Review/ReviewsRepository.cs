/*
 * Provides the case-database operations on reviews: lookups, creation and update, state changes,
 * completion checks, per-user and admin summaries, and deletion. Most calls go to stored
 * procedures in the review schema. One procedure, review.Reviews_Select, serves several getters
 * that differ only in which of Id, ReviewType and ReviewState they send. A few methods instead run
 * inline SQL against review.Reviews, review.ReviewBatches and review.ReviewInfo_View. Each method
 * opens its own connection from the base class and disposes it before returning, and single-row
 * results fall back to null, 0 or the enum default when nothing comes back.
 */
using Dapper;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.EdaData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewsRepository : RepositoryQueryBase, IReviewsRepository, ICaseRepository
    {
        public ReviewsRepository(IEdaCase edaCase)
            : base(ConnectionConfig.FromCase(edaCase)) { }

        /// <summary>
        /// Gets a review
        /// </summary>
        public ReviewObject Get(int id)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewObject>("review.Reviews_Select", new { Id = id }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets a review together with its child reviews
        /// </summary>
        public IEnumerable<ReviewObject> GetWithChildren(int id)
        {
            using (var connection = GetConnection())
            {
                // The result holds the review and its children in one list; GetChildrenWithType
                // separates them again by ParentId.
                return connection.Query<ReviewObject>("review.Reviews_Select_WithChildren", new { Id = id }, commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<ReviewObject> GetChildrenWithType(int reviewId, ReviewTypes reviewType)
        {
            // Filters in memory after all rows are loaded: the ParentId check drops rows without a
            // parent, and the type check keeps only the requested child type. For example, if
            // GetWithChildren(1) returns Id 1 with no parent and Id 2 with parent 1 and the
            // requested type, only Id 2 is returned.
            return GetWithChildren(reviewId).Where(i => i.ParentId.HasValue && i.ReviewType == reviewType);
        }

        /// <summary>
        /// Checks to see whether or not a review is completed
        /// </summary>
        public bool IsCompleted(int reviewId)
        {
            // The procedure receives Complete as the reference state, and its first column is read
            // as the count of unresolved batches.
            var args = new { ReviewId = reviewId, State = ReviewStates.Complete };
            int unresolvedCount;
            using (var connection = GetConnection())
            {
                unresolvedCount = connection.Query<int>("[review].[Reviews_GetUncompletedBatchCount]", args, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
            // A count of 0 means completed. A procedure that returns no row also yields 0 through
            // FirstOrDefault and is therefore reported as completed.
            return unresolvedCount == 0;
        }


        /// <summary>
        /// Gets the complete state of one type of child review for the requested review
        /// </summary>
        public ReviewStates GetChildState(int reviewId, ReviewTypes childReviewType)
        {
            var parms = new
            {
                ReviewId = reviewId,
                ChildReviewTypeId = childReviewType,
            };

            ReviewStates state;

            using (var connection = GetConnection())
            {
                // With no row, FirstOrDefault returns the zero value of ReviewStates instead of
                // throwing.
                state = connection.Query<ReviewStates>("[review].[Reviews_GetChildState]", parms, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }

            return state;
        }

        public AdminReviewInfoObject GetAdminReview(int reviewId)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<AdminReviewInfoObject>("[review].[Reviews_GetAdminReviewInfo]", new { ReviewId = reviewId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public IEnumerable<ReviewObject> GetAll()
        {
            using (var connection = GetConnection())
            {
                // Passing null sends no parameters, so the procedure's parameters take their
                // declared defaults.
                return connection.Query<ReviewObject>("review.Reviews_Select", null, commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<ReviewObject> GetByType(ReviewTypes reviewType)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewObject>("review.Reviews_Select", new { ReviewType = reviewType }, commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<ReviewObject> GetByState(ReviewStates reviewState)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewObject>("review.Reviews_Select", new { ReviewState = reviewState }, commandType: CommandType.StoredProcedure);
            }
        }

        public IEnumerable<ReviewObject> GetByStateAndType(ReviewStates reviewState, ReviewTypes reviewType)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewObject>("review.Reviews_Select", new { ReviewState = reviewState, ReviewType = reviewType }, commandType: CommandType.StoredProcedure);
            }
        }    

        /// <summary>
        /// Maps a decision type to an SQL fragment that starts with AND, ready to follow an
        /// existing WHERE clause. FalsePositive selects rows the review marked Not Relevant while
        /// the System column says Relevant, FalseNegative selects the reverse, and every other
        /// value adds no condition.
        /// </summary>
        private static string GetFilterByFilterType(ReviewDecisionTypes decisionType)
        {
            switch (decisionType)
            {
                case ReviewDecisionTypes.FalsePositive:
                    return " AND ReviewDecision = 'Not Relevant' AND System = 'Relevant'";
                case ReviewDecisionTypes.FalseNegative:
                    return " AND ReviewDecision = 'Relevant' AND System = 'Not Relevant'";
                default:
                    return string.Empty;
            }
        }

        public static IReviewsRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewsRepository(edaCase);
        }

        /// <summary>
        /// Inserts a new review and returns its id, or 0 when the procedure returns no row.
        /// </summary>
        public int Create(ReviewObject review)
        {
            int reviewId;
            // ReviewState is fixed to CreationInProgress whatever state the object carries, and Id
            // and UpdatedBy are not sent.
            var parms = new
            {
                review.Name,
                review.ParentId,
                review.ReviewType,
                ReviewState = ReviewStates.CreationInProgress,
                review.DocumentSourceType,
                review.SamplingType,
                review.PercentDocuments,
                review.ConfidenceLevel,
                review.ConfidenceInterval,
                review.DocumentCount,
                review.SourceDocumentCount,
                review.Instruction,
                CreatedBy = review.CreatedBy,
                review.FixedDocumentCount,
                review.MaxBatchSize,
                review.BatchMethod,
                review.DocumentSourceIncludeFamily,
                review.BatchSortDirection
            };
            using (var connection = GetConnection())
            {
                reviewId = connection.Query<int>("review.Reviews_Insert", parms, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
            return reviewId;
        }

        public void Update(ReviewObject review)
        {
            // Unlike Create, this call does not send ParentId, ReviewType, CreatedBy or
            // BatchSortDirection, so it passes no new values for them.
            var parms = new
            {
                review.Id,
                review.Name,
                review.ReviewState,
                review.DocumentSourceType,
                review.SamplingType,
                review.PercentDocuments,
                review.ConfidenceLevel,
                review.ConfidenceInterval,
                review.DocumentCount,
                review.SourceDocumentCount,
                review.Instruction,
                UpdatedBy = review.UpdatedBy,
                review.FixedDocumentCount,
                review.MaxBatchSize,
                review.BatchMethod,
                review.DocumentSourceIncludeFamily
            };
            using (var connection = GetConnection())
            {
                connection.Execute("review.Reviews_Update", parms, commandType: CommandType.StoredProcedure);
            }
        }

        public AdminReviewInfoObject GetReviewInfoFromBatchId(int reviewBatchId)
        {
            using (var connection = GetConnection())
            {
                var parms = new
                {
                    ReviewBatchId = reviewBatchId
                };
                // The view is joined to ReviewBatches on ReviewId so that a batch id can find the
                // summary row of the review that owns the batch.
                const string query =
                    @"SELECT ReviewInfo_View.* FROM review.ReviewInfo_View
                                JOIN review.ReviewBatches ON ReviewInfo_View.ReviewId = reviewBatches.ReviewId
                                WHERE ReviewBatches.Id = @ReviewBatchId";
                // Returns null when the batch id matches no batch.
                return connection.Query<AdminReviewInfoObject>(query, parms).FirstOrDefault();
            }
        }

        public int GetReviewParentIdFromBatchId(int reviewBatchId)
        {
            using (var connection = GetConnection())
            {
                // Returns 0 when the procedure yields no row.
                return connection.Query<int>("[review].[Reviews_GetParentIdByBatch]", new { ReviewBatchId = reviewBatchId }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public void SetReviewState(int reviewId, ReviewStates reviewState)
        {
            using (var connection = GetConnection())
            {
                // The extra ReviewStateId <> @ReviewState condition means the update touches no
                // row when the review is already in the requested state.
                const string query =
                    @"UPDATE review.Reviews 
                                SET Reviews.ReviewStateId = @ReviewState
                                WHERE Reviews.Id = @ReviewId AND Reviews.ReviewStateId <> @ReviewState";
                connection.Execute(query, new { ReviewId = reviewId, ReviewState = reviewState });
            }
        }

        public int GetReviewBatchesCount(int reviewId, Guid? userId)
        {
            // A null userId is passed on as a database NULL, and the procedure decides how that is
            // treated.
            var parms = new { UserId = userId, ReviewId = reviewId };

            using (var connection = GetConnection())
            {
                return connection.Query<int>("[review].[ReviewBatches_Select_BatchCount]", parms, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public UserReviewInfoObject GetUserReview(int reviewId, Guid userId)
        {
            var parms = new { UserId = userId, ReviewId = reviewId };

            using (var connection = GetConnection())
            {
                return connection.Query<UserReviewInfoObject>("[review].[Reviews_GetUserReviewInfo]", parms, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public void Delete(int id)
        {
            using (var connection = GetConnection())
            {
                // Uses the base class's LongCommandTimeout instead of the default timeout, as
                // DeleteBatchDetails does.
                connection.Execute("review.Reviews_Delete", new { Id = id }, commandType: CommandType.StoredProcedure, commandTimeout: LongCommandTimeout);
            }
        }

        public void DeleteBatchDetails(int reviewId, ICollection<int> inventoryIds, ICollection<int> documentSourceIds)
        {
            using (var connection = GetConnection())
            {
                // Both id collections go through CreateIdList to become single parameters, so the
                // procedure receives each set in one call instead of one call per id.
                var parms = new 
                {
                    ReviewId = reviewId,
                    InventoryIds = inventoryIds.CreateIdList(),
                    DocumentSourceIds = documentSourceIds.CreateIdList()
                };
                connection.Execute("[review].[Reviews_DeleteBatchDetails]", parms, commandType: CommandType.StoredProcedure, commandTimeout: LongCommandTimeout);
            }
        }
        /// <summary>
        /// Calls the same procedure as GetUserReview but without a ReviewId, and keeps every
        /// returned row instead of only the first.
        /// </summary>
        public ICollection<UserReviewInfoObject> GetUserReviews(Guid userId)
        {
            var parms = new { UserId = userId };

            using (var connection = GetConnection())
            {
                return connection.Query<UserReviewInfoObject>("[review].[Reviews_GetUserReviewInfo]", parms, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Calls the procedure that GetAdminReview uses, with no parameters, and keeps all rows.
        /// </summary>
        public ICollection<AdminReviewInfoObject> GetAdminReviews()
        {
            using (var connection = GetConnection())
            {
                return connection.Query<AdminReviewInfoObject>("[review].[Reviews_GetAdminReviewInfo]", null, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Counts reviews with the same name. When excludedReviewId is null, the OR branch matches
        /// every row; otherwise that review is left out, so keeping a review's own name is not a
        /// clash. Example: a name "A" held only by review 5 gives a count of 0 and false with
        /// excludedReviewId 5, but 1 and true with null.
        /// </summary>
        public bool NameExists(string name, int? excludedReviewId)
        {
            using (var connection = GetConnection())
            {
                var parms = new { Name = name, ReviewId = excludedReviewId };

                var query =
                    @"SELECT COUNT(Id) as ItemsWithMatch
                                FROM review.Reviews 
                                WHERE Reviews.Name = @Name
                                AND (Id <> @ReviewId OR @ReviewId IS NULL)";
                return connection.Query<int>(query, parms).FirstOrDefault() >= 1;
            }
        }

        public int GetReviewBatchId(int reviewId)
        {
            using (var connection = GetConnection())
            {
                // Returns the Id of the first batch row the query yields for the review, or 0 when
                // the review has no batch.
                return
                    connection.Query<int>("SELECT Id FROM review.ReviewBatches WHERE ReviewId = @ReviewId",
                        new { ReviewId = reviewId }).FirstOrDefault();
            }
        }
    }
}
