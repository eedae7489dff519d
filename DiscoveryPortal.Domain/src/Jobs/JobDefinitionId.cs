/*
 * Wraps a Guid as a job identifier that converts implicitly to and from Guid.
 */
using System;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.Jobs;

public sealed class JobDefinitionId : IdentityValueObject<Guid> {
    public JobDefinitionId(Guid value)
        : base(value) {
    }

    public static implicit operator JobDefinitionId(Guid id) {
        return new JobDefinitionId(id);
    }

    /// <summary>
    /// This reads id.value, so converting a null JobDefinitionId throws.
    /// </summary>
    public static implicit operator Guid(JobDefinitionId id) {
        return id.value;
    }
}
