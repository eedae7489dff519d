/*
 * Gives names to SQL error numbers, so that an integer error number can be cast to SqlError and
 * compared; Unknown is zero.
 */
using System.Data.SqlClient;

namespace IXVARO.Analytics.Common.Database
{
    public enum SqlError
    {
        Unknown = 0,
        OutOfMemory = 701,
        OutOfLocks = 1204,
        TransactionDeadlocked = 1205,
        LockRequestTimeout = 1222,
        PrimaryKeyViolation = 2627,
        TimeoutWaitingForMemoryResource = 8645,
        ConnectionBroken = -1,
        CommandTimeout = -2,
        UniqueKeyViolation = 2601,
    }
}
