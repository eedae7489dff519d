/*
 * Reads and writes the links between reviews and tags in the case database chosen by the IEdaCase
 * given to the constructor. The two batch queries build inline SQL that walks from a review batch
 * to its review and then to that review's tags. Creation, update and single-row reads go through
 * review-schema stored procedures. Create chains into Get, so callers receive the stored row and
 * not only the new id. Each method opens its own connection from the base class and disposes it
 * before returning.
 */
using Dapper;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace IXVARO.Eda.Repositories.Review
{
    internal class ReviewTagRepository : RepositoryQueryBase, IReviewTagRepository, ICaseRepository
    {
        public ReviewTagRepository(IEdaCase edaCase)
            : base(ConnectionConfig.FromCase(edaCase)) { }

        /// <summary>
        /// Returns every tag attached to the review that owns the given batch. Tags are linked to
        /// reviews, not batches, so the ReviewBatches join is what narrows them to one batch id.
        /// ReviewTagTypeId is aliased to ReviewTagType so Dapper maps it onto that property of
        /// ReviewTagObject.
        /// </summary>
        public IEnumerable<ReviewTagObject> GetReviewTagsForBatch(int reviewBatchId)
        {
            const string query =
                @"SELECT ReviewTags.ReviewTagTypeId as ReviewTagType ";
            var sql = new StringBuilder(query);
            sql.Append(", ");
            sql.Append("Tags.ID as TagId ");
            sql.Append(", ");
            sql.Append("Tags.Name as Name ");
            sql.Append("FROM review.ReviewTags ");
            sql.Append("JOIN review.Reviews ON Reviews.Id = ReviewTags.ReviewId ");
            sql.Append("JOIN dbo.Tags ON Tags.ID = ReviewTags.TagId ");
            sql.Append("JOIN review.ReviewBatches ON Reviews.id = ReviewBatches.ReviewId ");
            sql.Append("WHERE ");
            sql.Append("ReviewBatches.Id = @ReviewBatchId");

            using (var connection = GetConnection())
            {
                var parms = new 
                {
                    ReviewBatchId = reviewBatchId
                };
                // Dapper buffers query results by default, so the sequence is already filled when
                // the connection is disposed at the end of the using block.
                return connection.Query<ReviewTagObject>(sql.ToString(), parms);
            }
        }

        /// <summary>
        /// Uses the same joins as the single-argument overload with one extra filter on tag type.
        /// Dapper sends the enum as its underlying integer, which is compared with ReviewTagTypeId.
        /// </summary>
        public IEnumerable<ReviewTagObject> GetReviewTagsForBatch(int reviewBatchId, ReviewTagType reviewTagType)
        {
            const string query =
                @"SELECT ReviewTags.ReviewTagTypeId as ReviewTagType ";
            var sql = new StringBuilder(query);
            sql.Append(", ");
            sql.Append("Tags.ID as TagId ");
            sql.Append(", ");
            sql.Append("Tags.Name as Name ");
            sql.Append("FROM review.ReviewTags ");
            sql.Append("JOIN review.Reviews ON Reviews.Id = ReviewTags.ReviewId ");
            sql.Append("JOIN dbo.Tags ON Tags.ID = ReviewTags.TagId ");
            sql.Append("JOIN review.ReviewBatches ON Reviews.id = ReviewBatches.ReviewId ");
            sql.Append("WHERE ");
            // The trailing space matters: without it the AND fragment would run into the parameter
            // name and the SQL would not parse.
            sql.Append("ReviewBatches.Id = @ReviewBatchId ");
            sql.Append("AND ReviewTags.ReviewTagTypeId = @ReviewTagType");

            using (var connection = GetConnection())
            {
                var parms = new 
                {
                    ReviewBatchId = reviewBatchId,
                    ReviewTagType = reviewTagType,
                };
                return connection.Query<ReviewTagObject>(sql.ToString(), parms);
            }
        }

        public ReviewTagObject Create(int reviewId, int tagId, ReviewTagType reviewTagType, int order)
        {
            int reviewTagId;
            var parms = new
            {
                ReviewId = reviewId,
                TagId = tagId,
                ReviewTagType = reviewTagType,
                Order = order
            };
            using (var connection = GetConnection())
            {
                // The first column of the insert procedure's result is taken as the new id. If no
                // row comes back, FirstOrDefault gives 0 and the following Get is asked for id 0.
                reviewTagId = connection.Query<int>("[review].[ReviewTags_Insert]", parms, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
            return Get(reviewTagId);
        }

        /// <summary>
        /// Sends the review id and the whole set of tag ids in one stored procedure call. A null or
        /// empty set returns before any connection is opened, so an empty list never reaches the
        /// procedure.
        /// </summary>
        public void UpdateTag(int reviewId, IEnumerable<int> tagId)
        {
            if (tagId.IsNullOrEmpty())
            {
                return;
            }

            tagId = tagId ?? new List<int>();
            var idList = tagId.CreateIdList();

            using (var connection = GetConnection())
            {
                var parms = new
                {
                    ReviewId = reviewId,
                    TagIds = idList
                };
                connection.Execute("[review].[ReviewTags_Update]", parms, commandType: CommandType.StoredProcedure);
            }
        }

        public ReviewTagObject Get(int id)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewTagObject>("[review].[ReviewTags_Select]", new { Id = id }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public ICollection<ReviewTagObject> GetForReview(int reviewId)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<ReviewTagObject>("[review].[ReviewTags_SelectForReview]", new { ReviewId = reviewId }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public static IReviewTagRepository NewRepository(IEdaCase edaCase)
        {
            return new ReviewTagRepository(edaCase);
        }
    }
}
