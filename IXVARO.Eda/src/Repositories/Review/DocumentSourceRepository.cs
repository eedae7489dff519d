/*
 * Stores and reads which document sources belong to a review, using stored procedures in the
 * review schema and a view for the source names. Each method opens and disposes its own connection
 * from the base class's GetConnection, so calls share no state and may run in any order. Lists of
 * ids travel as IntList table-valued parameters built by CreateIdList.
 */
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using Dapper;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Review
{
    internal class DocumentSourceRepository : RepositoryQueryBase, IDocumentSourceRepository, ICaseRepository
    {
        public DocumentSourceRepository(IEdaCase edaCase) : base(ConnectionConfig.FromCase(edaCase))
        {
        }

        /// <summary>
        /// Inserts all given source ids in one stored procedure call. The enum is sent as its
        /// numeric value, and an empty id sequence still makes the call with an empty table.
        /// </summary>
        public void Create(int reviewId, DocumentSourceTypes documentSourceType,
            IEnumerable<int> documentSourceIds)
        {
            var documentSourceIdList = documentSourceIds.CreateIdList();

            var parameters = new
            {
                ReviewId = reviewId,
                DocumentSourceTypeId = documentSourceType,
                DocumentSourceIds = documentSourceIdList
            };

            ExecuteStoredProcedure("[review].[DocumentSources_Insert]", parameters);
        }

        /// <summary>
        /// Removes every document source of the review in one call, whatever its type.
        /// </summary>
        public void DeleteAll(int reviewId)
        {
            var parameters = new
            {
                ReviewId = reviewId
            };

            ExecuteStoredProcedure("[review].[DocumentSources_Delete]", parameters);
        }

        /// <summary>
        /// Dapper buffers query results by default, so the ids are already read before the
        /// connection is disposed.
        /// </summary>
        public IEnumerable<int> GetAll(int reviewId)
        {
            using (var connection = GetConnection())
            {
                return connection.Query<int>("[review].[DocumentSources_Select]", new {ReviewId = reviewId},
                    commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// An inner join with the id table means reviews that have no rows in the view are left
        /// out, and a review id given twice returns its rows twice.
        /// </summary>
        public ICollection<DocumentSourceInfoObject> GetDocumentSourceInfos(IEnumerable<int> reviewIds)
        {
            const string sqlstatement =
                @"SELECT * FROM [review].[ReviewDocumentSourceNames_View] JOIN @ReviewIds reviews ON ReviewDocumentSourceNames_View.ReviewId = reviews.[Value]";

            var parameters = new
            {
                ReviewIds = reviewIds.CreateIdList()
            };

            using (var connection = GetConnection())
            {
                return connection.Query<DocumentSourceInfoObject>(sqlstatement,
                    parameters).ToList();
            }
        }

        /// <summary>
        /// Factory that hides the concrete type behind the interface.
        /// </summary>
        public static IDocumentSourceRepository NewRepository(IEdaCase edaCase)
        {
            return new DocumentSourceRepository(edaCase);
        }

        #region private methods

        /// <summary>
        /// Shared helper for the write methods; it passes no transaction or timeout, so each
        /// procedure runs on its own.
        /// </summary>
        private void ExecuteStoredProcedure(string procedureName, object parameters)
        {
            using (var connection = GetConnection())
            {
                connection.Execute(procedureName, parameters, null, null, CommandType.StoredProcedure);
            }
        }

        #endregion
    }
}
