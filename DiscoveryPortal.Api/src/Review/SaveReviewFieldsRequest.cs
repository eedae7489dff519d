/*
 * Request body for saving review fields: the field list and a target file path.
 */
using DiscoveryPortal.Domain.Review;
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Review
{
    public sealed record SaveReviewFieldsRequest(IReadOnlyCollection<ReviewFieldType> ReviewFieldsList, string ReviewFieldsFilePath);
}
