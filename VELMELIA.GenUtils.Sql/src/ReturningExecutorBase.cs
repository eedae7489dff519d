using System.ComponentModel;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Class that is to be extended by the implementation of an executor for
    /// a specific command type.
    /// </summary>
    public abstract class ReturningExecutorBase<T, R> : QueryExecutorBase<T>
        where T : ReturningExecutorBase<T, R>
    {
        /// <summary>
        /// Creates the typed query and uses the same object as the base query data, so base fluent
        /// calls and WithParser change one shared instance.
        /// </summary>
        protected ReturningExecutorBase()
        {
            QueryReturningData = new Query<R>();

            // This must follow the line above; the base class methods would otherwise hit a null
            // QueryData.
            QueryData = QueryReturningData;
        }

        protected Query<R> QueryReturningData { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public T WithParser(ResultParser<R> parser)
        {
            // The parser is stored on the typed query that the base class also writes to.
            QueryReturningData.Parser = parser;
            return (T)this;
        }
    }
}
