/*
 * Pairs a source field definition with a target one; both stay null until set in an initializer.
 */
namespace DiscoveryPortal.Domain.Fields;

public abstract record FieldMapping<TSource, TDestination>
    where TSource : FieldDefinition
    where TDestination : FieldDefinition
{
    public TSource Source { get; init; } = null!;
    public TDestination Target { get; init; } = null!;
}
