/*
 * Holds a template-import request's file, case Guid and workspace number, and renders them as one
 * header line plus one tab-indented labelled line per field.
 */
using System;
using System.Text;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record ImportTemplateFromFileRequest
{
    public string File { get; init; }
    public Guid   IxvaroCaseId   { get; init; }
    public int    RelativityWorkspaceId  { get; init; }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("ImportTemplateFromFileRequest");
        // Quotes show the value's bounds; a null File concatenates as empty, so it prints as ''.
        sb.AppendLine("\tFile: '" + File + "'");
        sb.AppendLine("\tIxvaroCaseId: {" + IxvaroCaseId.ToString() + "}");
        sb.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");
        return sb.ToString();
    }
}
