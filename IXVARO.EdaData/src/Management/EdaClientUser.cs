/*
 * Links a client id to a user Guid under its own integer Id.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Name, nq}")]
    public sealed class EdaClientUser
    {
        public int ClientId { get; init; }

        public int Id { get; init; }

        public Guid UserId { get; init; }
    }
}
