/*
 * Extends the settings template with the custom fields of the ixvaro case. Create builds the file
 * form from an existing template, keeping its id, name, timestamps and mappings, and Type still
 * comes from the base record.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
    public record IxvaroToRelativityOneConfigurationSettingsTemplateFile : IxvaroToRelativityOneConfigurationSettingsTemplate
    {
        public IReadOnlyCollection<IxvaroCustomField> IxvaroCustomFields { get; init; }

        public static IxvaroToRelativityOneConfigurationSettingsTemplateFile Create(
            IxvaroToRelativityOneConfigurationSettingsTemplate template,
            IEnumerable<IxvaroCustomField> customFields)
        {
            // Properties are copied one by one, so any property added to the base record later
            // must also be added here, or it will be lost.
            return new IxvaroToRelativityOneConfigurationSettingsTemplateFile
            {
	            IxvaroToRelativityConfiguration = template.IxvaroToRelativityConfiguration,
                IxvaroCustomFields = customFields.ToList(),
                Created = template.Created,
	            IxvaroCaseId = template.IxvaroCaseId,
	            FieldMappings = template.FieldMappings,
	            FieldMappingTemplateType = template.FieldMappingTemplateType,
	            WorkspaceId = template.WorkspaceId,
	            Id = template.Id,
	            Name = template.Name,
	            LastMod = template.LastMod
            };
        }
    }
}
