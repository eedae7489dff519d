/*
 * Pairs a source field id with a target field id of generic types.
 */
namespace DiscoveryPortal.Api.Jobs
{
    public sealed class FieldIdMapping<TSourceId, TDestinationId>
    {
        public TSourceId Source { get; set; }

        public TDestinationId Target { get; set; }
    }
}
