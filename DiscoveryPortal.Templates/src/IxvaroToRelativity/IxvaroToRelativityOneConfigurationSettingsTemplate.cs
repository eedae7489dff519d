/*
 * Holds saved transfer settings that pair one ixvaro case with one Relativity workspace, along
 * with field mappings, a mapping template type and a RelativityOne configuration. Two factories
 * create new templates, each with a fresh Guid id. CreateExported takes a caller-supplied name and
 * marks the template Exported, while CreateLastUsed uses a fixed name and marks it LastUsed.
 * Neither factory sets FieldMappings or IxvaroToRelativityConfiguration, so both are null until
 * supplied through an initializer or a with-expression.
 */
using System;
using System.Collections.Generic;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Templates.IxvaroToRelativity
{
	/// <summary>
	/// Saved transfer settings for one ixvaro case and one target workspace; the type is always
	/// IxvaroToRelativityConfigurationSettings, shared with other templates of that kind.
	/// </summary>
	public record IxvaroToRelativityOneConfigurationSettingsTemplate : Template
    {
	    public IxvaroCaseId IxvaroCaseId { get; init; }

	    public IReadOnlyCollection<IxvaroToRelativityFieldMapping> FieldMappings { get; init; }

        public FieldMappingTemplateType FieldMappingTemplateType { get; init; }

	    public override TemplateType Type => TemplateType.IxvaroToRelativityConfigurationSettings;

	    public RelativityWorkspaceId WorkspaceId { get; init; }

	    public IxvaroRelativityOneConfiguration IxvaroToRelativityConfiguration { get; init; }

        /// <summary>
        /// Produces a caller-named template marked Exported, and Created and LastMod are not set
        /// here.
        /// </summary>
        public static IxvaroToRelativityOneConfigurationSettingsTemplate CreateExported(
            string name,
            RelativityWorkspaceId workspaceId,
            IxvaroCaseId ixvaroCaseId)
        {
            return new IxvaroToRelativityOneConfigurationSettingsTemplate
            {
                Id = Guid.NewGuid(),
                Name = name,
                FieldMappingTemplateType = FieldMappingTemplateType.Exported,
                WorkspaceId = workspaceId,
                IxvaroCaseId = ixvaroCaseId
            };
        }

        /// <summary>
        /// Each call gets a new Guid, so two calls for the same workspace and case return templates
        /// with different ids that share the name "Last Used in Workspace".
        /// </summary>
        public static IxvaroToRelativityOneConfigurationSettingsTemplate CreateLastUsed(
            RelativityWorkspaceId workspaceId,
            IxvaroCaseId ixvaroCaseId)
        {
            return new IxvaroToRelativityOneConfigurationSettingsTemplate
            {
                Id = Guid.NewGuid(),
                Name = "Last Used in Workspace",
                FieldMappingTemplateType = FieldMappingTemplateType.LastUsed,
                WorkspaceId = workspaceId,
                IxvaroCaseId = ixvaroCaseId
            };
        }
    }
}
