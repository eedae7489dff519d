/*
 * Builds a copy of a settings template that also carries a list of ixvaro custom fields, keeping
 * the source's Id, Name, Created and LastMod so it stands for the same template.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
    public record IxvaroToRelativityConfigurationSettingsTemplateFile : IxvaroToRelativityConfigurationSettingsTemplate
    {
        public IReadOnlyCollection<IxvaroCustomField> IxvaroCustomFields { get; init; }

        public static IxvaroToRelativityConfigurationSettingsTemplateFile Create(
            IxvaroToRelativityConfigurationSettingsTemplate template,
            IEnumerable<IxvaroCustomField> customFields)
        {
            return new IxvaroToRelativityConfigurationSettingsTemplateFile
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
                LastMod = template.LastMod,
            };
        }
    }
}
