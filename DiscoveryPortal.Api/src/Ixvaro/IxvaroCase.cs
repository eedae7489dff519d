using System;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// This class represents a legal case known to IXVARO.
/// </summary>
internal sealed class IxvaroCase
{
    /// <summary>
    /// Gets or sets the case directory portion of the legal case representation.
    /// </summary>
    public string CaseDirectoryPath { get; set; }

    /// <summary>
    /// Gets or sets the database ID of the legal case.
    /// </summary>
    public Guid CaseId { get; set; }

    /// <summary>
    /// Gets or sets the name of the legal case.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// This method creates a case instance from the provided arguments.
    /// </summary>
    /// <param name="ixvaroCase">The <see cref="DiscoveryPortal.Ixvaro.IxvaroCase"/> to create from,</param>
    /// <returns>A new instance of <see cref="IxvaroCase"/>.</returns>
    public static IxvaroCase Create( DiscoveryPortal.Ixvaro.IxvaroCase ixvaroCase )
    {
        // No null check is made here, so a null case throws instead of mapping to null.
        // CaseDirectory is renamed to CaseDirectoryPath in this shape.
        return new IxvaroCase
        {
            CaseDirectoryPath   = ixvaroCase.CaseDirectory,
            CaseId              = ixvaroCase.CaseId,
            Name                = ixvaroCase.Name
        };
    }
}
