/*
 * Describes a transfer job request by its job id, destination and direction.
 */
namespace CallaRo.Core.Transfer.Job
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using CallaRo.Interfaces.Paths;

    /// <summary>
    /// Records compare by value, so two requests with equal members are equal.
    /// </summary>
    internal abstract record TransferRequest(
        [property: SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Maps directly to API Request")]
        Guid TransferJobId,
        PathBase Destination,
        TransferDirection Direction);
}
