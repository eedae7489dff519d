/*
 * Describes one PST output job: the input file, the output location and name, the output type and
 * the selected folders. It also carries settable flags that mark the job as filtered, duplicate or
 * truncated.
 */
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;

using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.Options
{
    public interface IOutputOptions
    {
        string BaseOutputPath { get; }

        string DestinationMailboxName { get; set; }

        string Extension { get; }

        bool Filtered { set; get; }

        PstWranglingOutputTypes OutputType { get; }

        string InputFilePath { get; }

        bool IsDuplicate { set; get; }

        bool IsTruncated { set; get; }

        string OutputFileName { get; set; }

        string OutputFilePath { get; }

        string OutputFileNameWithExtension { get; }

        IList<IPstFolder> SelectedFolders { get; }
    }
}
