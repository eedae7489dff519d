/*
 * Links a case uuid to a user Guid under its own integer Id.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}")]
    public sealed class EdaCaseUser
    {
        public string CaseUuid { get; init; }

        public int Id { get; init; }

        public Guid UserId { get; init; }
    }
}
