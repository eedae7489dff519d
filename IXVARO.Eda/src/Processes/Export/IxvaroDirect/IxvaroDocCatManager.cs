/*
 * Builds the integer document category of an exported document by combining DocCat flags. The base
 * value is EDOC: archives add ARCHIVE to it, while email replaces it with MAILITEM and
 * communications replace it with INSTANT_MESSAGE. The later checks each OR in their own flags for
 * attachments, encryption, decryption and NIST status.
 */
using System;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroDocCatManager : IIxvaroDocCatManager
    {
        public int GetDocCat(ExportLoadFileDocument exportDoc)
        {
            var docCat = DocCat.EDOC;

            // Archive is tested first, so an archive that is also flagged as email stays EDOC plus
            // ARCHIVE and gets no mail flags.
            if (exportDoc.FileCat.IsArchive())
            {
                docCat |= DocCat.ARCHIVE;
            }
            else if (exportDoc.IsEmail)
            {
                // Email replaces EDOC rather than adding to it; e.g. an item from a .ost Outlook
                // store that has attachments ends as MAILITEM, OST_STORE_ITEM and ATTACHPARENT.
                docCat = DocCat.MAILITEM;

                if (exportDoc.MailStoreCat.IsMimeMailStore())
                {
                    docCat |= DocCat.LOOSE_MAILITEM | DocCat.MBOX;
                }
                else if (exportDoc.MailStoreCat.IsOutlookStore() &&
                         exportDoc.MailStoreFilename.EndsWith(".ost", StringComparison.InvariantCultureIgnoreCase))
                {
                    docCat |= DocCat.OST_STORE_ITEM;
                }
                else if (exportDoc.FileCat.IsLooseEmail())
                {
                    docCat |= DocCat.LOOSE_MAILITEM;
                }
            }
            else if (exportDoc.IsCommunication)
            {
                docCat = DocCat.INSTANT_MESSAGE;
            }

            if (exportDoc.HasAttachments)
            {
                docCat |= DocCat.ATTACHPARENT;
            }

            // Attachment flags are added whatever category was chosen above; EMBEDDED_FILE and
            // ARCHIVEITEM can only be set on attachments.
            if (exportDoc.IsAttachment)
            {
                docCat |= DocCat.ATTACHMENT;
                if (exportDoc.IsCompoundChild)
                {
                    docCat |= DocCat.EMBEDDED_FILE;
                }

                if (exportDoc.IsArchiveItem || exportDoc.ParentCat.IsArchive())
                {
                    docCat |= DocCat.ARCHIVEITEM;
                }
            }

            if (exportDoc.Encrypted)
            {
                docCat |= DocCat.ENCRYPTED;
            }

            if (exportDoc.Decrypted)
            {
                docCat |= DocCat.DECRYPTED;
            }

            if (exportDoc.IsNist)
            {
                docCat |= DocCat.DENIST;
            }

            return (int)docCat;
        }
    }
}
