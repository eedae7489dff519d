/*
 * Hands out query executors tied to one transaction. Each Returns method creates a new executor
 * and sets on it the database, transaction and connection this object was constructed with. Those
 * three values are fixed at construction, so every executor created from one instance is given the
 * same set. Parser overloads exist only for the collection and scalar executors.
 */
using System.ComponentModel;
using System.Data.Common;

namespace VELMELIA.GenUtils.Sql
{
	public sealed class TransactionQueryExecutor
	{
		#region Constructors
		/// <summary>
		/// The three arguments are stored as given, without null checks.
		/// </summary>
		internal TransactionQueryExecutor(ICrudDatabase database, DbTransaction transaction, DbConnection connection)
		{
			Database = database;
			DbTransaction = transaction;
			DbConnection = connection;
		}
		#endregion

		#region Public Properties	
		/// <summary>
		/// The database that will be used for the queries to be run in the transaction
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public ICrudDatabase Database { get; }
		
		/// <summary>
		/// The connection the transaction is operating on
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public DbConnection DbConnection { get; }
		
		/// <summary>
		/// The transaction that will be used for the queries to be run in the transaction
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public DbTransaction DbTransaction { get; }
		#endregion

		#region Public Methods	
		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public override bool Equals(object obj)
	    {
	        return base.Equals(obj);
	    }

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public override int GetHashCode()
	    {
	        return base.GetHashCode();
	    }

		public CollectionQueryExecutor<T> ReturnsCollection<T>()
	    {
	        // Each Returns method uses this same chain, differing only in the executor type and
	        // whether a parser is set.
	        return new CollectionQueryExecutor<T>().WithDatabase(Database).WithTransaction(DbTransaction).WithConnection(DbConnection);
	    }

		public CollectionQueryExecutor<T> ReturnsCollection<T>(ResultParser<T> parser)
	    {
	        // The parser is applied before the transaction and connection, and the chain ends
	        // typed as CollectionQueryExecutor<T>, which this method returns.
	        return new CollectionQueryExecutor<T>().WithDatabase(Database).WithParser(parser).WithTransaction(DbTransaction).WithConnection(DbConnection);
	    }

		public NonQueryExecutor ReturnsNothing()
	    {
	        // This executor has no parser variant.
	        return new NonQueryExecutor().WithDatabase(Database).WithTransaction(DbTransaction).WithConnection(DbConnection);
	    }

		public ScalarQueryExecutor<T> ReturnsScalar<T>()
	    {
	        return new ScalarQueryExecutor<T>().WithDatabase(Database).WithTransaction(DbTransaction).WithConnection(DbConnection);
	    }

		public ScalarQueryExecutor<T> ReturnsScalar<T>(ResultParser<T> parser)
	    {
	        // This matches ReturnsCollection with a parser, but yields a single-value executor.
	        return new ScalarQueryExecutor<T>().WithDatabase(Database).WithParser(parser).WithTransaction(DbTransaction).WithConnection(DbConnection);
	    }

		/// <inheritdoc />
		[EditorBrowsable(EditorBrowsableState.Never)]
	    public override string ToString()
	    {
	        return base.ToString();
	    }
		#endregion
	}
}
