namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Error codes known for Sql Server - used primarily to test connections to a databsae
	/// </summary>
	/// Error codes from http://msdn.microsoft.com/en-us/library/cc645603.aspx
	public enum SqlErrorCode : int
	{
		/// <summary>
		/// Values are SQL Server error numbers, so they must match the Number the server reports;
		/// do not renumber.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The error code for the connection being broken
		/// </summary>
		ConnectionBroken = -1,

		/// <summary>
		/// The error code for a command timeout
		/// </summary>
		CommandTimeout = -2,

		/// <summary>
		/// "Datetime field overflow. Use "{0}" function to set a value in datetime typed field."
		/// </summary>
		DateDiffOverflow = 535,

		/// <summary>
		/// "There is insufficient memory available in the buffer pool."
		/// </summary>
		OutOfMemory = 701,

		/// <summary>
		/// "The SQL Server cannot obtain a %S_MSG lock resource at this time. Re-run your statement when there are fewer active users. Ask database administrator to check the lock and memory configuration for this SQL Server instance."
		/// </summary>
		OutOfLocks = 1204,

		/// <summary>
		/// Transaction deadlocked query scenario
		/// </summary>
		TransactionDeadlocked = 1205,

		/// <summary>
		/// "Lock request time out period exceeded."
		/// </summary>
		LockRequestTimeout = 1222,

		/// <summary>
		/// "Cannot insert duplicate key row in object '%.*ls' with unique index '%.*ls'. The duplicate key value is %ls."
		/// </summary>
		UniqueKeyError = 2601,

		/// <summary>
		/// "Violation of %ls constraint '%.*ls'. Cannot insert duplicate key in object '%.*ls'. The duplicate key value is %ls."
		/// </summary>
		PrimaryKeyViolation = 2627,

		/// <summary>
		/// "A time out occurred while waiting for memory resources to execute the query. Rerun the query."
		/// </summary>
		TimeoutWaitingForMemoryResource = 8645,

		/// <summary>
		/// "The unique identifier in table "%.*ls" and index "%.*ls" is already in use."
		/// </summary>
		UniqueIdentifierViolation = 15282,

		/// <summary>
		///   Unique key violation raised from the sql client
		/// </summary>
		UniqueKeyViolation = unchecked((int)0x80131904), // 2627 & 2601
	}
}
