/*
 * Serializable base records for a named, typed field; the generic variant adds an identifier whose
 * type the subtype chooses.
 */
using System;

namespace DiscoveryPortal.Domain.Fields;

[Serializable]
public abstract record FieldDefinition
{
    public string Name { get; init; } = default!;
    public FieldType Type { get; init; }
}

[Serializable]
public abstract record FieldDefinition<T> : FieldDefinition
{
    public T Id { get; init; } = default!;
}
