/*
 * Reads a PowerPoint presentation from a file path or a byte buffer into the shared
 * DocumentProperties collection, but only for the two PowerPoint reader types. ExtractMetadata
 * opens the presentation and passes it to PopulatePPTEXMetadata. That method resets the collection
 * and, as the flags allow, adds a fixed list of standard properties and each custom property. It
 * then calls the detection helpers for comments, hidden slides and speaker notes. The presentation
 * is disposed when extraction finishes, and the returned collection is the reader's field, reused
 * across calls.
 */
using System;
using Aspose.Slides;
using System.IO;

namespace IxvaroMetadataLib.Office
{
    internal class PowerPointMetadataReader : OfficeMetadataReaderBase, IMetadataReader
    {
        /// <summary>
        /// Names under which the standard properties are stored in the result; LastAuthor holds the
        /// value of LastSavedBy.
        /// </summary>
        private const string APPLICATIONTEMPLATE = "ApplicationTemplate";
        private const string AUTHOR = "Author";
        private const string CATEGORY = "Category";
        private const string COMMENTS = "Comments";
        private const string COMPANY = "Company";
        private const string CREATEDTIME = "CreatedTime";
        private const string KEYWORDS = "Keywords";
        private const string LASTAUTHOR = "LastAuthor";
        private const string LASTPRINTED = "LastPrinted";
        private const string LASTSAVEDTIME = "LastSavedTime";
        private const string MANAGER = "Manager";
        private const string NAMEOFAPPLICATION = "NameOfApplication";
        private const string REVISIONNUMBER = "RevisionNumber";
        private const string SUBJECT = "Subject";
        private const string TITLE = "Title";

        /// <summary>
        /// Set at construction and checked on every extraction to decide whether the presentation
        /// is opened at all.
        /// </summary>
        private DocumentReaderTypes _readerType;

        /// <summary>
        /// Applies the license once, before the first instance of this type is used.
        /// </summary>
        static PowerPointMetadataReader()
        {
            License slidesAsposeLicense = new License();
            slidesAsposeLicense.SetLicense("Aspose.Total.NET.lic");
        }

        public PowerPointMetadataReader(DocumentReaderTypes readerType)
        {
            this._readerType = readerType;
        }

        /// <summary>
        /// The file stream is closed after extraction, so everything is read before this returns;
        /// the returned collection is cleared by the next call on this reader.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                this.ExtractMetadata(fs, flag);
            }

