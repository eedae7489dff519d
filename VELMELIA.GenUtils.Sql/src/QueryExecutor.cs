namespace VELMELIA.GenUtils.Sql
{
    using System.ComponentModel;

    /// <summary>
    /// Adjust Query Behavior.
    /// </summary>
    public sealed class QueryExecutor
    {
        /// <summary>
        /// Internal so executors are only obtained through QueryStart, which has already rejected a
        /// null database.
        /// </summary>
        internal QueryExecutor(ICrudDatabase database)
        {
            this.Database = database;
        }

        /// <summary>
        /// Hidden from IntelliSense to keep the fluent surface small; the child executors still
        /// need it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICrudDatabase Database { get; }

        /// <summary>
        /// The query is executed as an Administrator. Such as creating databases.
        /// </summary>
        public AdminQueryExecutor AsAdmin() => new AdminQueryExecutor(this.Database as IDatabase);

        /// <summary>
        /// Executes the query as part of a <see href="https://msdn.microsoft.com/en-us/library/system.transactions.transaction.aspx">Transaction</see>
        /// </summary>
        public TransactionExecutor AsTransaction() => new TransactionExecutor(this.Database);

        /// <summary>
        /// Overridden only to hide the inherited member from IntelliSense; reference equality is
        /// unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The query is expected to return a collection of items.
        /// </summary>
        /// <typeparam name="T">The object type of the collection that will be returned.</typeparam>
        /// <returns>The <see cref="CollectionQueryExecutor{T}" />.</returns>
        public CollectionQueryExecutor<T> ReturnsCollection<T>()
        {
            // Without a parser the collection executor has to settle on a parser itself.
            return new CollectionQueryExecutor<T>().WithDatabase(this.Database);
        }

        /// <summary>
        /// The query is expected to return a collection of items.
        /// </summary>
        /// <typeparam name="T">The object type of the collection that will be returned.</typeparam>
        /// <param name="parser">Overrides the automatic result set parsing with a custom parser.</param>
        /// <returns>The <see cref="CollectionQueryExecutor{T}"/>.</returns>
        public CollectionQueryExecutor<T> ReturnsCollection<T>(ResultParser<T> parser)
        {
            // The custom parser replaces automatic parsing, so it must match the columns the query
            // returns.
            return new CollectionQueryExecutor<T>()
                .WithDatabase(this.Database)
                .WithParser(parser);
        }

        /// <summary>
        /// The query is expected return nothing.
        /// </summary>
        /// <returns>The <see cref="NonQueryExecutor" />.</returns>
        public NonQueryExecutor ReturnsNothing()
        {
            // A fresh executor per call keeps settings from one query leaking into the next.
            return new NonQueryExecutor().WithDatabase(this.Database);
        }

        /// <summary>
        /// The query is expected to return a single value.
        /// </summary>
        /// <typeparam name="T">The object type of the item that will be returned.</typeparam>
        /// <returns>The <see cref="ScalarQueryExecutor{T}" />.</returns>
        public ScalarQueryExecutor<T> ReturnsScalar<T>()
        {
            // Without a parser the scalar executor has to settle on a parser itself, for example
            // from the simple parsers table.
            return new ScalarQueryExecutor<T>().WithDatabase(this.Database);
        }

        /// <summary>
        /// The query is expected to return a single value.
        /// </summary>
        /// <typeparam name="T">The object type of the item that will be returned.</typeparam>
        /// <param name="parser">Overrides the automatic result set parsing with a custom parser.</param>
        /// <returns>The <see cref="ScalarQueryExecutor{T}" />.</returns>
        public ScalarQueryExecutor<T> ReturnsScalar<T>(ResultParser<T> parser)
        {
            // The supplied parser overrides any built-in parser for T.
            return new ScalarQueryExecutor<T>().WithDatabase(this.Database).WithParser(parser);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
