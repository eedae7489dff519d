using System;

namespace IXVARO.Eda.Data
{
    /// <summary>
    /// Enumerates the various isolation levels we can execute a transaction in;
    /// maps to <see cref="System.Transactions.IsolationLevel"/> but introduces
    /// new names that are more in line with SQL and eliminates levels that we don't use.
    /// 
    /// Refer to: http://www.postgresqltutorial.com/postgresql-transaction/
    /// </summary>
    public enum RepositoryIsolationLevels
    {
        /// <summary>
        /// Transaction cannot be performed at that isolation level.
        /// </summary>
        Undefined,
        /// <summary>
        /// As Postgres documentation states: "The default isolation level in PostgreSQL: a statement can only see rows committed before it began."
        /// </summary>
        ReadCommitted,
        /// <summary>
        /// As Postgres documentation states: "Uncommitted changes are visible to other transactions; this level behaves the same as Read Committed in PostgreSQL."
        /// </summary>
        ReadUncommitted,
        /// <summary>
        /// As Postgres documentation states: "The statement only sees the data as of the time of the first query in the transaction."
        /// </summary>
        Snapshot,
        /// <summary>
        /// As Postgres documentation states: "Transaction has the same isolation level as Serializable; however, behaves differently when handling deadlocks."
        /// </summary>
        Serializable,
        /// <summary>
        /// As Postgres documentation states: "All statements of the current transaction can only see rows committed before the first query or data-modification statement was executed in this transaction."
        /// </summary>
        RepeatableRead
    }
}
