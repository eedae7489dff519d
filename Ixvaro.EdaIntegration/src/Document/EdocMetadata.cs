/*
 * Plain container for e-document properties; Document fills it from the e-document row with
 * trimmed strings and false in place of missing flag values.
 */
using System;
using EdaIntegrationContract.Document;

namespace Ixvaro.EdaIntegration.Document
{
    internal class EdocMetadata : IEdocMetadata
    {
        public string Application { get; set; }

        public string Author { get; set; }

        public string Categories { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Created, LastModified and LastPrinted stay nullable, so a missing date is null rather
        /// than a default date.
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// Holds the contract enum value that Document casts from the stored number.
        /// </summary>
        public DocDateSource DateSource { get; set; }

        public bool HasComments { get; set; }

        public bool HasHiddenRowsCols { get; set; }

        public bool HasHiddenSheets { get; set; }

        public bool HasHiddenSlides { get; set; }

        public bool HasHiddenText { get; set; }

        public bool HasImages { get; set; }

        public bool HasSpeakerNotes { get; set; }

        public bool HasTrackedChanges { get; set; }

        public string Keywords { get; set; }

        public string LastAuthor { get; set; }

        public DateTime? LastModified { get; set; }

        public DateTime? LastPrinted { get; set; }

        public string Organization { get; set; }

        public int Revision { get; set; }

        public string Subject { get; set; }

        public string Template { get; set; }

        public string Title { get; set; }
    }
}
