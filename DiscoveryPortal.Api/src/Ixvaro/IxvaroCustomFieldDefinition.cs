/*
 * Converts a custom field request into the domain IxvaroCustomField, copying the Id, IsExtended,
 * Name and Type inherited from IxvaroField along with its own settings. IxvaroController uses the
 * result for both the create and the update calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Api.Ixvaro
{
    /// <summary>
    /// Request body for creating or updating a custom field; it extends IxvaroField with the custom
    /// field settings.
    /// </summary>
    public sealed record IxvaroCustomFieldDefinition : IxvaroField
    {
        public IxvaroCustomFieldType CustomFieldType { get; init; }
        /// <summary>
        /// Raw field ID strings; ToApi wraps each one in an IxvaroFieldId.
        /// </summary>
        public IReadOnlyCollection<string> FieldIds { get; init; }
        public bool UseParentValue { get; init; }

        public IxvaroCustomField ToApi()
        {
            return new IxvaroCustomField()
                   {
                       Id = Id,
                       IsExtended = IsExtended,
                       Name = Name,
                       Type = Type,
                       CustomFieldType = CustomFieldType,
                       Fields = FieldIds.Select( f => new IxvaroFieldId( f ) ).ToList(),
                       UseParentValue = UseParentValue
                   };
        }
    }
}
