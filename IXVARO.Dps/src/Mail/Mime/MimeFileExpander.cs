using System.IO;
using System;
using System.Linq;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.Dps.Mail.Mime;
using IXVARO.FileIdentification;
using Aspose.Email;

namespace IXVARO.Dps.Mail.Mime
{
    /// <summary>
    /// A FileExpander for expanding MIME messages into a format that PstUtil can parse.
    /// </summary>
    public class MimeFileExpander : EmailFileExpanderBase
    {
        internal static string ParseErrorMessage = "Failed to convert buffer to MIME message";

        static MimeFileExpander()
        {
            using (Stream license = Util.GetAsposeLicenseStream())
            {
                new Aspose.Email.License().SetLicense(license);
            }
        }

        /// <summary>
        /// No argument constructor. Has a null parent.
        /// </summary>
        public MimeFileExpander()
            : this(null) { }
        
        /// <summary>
        /// Constructor with a parent. Always have this constructor to insure proper tree traversal.
        /// </summary>
        /// <param name="parent">Parent file expander.</param>
        public MimeFileExpander(ExpanderBase parent)
            : base(parent)
        {
        }
        /// <summary>
        /// Gets the <see cref="Expanders "/> enum value representing this instance if it. Always set this property to the
        /// appropriate value so that other classes may refer to this FileExpander.
        /// </summary>
        /// <returns><see cref="Expanders"/>. In this case it returns <c>Expanders.MimeMessageExpander</c></returns>
        public override Expanders ExpanderType
        {
            get { return Expanders.MimeMessageExpander; }
        }

        /// <summary>
        /// Expands a buffer.
        /// </summary>
        /// <param name="parent">The parent <see cref="DpsDocument"/>.</param>
        /// <param name="parentBuffer">The data of the parental <see cref="DpsDocument"/> to expand in byte array form.</param>
        public override void ExpandAll(DpsDocument parent, byte[] parentBuffer)
        {
            // A global option picks the library, and both paths produce the same expansion.
            if (PstExpanderOptions.PstIngestionTool == PstIngestionTools.Aspose)
            {
                ExpandAllUsingAspose(parent, parentBuffer);
            }
            else
            {
                ExpandAllUsingIndependentSoft(parent, parentBuffer);
            }
        }

        /// <summary>
        /// Extracts an individual item that is linked as if it is loose on the system.
        /// NOTE: NEVER allow one <c>DpsDocument</c> to expand another in this manner. This breaks overall Document expansion/extraction and
        /// cause inconsistent results.
        /// </summary>
        /// <param name="filename">The filename of the file you wish to extract. This doesn't have to be the real filename, just something to determine type.</param>
        /// <param name="buffer">The byte array buffer to extract.</param>
        /// <param name="navigator">The containing <see cref="UriNavigator"/> for this extraction.</param>
        public override void ExtractFile(string filename, byte[] buffer, UriNavigator navigator)
        {
            // Returns quietly when the run has been cancelled.
            if (Cancelled)
            {
                return;
            }
            if (PstExpanderOptions.PstIngestionTool == PstIngestionTools.Aspose)
            {
                ExtractFile(AsposeMime.ToMapiMessage(filename, buffer), navigator);
            }
            else
            {
                ExtractFile(ISoftMime.ToIndependentSoftMessage(filename, buffer), navigator);
            }
        }
        
        internal void ExpandAll(DpsDocument parent, Aspose.Email.Mapi.MapiMessage msg)
        {
            // The parent must be a DpsEmail for message expansion. A null return means promotion
            // failed and an exception has already been recorded.
            parent = PromoteParent(parent);
            if (parent == null)
            {
                return;
            }
            ExpandAllFromMessage(parent as DpsEmail, this, msg);
        }

        internal void ExpandAll(DpsDocument parent, Independentsoft.Msg.Message msg)
        {
            parent = PromoteParent(parent);
            if (parent == null)
            {
                return;
            }
            ExpandAllFromMessage(parent as DpsEmail, this, msg);
        }

        void ExpandAllUsingAspose(DpsDocument parent, byte[] parentBuffer)
        {
            Aspose.Email.Mapi.MapiMessage msg;
                try
                {
                     // A parse failure is recorded on the parent, not thrown, so the rest of the
                     // expansion carries on.
                     msg = AsposeMime.ToMapiMessage(parent.WorkingFile, parentBuffer);
                }
                catch (Exception ex)
                {
                    parent.Exceptions.Add(new ParseException(FileCategory.Unknown, SubProcessFlags.Expand, ParseErrorMessage, ex));
                    return;
                }
            
            ExpandAll(parent, msg);
            // Depth 0 appears to be a top-level document, which is not written to disk here. Child
            // messages get native copies only when the option is on.
            if (parent.Depth != 0 &&
                ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk)
            {
                SaveMessageAsBytesToDisk(parentBuffer, parent);
                // The path is copied onto the last expanded item with the same FullPath. Last
                // throws if no such item exists.
                ExpandedItems.Last(e => e.FullPath == parent.FullPath).ExtractedNativeFilePath = parent.ExtractedNativeFilePath;
            }
        }

        void ExpandAllUsingIndependentSoft(DpsDocument parent, byte[] parentBuffer)
        {
            Independentsoft.Msg.Message msg;
                try
                {
                    msg = ISoftMime.ToIndependentSoftMessage(parent.WorkingFile, parentBuffer);
                }
                catch (Exception ex)
                {
                    parent.Exceptions.Add(new ParseException(FileCategory.Unknown, SubProcessFlags.Expand, ParseErrorMessage, ex));
                    return;
                }
            
                ExpandAll(parent, msg);
                if (parent.Depth != 0 &&
                    ExtractDuringAnalysisOptions.ExtractNativeFilesToDisk)
                {
                    SaveMessageAsBytesToDisk(parentBuffer, parent);
                    ExpandedItems.Last(e => e.FullPath == parent.FullPath).ExtractedNativeFilePath = parent.ExtractedNativeFilePath;
                }
        }
        
        /// <summary>
        /// Replaces a non-email parent with a new email built from the same file. If the parent is
        /// nested and items have been expanded, the new email also replaces the last expanded item,
        /// so the list points at the promoted object.
        /// </summary>
        DpsDocument PromoteParent(DpsDocument parent)
        {
            try
            {
                if (!(parent is DpsEmail))
                {
                    parent = parent.NewEmailFromFile();
                    if (parent.Depth > 0 && ExpandedItems.Count > 0)
                    {
                        ExpandedItems[ExpandedItems.Count - 1] = parent;
                    }
                }
            }
            catch (Exception ex)
            {
                // If parent is null, this line throws a NullReferenceException from inside the
                // catch block.
                parent.Exceptions.Add(new ParseException(FileCategory.Unknown, SubProcessFlags.Expand, ParseErrorMessage, ex));
                return null;
            }
            return parent;
        }
    }
}
