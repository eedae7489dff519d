/*
 * Describes one import source with its identity, owning import set and custodian, input, type, and
 * processing states held as typed enum values. Only Name and UfdrPhoneNumbers can be set through
 * this interface.
 */
using EdaIntegrationContract.Process;

namespace EdaIntegrationContract.Import
{
    public interface ISource : IEdaIntegrationEntity
    {
        AnalysisStates AnalysisState { get; }
        int CustodianId { get; }
        string Description { get; }
        int Id { get; }
        int ImportSetId { get; }
        string Input { get; }
        InventoryStates InventoryState { get; }
        bool IsUfdr { get; }
        string Name { get; set; }
        SourceStates SourceState { get; }
        /// <summary>
        /// Type is one of SourceType's two members, Folder or Files.
        /// </summary>
        SourceType Type { get; }
        string UfdrPhoneNumbers { get; set;  }
    }
}
