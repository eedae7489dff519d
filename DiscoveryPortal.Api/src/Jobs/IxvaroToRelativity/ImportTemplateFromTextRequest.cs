using System;
using System.Text;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record ImportTemplateFromTextRequest
{
    public Guid   IxvaroCaseId   { get; init; }
    public int    RelativityWorkspaceId  { get; init; }
    public string Text   { get; init; }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("ImportTemplateFromTextRequest");
        // IxvaroCaseId is wrapped in braces by hand because Guid.ToString() with no format gives the
        // bare hyphenated form.
        sb.AppendLine("\tIxvaroCaseId: {" + IxvaroCaseId.ToString() + "}");
        sb.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");
        // The whole pasted Text goes into this output with no trimming, so the result grows with
        // the template size.
        sb.AppendLine("\tText: '" + Text + "'");
        return sb.ToString();
    }
}
