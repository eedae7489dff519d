/*
 * Adds the project, upload name and custodian name to the review upload settings.
 */
using DiscoveryPortal.Domain.Review;

namespace DiscoveryPortal.Jobs.Review.Configuration;

public interface IReviewProjectUploadConfiguration: IReviewUploadConfiguration
{
    Project Project { get; }
    string UploadName { get; }
    // custodian name
    string CustodianName { get; }
}
