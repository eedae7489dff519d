/*
 * Holds one attachment's position, name and attached file name, all set by the constructor. The
 * embedded-hash flag and hash value stay false and null until assigned.
 */
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    internal class AttachmentInfo
    {
        internal int Position { get; set; }
        internal string Name { get; set; }
        internal string AttachedFileName { get; set; }
        /// <summary>
        /// The constructor does not set this, so it reads false until a caller assigns it.
        /// </summary>
        internal bool EmbeddedHashRequired { get; set; }
        internal string EmbeddedMsgHash { get; set; }

        internal AttachmentInfo(int position, string name, string attachedFileName)
        {
            Position = position;
            Name = name;
            AttachedFileName = attachedFileName;
        }
    }
}
