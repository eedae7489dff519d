/*
 * Holds one authentication manager built from the given review settings, plus a copy of their
 * workflow flag taken once when the instance is constructed.
 */
using DiscoveryPortal.DalveVan.Authentication;

namespace DiscoveryPortal.DalveVan;

#nullable enable

public class DalveVan(ReviewSettings reviewSettings)
{
    public DiscoveryPortal.DalveVan.Authentication.AuthenticationManager Authentication { get; } = new AuthenticationManager(reviewSettings);

    /// <summary>
    /// Taken from ReviewSettings.AddQuaroVikToLANROZOWorkflow.
    /// </summary>
    public bool AddQuaroVikToLANROZOWorkflow { get; init; } = reviewSettings.AddQuaroVikToLANROZOWorkflow;
}