            return _items;
        }

        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                this.ExtractMetadata(ms, flag);
            }

            return _items;
        }

        protected override void ExtractMetadata(Stream stream, PropertyFlags flags)
        {
            // the assumption we would have made in the below condition is
            // that if readerType is PPTX, we'd call slides APIs for pptx files.
            if ((this._readerType == DocumentReaderTypes.DOCTYPE_POWERPOINT) || (this._readerType == DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML))
            {
                // For any other reader type nothing runs, so the Get methods return whatever the
                // collection held before, which is null on a first call.
                using (var presentation = new Presentation(stream))
                {
                    // The presentation is disposed after this call, so all detection work has to
                    // happen inside PopulatePPTEXMetadata.
                    PopulatePPTEXMetadata(presentation, flags);
                }
            }
        }

        /// <summary>
        /// Adds a Yes/No entry under "Office Properties" for each detection flag whose bits are all
        /// set in flags.
        /// </summary>
        private void DetectPropertiesPPTX(IPresentation presentation, PropertyFlags flags)
        {
            if ((flags & PropertyFlags.DETECT_COMMENTS) == PropertyFlags.DETECT_COMMENTS)
            {
                string data = HasCommentsPPTX(presentation) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasComments", data, PropertyType.String, "Office Properties", false));
            }

            // Added Detect hidden slides functionality
            if ((flags & PropertyFlags.DETECT_HIDDEN_SLIDES) == PropertyFlags.DETECT_HIDDEN_SLIDES)
            {
                string data = HasHiddenSlidesPPTX(presentation) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HiddenSlides", data, PropertyType.String, "Office Properties", false));
            }

            // Added Detect Speaker Notes functionality
            if ((flags & PropertyFlags.DETECT_SPEAKER_NOTES) == PropertyFlags.DETECT_SPEAKER_NOTES)
            {
                string data = HasSpeakerNotesPPTX(presentation) ? "Yes" : "No";
                _items.Add(new DocumentProperty("SpeakerNotes", data, PropertyType.String, "Office Properties", false));
            }
        }

        /// <summary>
        /// Returns true when the presentation has at least one slide and any comment author has at
        /// least one comment; with no slides the loop body never runs and the result is false.
        /// </summary>
        private bool HasCommentsPPTX(IPresentation presentation)
        {
            int slideCount = presentation.Slides.Count;

            for (int i = 0; i < slideCount; i++)
            {
                foreach (ICommentAuthor author in presentation.CommentAuthors)
                {
                    if (author.Comments.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Metadata value capturing for HiddenSlides.
        private bool HasHiddenSlidesPPTX(IPresentation presentation)
        {
            int slideCount = presentation.Slides.Count;

            for (int i = 0; i < slideCount; i++)
            {
                // The first hidden slide ends the scan.
                if (presentation.Slides[i].Hidden == true)
                    return true;
            }


            return false;
        }

        // Metadata value capturing for SpeakerNotes.
        private bool HasSpeakerNotesPPTX(IPresentation presentation)
        {
            int slideCount = presentation.Slides.Count;

            for (int i = 0; i < slideCount; i++)
            {
                // A slide without a notes slide gives null and is passed over.
                INotesSlide speakerNotes = presentation.Slides[i].NotesSlideManager.NotesSlide;
                if (speakerNotes != null)
                {
                    // Takes the second shape on the notes slide (index 1) as the notes text
                    // placeholder; a missing shape or one that is not an auto shape is skipped.
                    IAutoShape autoShape = speakerNotes.Shapes.Count > 1 ? speakerNotes.Shapes[1] as IAutoShape : null;
                    if (autoShape != null && autoShape.TextFrame != null)
                    {
                        ITextFrame textFrame = autoShape.TextFrame;
                        // Only non-empty text counts, so a notes placeholder left blank does not
                        // make the result true.
                        if (textFrame != null && textFrame.Text != string.Empty)
                            return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Returns early when the document properties are missing, before the collection is reset,
        /// so that case leaves the previous contents, or null, in place.
        /// </summary>
        private void PopulatePPTEXMetadata(IPresentation presentation, PropertyFlags flags)
        {
            IDocumentProperties props = presentation.DocumentProperties;
            if (props == null)
            {
                return;
            }

            if (_items == null)
            {
                _items = new DocumentProperties();
            }

            _items.Clear();

            // Standard properties are added in a fixed order; text values go through ToString, and
            // date values are converted to local time and written as "yyyy-MM-dd hh:mm:ss tt" on a
            // 12-hour clock.
            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                _items.Add(new DocumentProperty(AUTHOR, props.Author.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(CATEGORY, props.Category.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(COMMENTS, props.Comments.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(COMPANY, props.Company.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(CREATEDTIME, props.CreatedTime.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty(KEYWORDS, props.Keywords.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(LASTAUTHOR, props.LastSavedBy.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(LASTSAVEDTIME, props.LastSavedTime.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty(MANAGER, props.Manager.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(NAMEOFAPPLICATION, props.NameOfApplication.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(REVISIONNUMBER, props.RevisionNumber.ToString(), PropertyType.Number, "", false));
                _items.Add(new DocumentProperty(SUBJECT, props.Subject.ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(TITLE, props.Title.ToString(), PropertyType.String, "", false));

                // Added this as an exception for setting Last Printed as default in a foreach loop
                _items.Add(new DocumentProperty(LASTPRINTED, props.LastPrinted != DateTime.MinValue ? props.LastPrinted.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt") : "", PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty(APPLICATIONTEMPLATE, props.ApplicationTemplate.ToString(), PropertyType.String, "", false));
            }
            if ((flags & PropertyFlags.CUSTOM_OFFICE_PROPERTIES) > 0)
            {
                // Custom properties are read by index: GetCustomPropertyName supplies the name and
                // the indexer supplies the value.
                int countCustomProperties = props.CountOfCustomProperties;
                for (int i = 0; i < countCustomProperties; i++)
                {
                    DateTime iConvertedDate = DateTime.MinValue;
                    bool boolVal = false;
                    string StringVal = props[props.GetCustomPropertyName(i)].ToString();
                    // A value that parses as a date under the current culture becomes a local date
                    // only; otherwise "True" or "False", in any letter case, becomes "Yes" or
                    // "No", and anything else stays as its string.
                    if (DateTime.TryParse(StringVal, out iConvertedDate))
                    {
                        iConvertedDate = iConvertedDate.ToLocalTime();
                        StringVal = iConvertedDate.ToString("yyyy-MM-dd");
                    }
                    else if (bool.TryParse(StringVal, out boolVal))
                    {
                        StringVal = boolVal ? "Yes" : "No";
                    }
                    // Every custom property is typed Object whatever its value, with the "Custom
                    // Metadata" category and the custom flag set.
                    _items.Add(new DocumentProperty(props.GetCustomPropertyName(i).ToString(), StringVal, PropertyType.Object, "Custom Metadata", true));
                }
            }

            // Detection entries come after the property entries, once both flag groups are
            // handled.
            DetectPropertiesPPTX(presentation, flags);
        }
    }
}
