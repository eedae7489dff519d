/*
 * Describes one job error with an optional identifier and message, plus a row number.
 */
namespace DiscoveryPortal.Domain.Jobs;

public sealed record JobDocumentError {
    public string? Identifier {
        get;
        init;
    }

    public string? Message {
        get;
        init;
    }

    public long RowNumber {
        get;
        init;
    }
}
