/*
 * Format types for review fields, numbered from zero in declaration order.
 */
namespace DiscoveryPortal.Domain.Review;

public enum ReviewFieldFormatType
{
    String,
    Boolean,
    Date,
    Number,
    Unicode,
    FullText,
    Domain,
    Select,
    MultiSelect,
    ClusterKeywords,
    ReviewSet,
    Reviewer
}
