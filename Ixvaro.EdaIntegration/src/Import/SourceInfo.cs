/*
 * Reads one source row from a data reader into a flat, read-only view that adds the custodian and
 * import set names and keeps the states and the type as strings instead of enums.
 */
using System.Data.Common;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;
using EdaIntegrationContract.Statistics;

namespace Ixvaro.EdaIntegration.Import
{
    public class SourceInfo : ISourceInfo
    {
        public SourceInfo(DbDataReader reader)
        {
            // Each column is read by name and cast directly, so a missing column throws, and a
            // DBNull value makes the cast throw InvalidCastException.
            AnalysisState = (string)reader["AnalysisState"];
            CustodianId = (int)reader["CustodianId"];
            CustodianName = (string)reader["CustodianName"];
            Description = (string)reader["Description"];
            Id = (int)reader["Id"];
            ImportSetId = (int)reader["ImportSetId"];
            ImportSetName = (string)reader["ImportSetName"];
            Input = (string)reader["Input"];
            InventoryState = (string)reader["InventoryState"];
            Name = (string)reader["Name"];
            SourceState = (string)reader["SourceState"];
            Type = (string)reader["Type"];
            UfdrPhoneNumbers= (string)reader["UfdrPhoneNumbers"];
        }

        public string AnalysisState { get; }


        public int CustodianId { get; }

        public string CustodianName { get; }

        public string Description { get; }

        public int Id { get; internal set; }

        public int ImportSetId { get; }

        public string ImportSetName { get; }

        public string Input { get; }

        public string InventoryState { get; }

        public string Name { get; set; }

        public string SourceState { get; }

        /// <summary>
        /// The constructor does not set this; it stays null until a caller assigns it.
        /// </summary>
        public ISourceStatistics SourceStatistics { get; set; }

        public string Type { get; }

        public string UfdrPhoneNumbers { get; }
    }
}
