/*
 * Maintains which users are assigned to review batches and answers access checks against those
 * assignments. User lists travel to SQL Server as a table-valued parameter built by
 * CreateGuidList. Each method opens and disposes its own connection. Access requires both a batch
 * assignment and membership in the batch's review.
 */
using Dapper;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewBatchUserRepository : RepositoryQueryBase, IReviewBatchUserRepository, ICaseRepository
    {
        public ReviewBatchUserRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase)) { }

        public void SetUsers(int reviewBatchId, IEnumerable<Guid> userIds)
        {
            // The whole user set goes to the procedure in one table parameter.
            var userIdsTable = userIds.CreateGuidList();
            object parameters = new
            {
                ReviewBatchId = reviewBatchId,
                UserIds = userIdsTable
            };

            using (var connection = this.GetConnection())
            {
                connection.Execute("[review].[ReviewBatchUsers_SetUsers]", parameters, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        public IEnumerable<int> RemoveReviewBatchUsersNotInList(int reviewId, IEnumerable<Guid> userIds)
        {
            // The left join with the IS NULL test keeps only assignments whose user is absent from
            // the list, within this review's batches. OUTPUT returns one batch id per deleted row,
            // so a batch can appear several times.
            string sql = @"DELETE ReviewBatchUsers
                            OUTPUT DELETED.ReviewBatchId
                        FROM review.ReviewBatchUsers ReviewBatchUsers
                        JOIN review.ReviewBatches ON ReviewBatchUsers.ReviewBatchId = ReviewBatches.Id
                        LEFT JOIN @UserIds userids ON ReviewBatchUsers.UserId = userids.[Value]
                        WHERE ReviewBatches.ReviewId = @ReviewId
	                        AND userids.[Value] IS NULL";

            // A null list becomes empty, which removes every assignment in the review.
            userIds = userIds ?? new List<Guid>();

            using (var conn = GetConnection())
            {
                var result = conn.Query<int>(sql, 
                    new { ReviewId = reviewId, UserIds = userIds.CreateGuidList() });
                return result;
            }
        }

        public bool CanAccessBatch(int reviewBatchId, Guid userId)
        {
            using (var conn = GetConnection())
            {
                // Joining ReviewUsers means a user assigned to the batch but no longer a member of
                // its review gets false.
                var result = conn.Query<int>(@"SELECT COUNT(ReviewBatchUsers.Id) 
                FROM review.ReviewBatchUsers
                JOIN review.ReviewBatches ON ReviewBatchUsers.ReviewBatchId = ReviewBatches.Id
                JOIN review.ReviewUsers ON ReviewUsers.ReviewId = ReviewBatches.ReviewId
	                AND ReviewUsers.UserId = ReviewBatchUsers.UserId
                WHERE ReviewBatchUsers.UserId = @UserId AND ReviewBatchUsers.ReviewBatchId = @ReviewBatchId", 
                    new { UserId = userId, ReviewBatchId = reviewBatchId });

                return result.FirstOrDefault() > 0;
            }
        }

        public ICollection<Guid> GetUserIdsForBatch(int reviewBatchId)
        {
            using (var conn = GetConnection())
            {
                var result = conn.Query<Guid>(@"SELECT ReviewBatchUsers.UserId 
                FROM review.ReviewBatchUsers
                WHERE ReviewBatchUsers.ReviewBatchId = @ReviewBatchId",
                    new { ReviewBatchId = reviewBatchId });

                // Materialised so the list survives disposal of the connection.
                return result.ToList();
            }
        }
    }
}
