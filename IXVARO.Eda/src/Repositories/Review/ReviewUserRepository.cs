using System;
using System.Collections.Generic;
using System.Linq;

using IXVARO.Eda.Data;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Models;
using Dapper;


namespace IXVARO.Eda.Repositories.Review
{
    /// <summary>
    /// Provides simple data persistence operations against a case's <see cref="ReviewUserObject"/> database.
    /// </summary>
    internal class ReviewUserRepository : RepositoryQueryBase, IReviewUserRepository
    {
        /// <summary>
        /// Constructs a new instance of <see cref="ReviewUserRepository"/> for the provided Case
        /// </summary>
        /// <param name="edaCase">The relevant case</param>
        public ReviewUserRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase))
        {
        }

        /// <summary>
        /// Gets a collection of all users in review/review batch assignments for the specified review collection
        /// </summary>
        /// <param name="reviewIds">List of Review Ids to return data for. Only users assigned to these reviews will be returned</param>
        /// <returns>Any <see cref="ReviewUserObject"/> matching the review IDs specified</returns>
        public ICollection<ReviewUserObject> GetUsersForReviews(IEnumerable<int> reviewIds)
        {
            // The ids are sent as a table-valued parameter and joined in SQL, which keeps the
            // query text the same whatever the number of ids.
            var idList = reviewIds.CreateIdList(); 
            {
                using (var connection = GetConnection())
                {
                    // An empty id list joins to no rows, so the result is an empty collection.
                    var query = @"SELECT UserId, ReviewId 
                            FROM review.ReviewUsers
                            JOIN @ReviewIds ids ON ids.[Value] = ReviewUsers.ReviewId";
                    // Properties are mapped by column name, so UserId and ReviewId must keep those
                    // names in the select list.
                    return connection.Query<ReviewUserObject>(query, new { ReviewIds = idList }).ToList();
                }
            }
        }

        /// <summary>
        /// Updates the list of users assigned to a review
        /// </summary>
        /// <param name="reviewId">The Id of the review to update</param>
        /// <param name="userIds">The users to assign to the review</param>
        public void SetUsers(int reviewId, IEnumerable<Guid> userIds)
        {
            // A null user list is treated as empty, so the procedure gets an empty table instead
            // of a null parameter.
            userIds = userIds ?? new List<Guid>();
            var idList = userIds.CreateGuidList();

            {
                // The stored procedure receives the complete set of users for the review, so users
                // left out of userIds may lose their access.
                using var connection = GetConnection();
                connection.Execute(
                    "[review].[ReviewUsers_SetUsers]",
                    new { ReviewId = reviewId, UserIds = idList},
                    commandType: System.Data.CommandType.StoredProcedure
                );
            }                
        }

        /// <summary>
        /// Check whether a given user has access to a given review
        /// </summary>
        /// <param name="reviewId">The ID of the review</param>
        /// <param name="userId">The ID of the user. Must exactly match an <see cref="VELMELIA.Common.Users.User.UserID"/> value, otherwise authorization will fail.</param>
        /// <returns></returns>
        public bool CanAccessReview(int reviewId, Guid userId)
        {
            // Access requires both an assignment row and an existing review; an assignment that
            // points at a missing review returns false.
            using (var connection = GetConnection())
            {
                // COUNT always returns one row, so FirstOrDefault only yields 0 when no row
                // matches.
                return connection.Query<int>(
                    @"SELECT COUNT(ReviewUsers.Id) 
                FROM review.ReviewUsers
                JOIN review.Reviews ON ReviewUsers.ReviewId = Reviews.Id
                WHERE ReviewUsers.UserId = @UserId AND Reviews.Id = @ReviewId", new { UserId = userId, ReviewId = reviewId }).FirstOrDefault() > 0;
            }
        }

        /// <summary>
        /// Get a list of all users who currently have access to the given review
        /// </summary>
        /// <param name="reviewId">The ID of the review</param>
        /// <returns></returns>
        public ICollection<Guid> GetUsersForReview(int reviewId)
        {
            var parameters = new { ReviewId = reviewId };
            using (var connection = GetConnection())
            {
                // Returns an empty list for an unknown review rather than failing.
                var users = connection.Query<Guid>("SELECT UserId FROM [review].[ReviewUsers] WHERE [ReviewId] = @ReviewId", parameters);
                return users.ToList();
            }
        }

        /// <summary>
        /// Instantiates a new <see cref="ReviewUserRepository"/> based on the given <see cref="IEdaCase"/>.
        /// </summary>
        /// <param name="edaCase">The <see cref="IEdaCase"/> from which to create the <see cref="ReviewUserRepository"/></param>
        /// <returns>A new instance of <see cref="ReviewUserRepository"/> based on the given <paramref name="edaCase"/></returns>
        public static IReviewUserRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewUserRepository(edaCase);
        }
    }
}
