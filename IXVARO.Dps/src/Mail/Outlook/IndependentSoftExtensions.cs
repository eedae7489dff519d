/*
 * Reports facts about Independentsoft MSG objects: which body formats a message carries, and how
 * many bytes an attachment or storage tree holds. The body checks catch any exception the library
 * throws and return false, so a body that cannot be read counts as absent.
 */
using Independentsoft.IO.StructuredStorage;
using Independentsoft.Msg;
using System.Linq;

namespace IXVARO.Dps.Mail.Outlook
{
    internal static class IndependentSoftExtensions
    {
        /// <summary>
        /// Uses the attachment's own Size when it has no data-object storage; otherwise it sums the
        /// whole storage tree.
        /// </summary>
        public static long EmbeddedMessageSize(this Attachment att)
        {
            if (att.DataObjectStorage == null)
            {
                return att.Size;
            }
            else
            {
                return TotalSize(att.DataObjectStorage.DirectoryEntries);
            }
           
        }

        public static bool HasHtml(this Message message)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(message.BodyHtmlText);
            }
            catch
            {
                return false;
            }
        }

        public static bool HasPlainText(this Message message)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(message.Body);
            }
            catch
            {
                return false;
            }
        }

        public static bool HasRtf(this Message message)
        {
            try
            {
                return message.BodyRtf != null && message.BodyRtf.Any();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Recurses into each nested storage and adds the Size of every other entry, so storages
        /// add nothing of their own. For example, streams of 10 and 20 bytes plus a sub-storage
        /// holding one 5-byte stream give 35.
        /// </summary>
        public static long TotalSize(this DirectoryEntryList directories)
        {
            long size = 0;
            foreach (DirectoryEntry de in directories)
            {
                if (de is Storage storage)
                {
                    size += storage.DirectoryEntries.TotalSize();
                }
                else
                {
                    size += de.Size;
                }
            }
            return size;
            
        }

    }
}
