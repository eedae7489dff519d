/*
 * Relativity field definition keyed by RelativityFieldId; IsIdentifier is true only for
 * identity-type fields.
 */
using DiscoveryPortal.Domain.Fields;

namespace DiscoveryPortal.Domain.Relativity
{
    public sealed record RelativityField : FieldDefinition<RelativityFieldId>
    {
        public bool IsIdentifier => Type == FieldType.Identity;
    }
}
