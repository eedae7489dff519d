/*
 * Runs a caller-supplied block of queries through ICrudDatabase.ExecuteTransaction or
 * ExecuteTransactionAsync, with or without a result. The block receives a
 * TransactionQueryExecutor, which it uses to build each query. ignoreDatabase defaults to false
 * everywhere and is forwarded unchanged.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	public sealed class TransactionExecutor
	{
		#region Constructor
		internal TransactionExecutor(ICrudDatabase database)
		{
			Database = database;
		}
		#endregion

		#region Internal Properties
		readonly ICrudDatabase Database;
		#endregion

		#region Public Methods
		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override bool Equals(Object obj)
		{
			return base.Equals(obj);
		}

		public void Execute(Action<TransactionQueryExecutor> queriesToExecute, bool ignoreDatabase = false)
		{
			// The Action form discards any result; the Func form below returns whatever
			// ExecuteTransaction yields for T.
			Database.ExecuteTransaction(queriesToExecute, ignoreDatabase);
		}

		public T Execute<T>(Func<TransactionQueryExecutor, T> queriesToExecute, bool ignoreDatabase = false)
		{
			return Database.ExecuteTransaction(queriesToExecute, ignoreDatabase);
		}

		public async Task<T> ExecuteAsync<T>(Func<TransactionQueryExecutor,Task<T>> queriesToExecute, bool ignoreDatabase = false)
		{
			// The callback returns a Task, so it can await its queries; the outer await uses
			// ConfigureAwait(false) to skip the caller's synchronization context.
			return await Database.ExecuteTransactionAsync<T>(queriesToExecute, ignoreDatabase).ConfigureAwait(false);
		}

		public async Task ExecuteAsync(Func<TransactionQueryExecutor,Task> queriesToExecute, bool ignoreDatabase = false)
		{
			await Database.ExecuteTransactionAsync(queriesToExecute, ignoreDatabase).ConfigureAwait(false);
		}

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override String ToString()
		{
			return base.ToString();
		}
		#endregion
	}
}
