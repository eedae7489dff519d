using DiscoveryPortal.Api.Ixvaro;
using DiscoveryPortal.Api.Relativity;
using DiscoveryPortal.Jobs.IxvaroToRelativityOne;
using System.Collections.Generic;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

internal sealed record GetIxvaroConfigurationSettingsForWorkspaceResponseRelOne
{
    public List<FieldIdMapping<IxvaroField, RelativityField>> FieldMap {get;init;}
    public List<IxvaroField> IxvaroFields { get; init; }
    public List<RelativityField> RelativityFields { get; init; }

    public IxvaroRelativityOneConfiguration IxvaroRelativityConfiguration { get; init; }

    /// <summary>
    /// Lists start empty so a response built without them serializes as empty arrays rather than
    /// null, and callers can add to them directly; IxvaroRelativityConfiguration has no default and
    /// stays null unless set.
    /// </summary>
    public GetIxvaroConfigurationSettingsForWorkspaceResponseRelOne()
    {
        FieldMap = [];
        IxvaroFields = [];
        RelativityFields = [];
    }
}
