/*
 * Holds the request bodies for creating a field-mapping template and for exporting one as a
 * download, plus a response that reports only success. Both requests render themselves as an
 * indented text tree. The tree nests the configuration's own multi-line text under the request
 * header and lists each mapped source-to-target pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Results;
using DiscoveryPortal.Jobs.IxvaroToRelativity;

namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record CreateFieldMappingTemplateRequest
{
    public required string File { get; init; }
    public required Guid IxvaroCaseId { get; init; }
    public required IxvaroRelativityConfiguration IxvaroRelativityConfiguration { get; init; }
    /// <summary>
    /// Unlike the other members this property has a setter, so it can be replaced after
    /// construction, including with null, which ToString guards against.
    /// </summary>
    public required IReadOnlyCollection<FieldIdMapping<string, int>> MappedFields { get; set; } = null!;
    public required int RelativityWorkspaceId { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new StringBuilder();

        sb.AppendLine( $@"{nameof( CreateFieldMappingTemplateRequest )}:" );


        sb.AppendLine( $@"    +- File: '{File}'" );
        // The doubled braces are escapes, so the Guid is printed wrapped in literal braces.
        sb.AppendLine( $@"    +- IxvaroCaseId: {{{IxvaroCaseId}}}" );
        // Splits the configuration's text on Environment.NewLine, drops empty lines and indents
        // each remaining line four spaces so it nests under this header. For example, the lines
        // 'A', blank, 'B' become '    A' and '    B'.
        foreach ( var line in IxvaroRelativityConfiguration.ToString().Split( [ Environment.NewLine ], StringSplitOptions.RemoveEmptyEntries ) )
        {
            sb.AppendLine( $@"    {line}" );
        }

        sb.Append( $@"    +- {nameof( MappedFields )}:" );
        // The null-conditional call compared with true treats a null collection the same as an
        // empty one.
        if ( MappedFields?.Any() == true )
        {
            sb.AppendLine();
            foreach ( var field in MappedFields )
            {
                sb.AppendLine( $@"        +- Source: '{field.Source}'; Target: {field.Target}" );
            }
        }
        else
        {
            sb.AppendLine( " <none>" );
        }

        sb.AppendLine( $@"    +- {nameof( RelativityWorkspaceId )}: {RelativityWorkspaceId}" );

        return sb.ToString();
    }
}

public sealed record ExportTemplateToDownloadRequest
{
    public required Guid IxvaroCaseId { get; init; }
    public required IxvaroRelativityConfiguration IxvaroRelativityConfiguration { get; init; }
    public required IReadOnlyCollection<FieldIdMapping<string, int>> MappedFields { get; set; } = null!;
    public required int RelativityWorkspaceId { get; init; }


    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new StringBuilder();

        // Produces the same layout as the create request, minus the File line.
        sb.AppendLine( $@"{nameof( ExportTemplateToDownloadRequest )}:" );


        sb.AppendLine( $@"    +- IxvaroCaseId: {{{IxvaroCaseId}}}" );
        foreach ( var line in IxvaroRelativityConfiguration.ToString().Split( [ Environment.NewLine ], StringSplitOptions.RemoveEmptyEntries ) )
        {
            sb.AppendLine( $@"    {line}" );
        }

        sb.Append( $@"    +- {nameof( MappedFields )}:" );
        if ( MappedFields?.Any() == true )
        {
            sb.AppendLine();
            foreach ( var field in MappedFields )
            {
                sb.AppendLine( $@"        +- Source: '{field.Source}'; Target: {field.Target}" );
            }
        }
        else
        {
            sb.AppendLine( " <none>" );
        }

        sb.AppendLine( $@"    +- {nameof( RelativityWorkspaceId )}: {RelativityWorkspaceId}" );

        return sb.ToString();
    }
}

/// <summary>
/// Carries only a success flag.
/// </summary>
public sealed record CreateFieldMappingTemplateRequestResponse
{
    public required bool Success { get; init; }
}
