namespace VELMELIA.GenUtils.Sql
{
    using System.Data.Common;

    /// <summary>
    /// Encapsulates a query string and assocated SQL Parameters.
    /// </summary>
    /// <typeparam name="T">The resulting item type.</typeparam>
    public sealed class Query<T> : Query
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Query{T}" /> class.
        /// </summary>
        public Query()
        {
            // Default Constructor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Query{T}" /> class.
        /// </summary>
        /// <param name="text">The query text.</param>
        public Query(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Gets or sets the <see cref="ResultParser{T}" />.
        /// </summary>
        /// <value>
        /// The <see cref="ResultParser{T}" />.
        /// </value>
        public ResultParser<T> Parser { get; set; }

        /// <summary>
        /// Adds a parameter to the query.
        /// </summary>
        /// <param name="newParameter">The new parameter.</param>
        /// <returns>This <see cref="Query{T}" />.</returns>
        public Query<T> AddParameter(DbParameter newParameter)
        {
            // Returns the same instance so calls can be chained; nothing checks for a null or
            // duplicate parameter, so a duplicate name reaches the command as is.
            this.Parameters.Add(newParameter);
            return this;
        }

        /// <summary>
        /// Adds the parameters to the query.
        /// </summary>
        /// <param name="newParameters">The new parameters.</param>
        /// <returns>This <see cref="Query{T}" />.</returns>
        public Query<T> AddParameters(params DbParameter[] newParameters)
        {
            // Parameters are added in array order; passing no arguments leaves the query
            // unchanged, while a null array throws when enumerated.
            foreach (var p in newParameters)
            {
                this.Parameters.Add(p);
            }

            // Returning this lets AddParameters be mixed with AddParameter in one chain.
            return this;
        }
    }
}
