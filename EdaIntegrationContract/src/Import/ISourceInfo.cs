/*
 * Gives a display-oriented view of a source: states and type appear as strings rather than the
 * enums ISource uses, custodian and import set also appear by name, and the source's statistics
 * are attached through a settable property.
 */
using EdaIntegrationContract.Statistics;

namespace EdaIntegrationContract.Import
{
    public interface ISourceInfo : IEdaIntegrationUniqueEntity
    {
        string AnalysisState { get; }
        int CustodianId { get; }
        string CustodianName { get; }
        string Description { get; }
        int Id { get; }
        int ImportSetId { get; }
        string ImportSetName { get; }
        string Input { get; }
        string InventoryState { get; }
        string Name { get; set; }
        string SourceState { get; }
        ISourceStatistics SourceStatistics { get; set; }
        string Type { get; }
        /// <summary>
        /// Unlike ISource, UfdrPhoneNumbers has no setter here.
        /// </summary>
        string UfdrPhoneNumbers { get; }
    }
}
