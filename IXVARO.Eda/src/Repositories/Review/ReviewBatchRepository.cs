/*
 * Reads and updates review batches for one case's database through Dapper, mixing stored
 * procedures with inline SQL. Each method opens its own connection from the base class, runs one
 * command and disposes the connection before returning, except Create, which inserts and then
 * calls Get on a second connection. Query results are buffered by Dapper's default, so returned
 * sequences stay readable after the connection closes. Batch state, the per-review numeric name
 * suffixes and progress statistics are all read or changed here.
 */
using Dapper;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewBatchRepository : RepositoryQueryBase, IReviewBatchRepository, ICaseRepository
    {
        public ReviewBatchRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase)) { }

        /// <summary>
        /// Returns the first row the select procedure yields for this id, or null when it yields
        /// none.
        /// </summary>
        public ReviewBatchObject Get(int id)
        {
            using var connection = this.GetConnection();
            return connection.Query<ReviewBatchObject>("review.ReviewBatches_Select", new { Id = id }, commandType: System.Data.CommandType.StoredProcedure).FirstOrDefault();
        }

        public IEnumerable<ReviewBatchObject> GetByReviewId(int reviewId)
        {
            using var connection = this.GetConnection();
            // Uses the same procedure as Get, filtered by review instead of batch id.
            return connection.Query<ReviewBatchObject>("review.ReviewBatches_Select", new { ReviewId = reviewId }, commandType: System.Data.CommandType.StoredProcedure);
        }

        public ReviewBatchProgressObject GetBatchProgress(int reviewBatchId)
        {
            using (var conn = GetConnection())
            {
                // Inner joins drop a batch missing from either statistics view or lacking its
                // review, in which case FirstOrDefault returns null. The tag view's yes and no
                // counts are renamed to PrimaryYes and PrimaryNo, and the review type id to
                // ReviewType, to match the progress object.
                var result = conn.Query<ReviewBatchProgressObject>(@"
                    SELECT ReviewBatchStatistics_View.ReviewBatchId
	                    ,ReviewBatches.Name as ReviewBatchName
	                    ,ReviewBatchStatistics_View.ReviewId
	                    ,ReviewBatchTagStats_View.ReviewedTaggedYes as PrimaryYes
	                    ,ReviewBatchTagStats_View.ReviewedTaggedNo as PrimaryNo
	                    ,ReviewBatchStatistics_View.Skipped
	                    ,ReviewBatchStatistics_View.TotalItems
	                    ,ReviewBatchStatistics_View.TotalDuration
                        ,ReviewBatchStatistics_View.ReviewBatchState
                        ,Reviews.ReviewTypeId as ReviewType
                    FROM review.ReviewBatches 
                    JOIN review.ReviewBatchStatistics_View
	                    ON ReviewBatchStatistics_View.ReviewBatchId = ReviewBatches.Id
                    JOIN review.ReviewBatchTagStats_View 
	                    ON ReviewBatchStatistics_View.ReviewBatchId = ReviewBatchTagStats_View.ReviewBatchId
                    JOIN review.Reviews 
						ON Reviews.Id = ReviewBatches.ReviewId
                    WHERE (@ReviewBatchId IS NULL OR ReviewBatches.Id = @ReviewBatchId)
                    ORDER BY ReviewBatches.Id", new { ReviewBatchId = reviewBatchId });
                return result.FirstOrDefault();
            }
        }      

        /// <summary>
        /// Counts all batches of the review; a review with no batches gives 0.
        /// </summary>
        public int GetReviewBatchCount(int reviewId)
        {
            using (var conn = GetConnection())
            {
                var result = conn.Query<int>(@"
                    SELECT COUNT(ReviewBatches.Id) FROM review.ReviewBatches 
                    WHERE ReviewId = @ReviewId", new { ReviewId = reviewId });
                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the highest numeric suffix among batch names of the form "group - number", or 0
        /// when none match, so the caller can number the next batch.
        /// </summary>
        public int GetCustodianBatchCount(int reviewId, string groupName)
        {
            groupName += " - ";
            // SQL SUBSTRING is 1-based, so this start lands on the separator's trailing space: for
            // "Smith", the prefix "Smith - " is 8 long and "Smith - 12" yields " 12", which
            // converts to 12.
            int startIndex = groupName.Length;

            using (var conn = GetConnection())
            {
                // The LIKE match is a prefix match, so every matching name must end in a number
                // after the separator or the int conversion fails the whole query.
                var result = conn.Query<int>(@"
                    SELECT ISNULL(MAX(CONVERT(int, SUBSTRING(Name,@StartIndex,LEN(Name)))), 0)  FROM review.ReviewBatches 
                    WHERE Name LIKE @GroupName +'%' AND ReviewId = @ReviewId", new { ReviewId = reviewId, GroupName = groupName, StartIndex = startIndex });
                return result.FirstOrDefault();
            }
        }

        public int SetBatchState(int reviewBatchId, ReviewBatchState reviewBatchState)
        {
            using (var conn = GetConnection())
            {
                // The state condition makes the update a no-op for a batch already in the
                // requested state, so the result is 0 both then and when no batch has the id.
                var result = conn.Execute(
                @"UPDATE review.ReviewBatches
                SET ReviewBatches.ReviewBatchStateId = @ReviewBatchState
                WHERE ReviewBatches.Id = @ReviewBatchId AND ReviewBatches.ReviewBatchStateId <> @ReviewBatchState",
                new { ReviewBatchState = reviewBatchState, ReviewBatchId = reviewBatchId });

                // The update's own affected-row count is returned.
                return result;
            }
        }

        public ReviewBatchObject GetFirstAvailableBatch(int reviewId)
        {
            using var connection = this.GetConnection();
            return connection.Query<ReviewBatchObject>("[review].[ReviewBatches_GetFirstAvailableBatch]", new { ReviewId = reviewId }, commandType: System.Data.CommandType.StoredProcedure).FirstOrDefault();
        }

        /// <summary>
        /// Returns true if all batches are in the specified review Batch State
        /// </summary>
        public bool AllBatchesInState(int reviewId, ReviewBatchState reviewBatchState)
        {
            using (var conn = GetConnection())
            {
                // Counts batches whose state differs, so a review with no batches also returns
                // true.
                var notInNewBatches = conn.Query<int>(
                    @"SELECT COUNT(ReviewBatches.Id) 
                                FROM review.ReviewBatches
                                WHERE ReviewBatches.ReviewId = @ReviewId
	                                AND ReviewBatches.ReviewBatchStateId <> @ReviewBatchState",
                    new { ReviewId = reviewId, ReviewBatchState = reviewBatchState });

                return notInNewBatches.FirstOrDefault() == 0;
            }
        }

        /// <summary>
        /// Pages batch details for one user, skipping skipBatches and taking takeBatches; the list
        /// is materialised before the connection closes.
        /// </summary>
        public ICollection<BatchDetailObject> GetBatchDetails(int reviewId, Guid userId, int skipBatches, int takeBatches)
        {
            using var connection = this.GetConnection();
            return connection.Query<BatchDetailObject>("[review].[ReviewBatches_Select_BatchDetails]", new
            {
                ReviewId = reviewId,
                UserId = userId,
                SkipBatches = skipBatches,
                TakeBatches = takeBatches
            }, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }

        /// <summary>
        /// Same procedure and paging without a user id.
        /// </summary>
        public ICollection<BatchDetailObject> GetBatchDetails(int reviewId, int skipBatches, int takeBatches)
        {
            using var connection = this.GetConnection();
            return connection.Query<BatchDetailObject>("[review].[ReviewBatches_Select_BatchDetails]", new
            {
                ReviewId = reviewId,
                SkipBatches = skipBatches,
                TakeBatches = takeBatches
            }, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }

        public ReviewBatchObject Create(int reviewId, string name, int documentCount, string createdBy)
        {
            object parameters = new
            {
                ReviewId = reviewId,
                Name = name,
                DocumentCount = documentCount,
                CreatedBy = createdBy
            };

            var batchId = 0;

            using (var connection = this.GetConnection())
            {
                // The procedure's first result column is read as the new batch id; if it returns
                // no row, batchId stays 0 and Get is called with 0.
                batchId = connection.Query<int>("review.ReviewBatches_Insert", parameters, commandType: System.Data.CommandType.StoredProcedure).FirstOrDefault();
            }

            return this.Get(batchId);
        }

        public void Delete(int id)
        {
            object parameters = new
            {
                Id = id
            };

            using (var connection = this.GetConnection())
            {
                // Delete and DeleteByReviewId call the same procedure, passing either a batch id
                // or a review id.
                connection.Execute("review.ReviewBatches_Delete", parameters, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        public void DeleteByReviewId(int reviewId)
        {
            object parameters = new
            {
                ReviewId = reviewId
            };

            using (var connection = this.GetConnection())
            {
                connection.Execute("review.ReviewBatches_Delete", parameters, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Factory that hides the concrete type behind the interface.
        /// </summary>
        public static IReviewBatchRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewBatchRepository(edaCase);
        }
    }
}
