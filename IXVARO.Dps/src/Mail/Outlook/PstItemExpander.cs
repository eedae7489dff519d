/*
 * Base for expanders of items inside a PST; they take no buffered input and cannot resume at an
 * offset. ProcessFileAttachment runs one attachment through the enabled sub-processes in a fixed
 * order, then expands it further when an expander exists for it.
 */
using VELMELIA.GenUtils.Util;

namespace IXVARO.Dps.Mail.Outlook
{
    public abstract class PstItemExpander : ExtractableNativesExpanderBase
    {
        protected PstItemExpander() : this(null)
        {
        }

        protected PstItemExpander(ExpanderBase parentLister) : base(parentLister)
        {
            this.SupportsBufferedInput = false;
            this.SupportsStartAtOffset = false;
        }

        public override Expanders ExpanderType { get { return Expanders.PstItemExpander; } }

        protected void ProcessFileAttachment(DpsEmail parentDoc, DpsDocument doc, byte[] docBuffer)
        {
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Hash) && HashEmailAttachments) HashDocument(doc, docBuffer);
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Identify)) IdentifyFiletype(doc, docBuffer);
            if (ListingSubProcesses.HasFlag(SubProcessFlags.Meta))
            {
                ExtractMetadata(doc, docBuffer);
                // For an encrypted attachment, metadata is extracted twice: once on the original
                // bytes, where encryption is detected, and again on the decrypted buffer.
                if (doc.IsEncrypted ?? false)
                {
                    Decrypt(doc, ref docBuffer, true);
                    ExtractMetadata(doc, docBuffer);
                }
            }
            else if (IsEncrypted(doc, docBuffer))
            {
                // Note that 'ExtractMetadata' if it's applicable would have done this and more.
                Decrypt(doc, ref docBuffer, true);
            }

            // delay writing to cache after metadata/decrypt has completed
            StageContainerForCaching(doc, docBuffer);

            if (ListingSubProcesses.HasFlag(SubProcessFlags.Content) && IsEligibleForContentExtraction(doc, docBuffer)) ExtractContent(doc, docBuffer, false);

            if (IsExpandable(doc, null))
            {
                var subExpander = CreateSubExpander(doc, null);

                // A sub-expander that cannot take buffered input gets the bytes through PutBuffer
                // instead, and null is passed in place of the buffer.
                if (!subExpander.SupportsBufferedInput && docBuffer != null)
                {
                    PutBuffer(doc, docBuffer);
                    docBuffer = null;
                }
                subExpander.ExpandAll(doc, docBuffer);
                GCHelper.DisposeIfDisposable(subExpander);
            }
        }

    }
}
