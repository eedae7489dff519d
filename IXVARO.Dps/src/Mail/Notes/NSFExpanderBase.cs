/*
 * Shared helpers for Notes expanders: deciding between DXL and API attachment extraction,
 * shortening a known extraction error and accepting only true file attachments among embedded
 * objects.
 */
using System;
using Domino;


namespace IXVARO.Dps.Mail.Notes
{
    public abstract class NsfExpanderBase : ExpanderBase
    {
        private const string ObjectStoreDisabledError = "Notes error: The object store database is disabled.";

        public NsfExpanderBase(ExpanderBase parentExpander) : base(parentExpander) { }

        /// <summary>
        /// Determines if DXL can be used to extract attachments, instead of the API.
        /// </summary>
        public bool CanUseDxlForAttachments(NoteWrapper nw)
        {
            // The API-only option wins even when the note has DXL attachment nodes.
            if (NsfExpanderOptions.AlwaysUseApiAttachmentExtraction == true) { return false; }
            return nw.AttachmentNodes.Count > 0;
        }

        public string NormalizeExtractFileError(string message)
        {
            // Any message starting with the disabled object-store text is cut back to that fixed
            // text, dropping whatever follows.
            if (message.StartsWith(ObjectStoreDisabledError)) { return ObjectStoreDisabledError; }
            return message;
        }

        public bool IsValidAttachment(Domino.IEmbeddedObject att)
        {
            return att != null && att.type == Domino.EMBED_TYPE.EMBED_ATTACHMENT;
        }



    }
}
