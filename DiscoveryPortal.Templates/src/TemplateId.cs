/*
 * Typed template id over a Guid; the parameterless constructor draws a new random Guid, and
 * implicit conversions swap freely with Guid.
 */
using System;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Templates
{
    public sealed record TemplateId : ValueRecord<Guid>
    {
        public TemplateId() : base(Guid.NewGuid())
        {
        }

        public TemplateId(Guid value) : base(value)
        {
        }

        public static implicit operator Guid(TemplateId id) => id.value;

        public static implicit operator TemplateId(Guid id) => new TemplateId(id);
    }
}
