/*
 * Collects source selection and custodian options from a caller and supplies defaults for any the
 * caller omits, and ToApi copies every property into a domain source retrieval configuration with
 * no validation or conversion.
 */
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.Configs;

namespace DiscoveryPortal.Api.DataWrangling.Requests;

public class RetrieveSourcesRequest
{
    public bool AssignCustodians       { get; init; } = false;
    public bool AssignSingleCustodian  { get; init; } = false;
    /// <summary>
    /// Unsigned, so a negative length can't be supplied, and when the caller omits it the request
    /// carries 49 into the configuration.
    /// </summary>
    public uint CustodianMaxNameLength { get; init; } = 49;

    public uint       EnhancedFileIdentificationThreads { get; init; } = 0;
    public uint       FileIdOffset                      { get; init; } = 0;
    public string     ExistingCustodian                 { get; init; } = string.Empty;
    
    public IList<string> SelectedSourcesPaths { get; init; } = new List<string>();
    /// <summary>
    /// With no initializer this is false when left out, the same result as the two custodian flags
    /// above.
    /// </summary>
    public bool          UseEnhancedIdentification { get; init; }

    public RetrieveSourcesConfiguration ToApi() =>
        new()
        {
            SelectedSourcesPaths   = SelectedSourcesPaths, 
            AssignCustodians                  = AssignCustodians, 
            AssignSingleCustodian             = AssignSingleCustodian,
            ExistingCustodian                 = ExistingCustodian, 
            UseEnhancedIdentification         = UseEnhancedIdentification,
            EnhancedFileIdentificationThreads = EnhancedFileIdentificationThreads,
            CustodianMaxNameLength            = CustodianMaxNameLength, 
            FileIdOffset                      = FileIdOffset
        };
}
