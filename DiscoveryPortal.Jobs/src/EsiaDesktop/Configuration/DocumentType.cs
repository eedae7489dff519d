/*
 * Lists the kinds of documents a desktop upload can carry, including types sent through review.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public enum DocumentType
{
    UFDR,
    Json,
    LoadFiles,
    Others,
    UfdrThroughReview,
    SlackThroughReview
}
