/*
 * Carries one message's body in text, HTML and RTF forms, with its embedded images and header
 * metadata, as the input to the HTML and MHTML conversion. A new instance starts with empty text
 * and HTML bodies and an empty image list, so converters can read them without null checks.
 * EmbeddedImage keeps ShortContentId in step with ContentId by deriving it on every set.
 */
using IXVARO.Dps.Mail.Meta;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.Dps.Mail
{
    public class MessageContent
    {
        public bool MustUseNativeFormat { get; set; }
        public MessageBodyFormats BodyFormat { get; set; }
        public string TextBody { get; set; }
        public string HtmlBody { get; set; }
        public byte[] RtfBody { get; set; }
        public bool RtfBodyHasImages { get; set; }
        public List<EmbeddedImage> Images { get; set; }
        public string Dxl { get; set; }
        public string MessageClass { get; set; }
        public bool HasOleEmbeddedObjects { get; set; }

        public MessageContent()
        {
            TextBody = "";
            HtmlBody = "";
            Images = new List<EmbeddedImage>();
        }

        // Metadata to display in the top panel of the HTML conversion.
        public Standard StandardMetadata { get; set; }

        // Additional filetype-specific metadata to display in the top panel URL conversion
        // (including custom MAPI email property metadata)
        public MetaContainerBase ExtendedMetadata { get; set; }

        public class EmbeddedImage
        {
            /// <summary>
            /// ShortContentId stays null until ContentId is first assigned, because only the setter
            /// fills it.
            /// </summary>
            private string _contentId = "";
            public string ContentId
            {
                get { return _contentId; }
                set
                {
                    ShortContentId = MailUtil.GetShortContentId(value);
                    _contentId = value;
                }
            }
            public string ContentLocation { get; set; }
            public string ShortContentId { get; private set; }
            public string FileExtension { get; set; }
            public byte[] Data { get; set; }
            /// <summary>
            /// A temporary holder filled by the RTF conversion's image callback. RtfToHtml copies
            /// it into Data and then disposes and clears it.
            /// </summary>
            public MemoryStream ImageStream { get; set; }

            public EmbeddedImage()
            {
                FileExtension = "";
                ContentLocation = "";
            }
        }
    }
}
