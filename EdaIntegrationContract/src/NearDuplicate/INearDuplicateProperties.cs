/*
 * Groups the near-duplicate settings: an on/off switch, an integer comparison threshold and the
 * manager for excluded phrases.
 */
namespace EdaIntegrationContract.NearDuplicate
{
    public interface INearDuplicateProperties
    {
        IExcludedContentManager ExcludedContent { get; set; }
        int NearDupeComparisonThreshold { get; set; }
        bool NearDupeEnabled { get; set; }
    }
}
