using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Data
{
    /// <summary>
    ///     Base class for all data managers.
    /// </summary>
    public abstract class DataManagerBase : RepositoryQueryBase
    {
        protected readonly QueryExecutor Qex;

        /// <summary>
        /// FromCase tolerates a null case, but the line that reads UnderlyingDb does not, so
        /// edaCase must not be null.
        /// </summary>
        protected DataManagerBase(IEdaCase edaCase)
            : base(ConnectionConfig.FromCase(edaCase))
        {
            EdaCase = edaCase;
            Qex = QueryStart.WithDatabase(edaCase.UnderlyingDb);
        }

        public IEdaCase EdaCase { get; }
    }
}
