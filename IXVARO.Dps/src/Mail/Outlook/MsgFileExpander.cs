/*
 * Expands a single Outlook MSG file into the email document tree, using the same setting that
 * picks the PST ingestion tool to choose between Aspose and Independentsoft. Each path loads the
 * message from the working file or buffer, turns a non-email parent into an email document and
 * hands the message to ExpandAllFromMessage. Nested messages may then be saved to disk.
 * ExtractFile follows the same tool choice to load the message before delegating to the inherited
 * extraction.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;
using Independentsoft.Msg;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IXVARO.Dps.Mail.Outlook
{
    public class MsgFileExpander : EmailFileExpanderBase
    {
        public MsgFileExpander() { }
        public MsgFileExpander(ExpanderBase parentLister) : base(parentLister)
        {
        }

        public override Expanders ExpanderType => Expanders.MsgExpander;

        /// <summary>
        /// When the MSG cannot be parsed, both branches record a ParseException on the parent
        /// instead of throwing.
        /// </summary>
        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            // Use the same parsing tool as configured for PST ingestion
            if (PstExpanderOptions.PstIngestionTool == PstIngestionTools.IndependentSoft)
            {
                ExpandAllUsingIndependentSoft(parent, parentBuffer);
            }
            else
            {
                ExpandAllUsingAspose(parent, parentBuffer);
            }
        }

        private void ExpandAllUsingAspose(DpsDocument parent, byte[] parentBuffer)
        {
            MapiMessage msg = default;
            // Stays null for plain messages. It is set only for encrypted or signed messages, so
            // that the email's MessageClass can be overridden later.
            string messageClass = null;
            try
            {
                using (Stream stream = parent.WorkingFile.OpenRead(parentBuffer))
                {
                    MsgLoadOptions options = new MsgLoadOptions
                    {
                        PreserveEmbeddedMessageFormat = true,
                        RemoveSignature = false,
                        PreserveRtfContent = true
                    };
                    try
                    {
                        msg = MapiMessage.Load(stream, options);
                        if (msg.IsEncrypted || msg.IsSigned)
                        {
                            // This is assigned before RemoveSignature runs. If stripping the
                            // signature throws and the retry reloads the message, the S/MIME class
                            // is still applied to the email.
                            messageClass = msg.IsEncrypted ? "IPM.NOTE.SMIME" : "IPM.NOTE.SMIME.SIGNED";
                            // Strip the signature so that any embedded content can be reached.
                            msg = msg.RemoveSignature();
                        }
                    }
                    catch (Exception)
                    {
                        // If we had an exception above, we will go on to load the msg ignoring the encryption.
                        options = new MsgLoadOptions
                        {
                            PreserveEmbeddedMessageFormat = true,
                            PreserveRtfContent = true
                        };
                        // The retry reuses the same stream after rewinding it.
                        stream.Position = 0;
                        // A failure here is not caught locally. It falls to the outer catch, which
                        // records a ParseException on the parent and ends expansion.
                        msg = MapiMessage.Load(stream, options);
                    }
                }
                if (!(parent is DpsEmail))
                {
                    // Replaces a generic document with an email document. For nested items, the
                    // last entry of ExpandedItems is overwritten with the new object.
                    parent = parent.NewEmailFromFile();

                    if (parent.Depth > 0 && this.ExpandedItems.Count > 0)
                    {
                        this.ExpandedItems[this.ExpandedItems.Count - 1] = parent;
                    }
                }

                if (!string.IsNullOrEmpty(messageClass))
                {
                    ((DpsEmail)parent).MessageClass = messageClass;
                }
            }
            catch (Exception ex)
            {
                parent.Exceptions.Add(new ParseException(IXVARO.FileIdentification.FileCategory.MailFileMsg, SubProcessFlags.Expand, "Failed to convert buffer to Msg", ex));
                return;
            }
            ExpandAllFromMessage((DpsEmail)parent, this, msg);

            // Only nested messages are written out, and only when native extraction to disk is
            // enabled.
            if (parent.Depth == 0 || !ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) return;
            SaveMessageAsBytesToDisk(parentBuffer, parent);
            
            // Copies the path set by SaveMessageAsBytesToDisk onto the most recent listed item
            // with the same FullPath, which need not be the same object as parent.
            ExpandedItems.Last(e => e.FullPath == parent.FullPath).ExtractedNativeFilePath = parent.ExtractedNativeFilePath;
        }

        private void ExpandAllUsingIndependentSoft(DpsDocument parent, byte[] parentBuffer)
        {
            Message msg;
            try
            {
                using (Stream inputStream = parent.WorkingFile.OpenRead(parentBuffer))
                {
                    msg = new Message(inputStream);
                    // This must run while the stream is still open, because the fallback rereads
                    // the same stream from the start.
                    ValidateHtmlBodyField(msg, inputStream);
                }
                if (!(parent is DpsEmail))
                {
                    parent = parent.NewEmailFromFile();

                    if (parent.Depth > 0 && this.ExpandedItems.Count > 0)
                    {
                        this.ExpandedItems[this.ExpandedItems.Count - 1] = parent;
                    }
                }
            }
            catch (Exception ex)
            {
                parent.Exceptions.Add(new ParseException(IXVARO.FileIdentification.FileCategory.MailFileMsg, SubProcessFlags.Expand, "Failed to convert buffer to Msg", ex));
                return;
            }
            ExpandAllFromMessage((DpsEmail)parent, this, msg);

            if (parent.Depth == 0 || !ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk) return;
            SaveMessageAsBytesToDisk(parentBuffer, parent);

            ExpandedItems.Last(e => e.FullPath == parent.FullPath).ExtractedNativeFilePath = parent.ExtractedNativeFilePath;
        }

        /// <summary>
        /// Reads BodyHtml only to see whether the Independentsoft reader throws ArgumentException.
        /// Other exception types propagate to the caller's catch, which records a ParseException.
        /// </summary>
        private static void ValidateHtmlBodyField(Message msg, Stream inputStream)
        {
            try
            {
                var x = msg.BodyHtml;
            }
            // Independentsoft had a bug in reading the BodyHtml field. For cases in which it failed,
            // we use aspose (which read the correct HTML value in our attemps), and then write the HTML
            // into the 'msg', so the behavior will be the same as in the past (reading 'BodyHtml' field).
            catch (ArgumentException)
            {
                // Any failure of the Aspose fallback is swallowed, and msg is left without a
                // repaired HTML body.
                try
                {
                    inputStream.Position = 0;
                    var apMsg = MapiMessage.Load(inputStream);
                    if (!string.IsNullOrEmpty(apMsg.BodyHtml))
                    {
                        msg.BodyHtml = Encoding.UTF8.GetBytes(apMsg.BodyHtml);
                    }
                }
                catch
                { }
            }
        }

        public override void ExtractFile(string filename, byte[] buffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            if (PstExpanderOptions.PstIngestionTool == PstIngestionTools.IndependentSoft)
            {
                ExtractFileUsingIndependentSoft(filename, buffer, navigator);
            }
            else
            {
                ExtractFileUsingAspose(filename, buffer, navigator);
            }
        }

        private void ExtractFileUsingAspose(string filename, byte[] buffer, UriNavigator navigator)
        {
            MapiMessage msg;
            // The stream is closed before extraction, so the overload called next works only on
            // the loaded message object.
            using (Stream fileStream = filename.OpenRead(buffer))
            {
                msg = MapiMessage.Load(fileStream);
            }
            ExtractFile(msg, navigator);
        }

        private void ExtractFileUsingIndependentSoft(string filename, byte[] buffer, UriNavigator navigator)
        {
            Message msg;
            using (Stream fileStream = filename.OpenRead(buffer))
            {
                msg = new Message(fileStream);
            }
            ExtractFile(msg, navigator);
        }
    }
}
