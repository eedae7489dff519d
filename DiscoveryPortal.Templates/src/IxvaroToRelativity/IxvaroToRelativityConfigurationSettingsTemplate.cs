/*
 * Holds a saved setup for sending an ixvaro case's data into a Relativity workspace: field
 * mappings, whether the template is exported or last used, and the workspace and case ids. The two
 * factories differ only in name and FieldMappingTemplateType. Each factory gives the template a
 * new random Guid id and leaves FieldMappings and IxvaroToRelativityConfiguration unset, while
 * Created and LastMod come from the base constructor.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
    public record IxvaroToRelativityConfigurationSettingsTemplate : Template
    {
        public IxvaroCaseId IxvaroCaseId { get; init; }

        public IReadOnlyCollection<IxvaroToRelativityFieldMapping> FieldMappings { get; init; }

        public FieldMappingTemplateType FieldMappingTemplateType { get; init; }

        /// <summary>
        /// Fixed for this record and also for its file subtype, which does not override it.
        /// </summary>
        public override TemplateType Type => TemplateType.IxvaroToRelativityConfigurationSettings;

        public RelativityWorkspaceId WorkspaceId { get; init; }

        public IxvaroRelativityConfiguration IxvaroToRelativityConfiguration { get; init; }

        public static IxvaroToRelativityConfigurationSettingsTemplate CreateExported(
            string name,
            RelativityWorkspaceId workspaceId,
            IxvaroCaseId ixvaroCaseId)
        {
            return new IxvaroToRelativityConfigurationSettingsTemplate
            {
                Id = (TemplateId)Guid.NewGuid(),
                Name = name,
                FieldMappingTemplateType = FieldMappingTemplateType.Exported,
                WorkspaceId = workspaceId,
                IxvaroCaseId = ixvaroCaseId
            };
        }

        /// <summary>
        /// The last-used template always carries the fixed name "Last Used in Workspace" and is
        /// told apart from exported ones by FieldMappingTemplateType, scoped to one workspace and
        /// ixvaro case.
        /// </summary>
        public static IxvaroToRelativityConfigurationSettingsTemplate CreateLastUsed(
            RelativityWorkspaceId workspaceId,
            IxvaroCaseId ixvaroCaseId)
        {
            return new IxvaroToRelativityConfigurationSettingsTemplate
            {
                Id = (TemplateId)Guid.NewGuid(),
                Name = "Last Used in Workspace",
                FieldMappingTemplateType = FieldMappingTemplateType.LastUsed,
                WorkspaceId = workspaceId,
                IxvaroCaseId = ixvaroCaseId
            };
        }
    }
}
