/*
 * Wraps a request id, file ids grouped by file type key and a report path, all fixed at
 * construction; ToApi casts the Guid to JobDefinitionId and passes the dictionary and path
 * unchanged.
 */
using System;
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Api.DataWrangling.Requests;

public class SourceSelectionReportRequest
{
    public SourceSelectionReportRequest(Guid requestId, IDictionary<string, IList<int>> fileIdsByFiletype, string reportPath)
    {
        RequestId = requestId;
        FileIdsByFiletype = fileIdsByFiletype;
        ReportPath = reportPath;
    }

    public IDictionary<string, IList<int>> FileIdsByFiletype { get; }
    public string ReportPath { get; }
    public Guid   RequestId  { get; }

    public SourceSelectionReportConfiguration ToApi() => 
        new((JobDefinitionId)RequestId, FileIdsByFiletype, ReportPath);
}
