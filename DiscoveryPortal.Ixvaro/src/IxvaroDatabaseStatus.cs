/*
 * Enumerates case-database check outcomes; Ok is zero, and the enum is marked serializable.
 */
using System;

namespace DiscoveryPortal.Ixvaro
{
    [Serializable]
    public enum IxvaroDatabaseStatus
    {
        Ok,
        CaseDatabaseNotFound,
        UnknownException,
        MigrationRequired,
        ProgramUpdateRequired,
        CaseFileNotFound
    }
}
