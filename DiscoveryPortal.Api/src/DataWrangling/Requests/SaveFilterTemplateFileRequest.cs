/*
 * Holds filter template save options that are set once through the constructor, since every
 * property is get-only, and ToApi forwards them positionally to the domain configuration
 * constructor.
 */
using System;
using System.Collections.Generic;

using DiscoveryPortal.Domain.DataWrangling.Configs;

namespace DiscoveryPortal.Api.DataWrangling.Requests;

public class SaveFilterTemplateFileRequest
{
    public DateTime?      EndDate            { get; }
    public string         FilePath           { get; }
    public IList<string>  FiletypesToExclude { get; }
    public bool           Overwrite          { get; }
    public DateTime?      StartDate          { get; }

    public SaveFilterTemplateFileRequest( IList<string> filetypesToExclude, string filePath, bool overwrite,
                                          DateTime?     startDate = null,   DateTime? endDate = null )
    {
        FiletypesToExclude = filetypesToExclude;
        FilePath = filePath;
        Overwrite = overwrite;
        StartDate = startDate;
        EndDate = endDate;
    }

    /// <summary>
    /// Arguments go in the order exclusions, path, overwrite, start, end, which differs from the
    /// property declaration order and must match the configuration constructor's parameters.
    /// </summary>
    public SaveFilterTemplateFileConfiguration ToApi() =>
        new(FiletypesToExclude, FilePath, Overwrite, StartDate, EndDate);
}
