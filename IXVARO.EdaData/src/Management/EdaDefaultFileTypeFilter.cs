/*
 * One default rule stating whether a file type id is included.
 */
using IXVARO.EdaData;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}, FileTypeId:{FileTypeId} {IncludedDisplay, nq}")]
    public sealed class EdaDefaultFileTypeFilter
    {
        public int FileTypeId { get; init; }

        public int Id { get; init; }

        public bool Include { get; init; }

        /// <summary>
        /// Turns Include into words for the debugger label.
        /// </summary>
        private string IncludedDisplay => Include ? "Included" : "Not Included";
    }
}
