/*
 * Holds a document id, two path strings and a chain flag, with no behavior of its own.
 */
using System.IO.Compression;
using LANROZO.CommunicatorContract;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Processes.Export
{
    public class IxvaroDocInfo
    {
        public int DocId { get; set; }
        public string EdFolderPath { get; set; }
        public string RecordPath { get; set; }
        public bool FileInChain { get; set; }
    }
}
