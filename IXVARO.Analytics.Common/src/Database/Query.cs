namespace IXVARO.Analytics.Common.Database
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Represents a SQL Query.
    /// </summary>
    /// <typeparam name="T">The return type for the query.</typeparam>
    public class Query<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Query{T}"/> class.
        /// </summary>
        public Query()
        {
            // Text is the default command type; set StoredProcedure explicitly when calling a
            // procedure by name.
            this.CommandType = CommandType.Text;
        }

        /// <summary>
        /// Gets or sets the text of the SQL query.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the transformer that converts the results of the query
        /// to the apporpriate object.
        /// </summary>
        public ResultParser<T> Transformer { get; set; }

        /// <summary>
        /// Gets or sets the command type to execute.
        /// </summary>
        public CommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the list of parameters to send along with the query.
        /// </summary>
        public IList<SqlParameter> Parameters { get; set; }
    }
}
