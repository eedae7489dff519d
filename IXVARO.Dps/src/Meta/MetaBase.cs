/*
 * Turns document properties read by the metadata library into fields on a DpsDocument, and routes
 * each document to the extractor for its file category. MetadataMapperBase builds the property
 * flags from MetadataFlags and the file category, reads properties from the working file or from
 * an in-memory buffer, and maps each property onto the target by name. Its date helpers parse and
 * validate Created and LastMod, then hand them to the document along with whether the other date
 * was valid. MetadataProvider holds one extractor per format, picks one by FileCat, and wraps any
 * failure in a MetadataExtractionException.
 */
using System;
using IxvaroMetadataLib;
using IXVARO.FileIdentification;
using IXVARO.Dps.Decryption;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Dps.Meta
{
    /// <summary>
    /// Base for format extractors: ExtractMetadataMapper is the entry point, and subclasses also
    /// call the date helpers directly with values they read themselves.
    /// </summary>
    public abstract class MetadataMapperBase
    {
        ~MetadataMapperBase()
        {
            _ixvaroMetadataReader = null;
        }

        #region Protected Members
        /// <summary>
        /// One reader per mapper instance, reused for every document that instance processes.
        /// </summary>
        private MetadataReader _ixvaroMetadataReader = new MetadataReader();

        protected static readonly DateTime OfficeDocMinDate = new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// This base version returns true whenever it finishes, so a read or mapping failure shows
        /// up only as an exception, which callers such as OpenDocMeta use to choose a fallback.
        /// </summary>
        protected virtual bool ExtractMetadataMapper(DpsDocument target, MetadataFlags metadataFlags, byte[] buffer = null)
        {
            // Standard properties are always requested; the detection bits below add
            // hidden-content checks only when extended metadata is asked for.
            PropertyFlags flags = PropertyFlags.STANDARD_PROPERTIES;

            if (metadataFlags.ExtendedMetadata)
            {
                flags = flags | PropertyFlags.DETECT_TRACK_CHANGES | PropertyFlags.DETECT_HIDDEN_ROWCOL | PropertyFlags.DETECT_HIDDEN_SHEET
                    | PropertyFlags.DETECT_COMMENTS | PropertyFlags.DETECT_HIDDEN_SLIDES | PropertyFlags.DETECT_SPEAKER_NOTES;
            }

            // Custom properties are requested only for the listed categories whose matching flag
            // is set; other categories, such as Exif, never get custom bits.
            switch (target.FileCat)
            {
                case FileCategory.Pdf:
                case FileCategory.PdfPortfolio:
                    if (metadataFlags.CustomMetadataforPdf)
                    {
                        flags |= PropertyFlags.CUSTOM_PDF_PROPERTIES;
                    }
                    break;
                case FileCategory.OfficeBin:
                case FileCategory.Odf:
                case FileCategory.OfficeXml:
                case FileCategory.Rtf:
                    if (metadataFlags.CustomMetadataforOfficeFiles)
                    {
                        flags = flags | PropertyFlags.CUSTOM_OFFICE_PROPERTIES;
                    }
                    break;
            }

            DocumentProperties docProps;
            // A null buffer means the document is read from WorkingFile; otherwise the bytes in
            // buffer are used.
            if (buffer == null)
            {
                docProps = _ixvaroMetadataReader.GetDocumentPropertiesFromFile(target.WorkingFile, target.FileType, flags);
            }
            else
            {
                docProps = _ixvaroMetadataReader.GetDocumentPropertiesFromStream(buffer, target.FileType, flags);
            }

            // The extended flag is passed on so the hidden-content flags are reset before the
            // properties are applied.
            PopulateMetadata(target, docProps, metadataFlags.ExtendedMetadata);

            return true;
        }


        /// <summary>
        /// Applies every property in props to target by name; names not listed in the switch are
        /// ignored, and properties marked custom go to CustomProps instead.
        /// </summary>
        private void PopulateMetadata(DpsDocument target, DocumentProperties props, bool useExtendedProps)
        {
            //Forcefully setting the value for compound docs as it may not available for some of the compound file types(Outlook,DWG etc)
            if (target.FileCat == FileCategory.PdfPortfolio)
            {
                target.IsCompound = true;
            }
            else if (target.FileType.IsWord() && useExtendedProps)
            {
                // With extended metadata the detection flags for the file type are cleared first,
                // so each stays false unless a property below reports Yes; a PdfPortfolio never
                // reaches these branches.
                target.HasComments = false;
                target.HasTrackedChanges = false;
            }
            else if (target.FileType.IsExcel() && useExtendedProps)
            {
                target.HasComments = false;
                target.HasHiddenRowsCols = false;
                target.HasHiddenSheets = false;
                target.HasTrackedChanges = false;
            }
            else if (target.FileType.IsPowerPoint() && useExtendedProps)
            {
                target.HasComments = false;
                target.HasTrackedChanges = false;
                target.HasHiddenSlides = false;
                target.HasSpeakerNotes = false;
            }

            // Tracks whether each date was accepted, so the second date to arrive is told whether
            // the first was valid; the outcome therefore depends on the order of properties in
            // props.
            bool createdDateFromFromFileMeta = false, lastModFromFileMeta = false;

            foreach (DocumentProperty p in props)
            {
                if (p.IsCustomProperty)
                {
                    // The stored field name is EP followed by the result of Left(62) on the
                    // property name; the value is copied unchanged.
                    CustomProp custProps = new CustomProp
                    {
                        FieldName = string.Format("EP{0}", p.Name.Left(62)),
                        FieldValue = p.Value
                    };

                    target.CustomProps.Add(custProps);
                    continue;
                }
                else
                {
                    // Matching ignores case because the name is upper-cased; several library
                    // spellings, such as CREATOR and AUTHOR, map to one field, and a later
                    // property overwrites an earlier one for that field.
                    switch (p.Name.ToUpper())
                    {
                        case "TITLE":
                            target.Title = p.Value;
                            break;
                        case "SUBJECT":
                            target.Subject = p.Value;
                            break;
                        case "CREATOR":
                        case "AUTHOR":
                            target.Author = p.Value;
                            break;
                        case "KEYWORDS":
                            target.Keywords = p.Value;
                            break;
                        case "COMMENTS":
                            target.Comments = p.Value;
                            break;
                        case "PRODUCER":
                        case "NAMEOFAPPLICATION":
                            target.Program = p.Value;
                            break;
                        case "COMPANY":
                            target.Company = p.Value;
                            break;
                        case "LASTAUTHOR":
                        case "LASTSAVEDBY":
                            target.LastAuthor = p.Value;
                            break;
                        case "TEMPLATE":
                        case "APPLICATIONTEMPLATE":
                            target.Template = p.Value;
                            break;
                        case "REVISIONNUMBER":
                            int revisionNumber;
                            // A value that does not parse leaves revisionNumber at 0, so Revision
                            // becomes 0 instead of keeping its earlier value.
                            int.TryParse(p.Value, out revisionNumber);
                            target.Revision = revisionNumber;
                            break;
                        case "CATEGORY":
                            target.Categories = p.Value;
                            break;
                        case "LASTPRINTED":
                        case "LASTPRINT":
                        case "LASTPRINTEDTIME":
                            DateTime lastPrint;
                            // LastPrint is set only when the value parses and passes
                            // IsValidDateTime; otherwise the earlier value is kept.
                            if (ParseAndValidateDateTime(p.Value, target, "LastPrint", out lastPrint))
                                target.LastPrint = lastPrint;
                            break;
                        case "CREATETIME":
                        case "CREATEDTIME":
                        case "TIMECREATED":
                        case "CREATIONDATE":
                            // Passes along whether LastMod was already accepted; for example, if a
                            // valid MODIFIEDDATE came first, this call receives true.
                            createdDateFromFromFileMeta = UpdateDocCreated(p.Value, target, lastModFromFileMeta);
                            break;
                        case "MODIFIEDDATE":
                            lastModFromFileMeta = UpdateDocLastMod(p.Value, target, createdDateFromFromFileMeta);
                            break;
                        case "LASTSAVEDTIME":
                            lastModFromFileMeta = UpdateDocLastMod(p.Value, target, createdDateFromFromFileMeta);
                            if (lastModFromFileMeta)
                            {
                                //set LastSaved to same as LastMod since we don't have a way to check LastSaved value for each document
                                target.LastSaved = target.LastMod;
                            }
                            break;
                        case "ENCRYPTED":
                            // Flags compare against the exact string Yes, so any other text,
                            // including a different case, gives false.
                            target.IsEncrypted = p.Value == "Yes";
                            break;
                        case "HASCOMMENTS":
                            target.HasComments = p.Value == "Yes";
                            break;
                        case "ISPDFPORTFOLIO":
                            // OR-ed in, so once either the portfolio or the embedded-files
                            // property sets IsCompound it stays set; a PdfPortfolio already starts
                            // true from the step above.
                            target.IsCompound |= p.Value == "Yes";
                            break;
                        case "HASEMBEDDEDFILES":
                            target.IsCompound |= p.Value == "Yes";
                            break;
                        case "HASTRACKCHANGES":
                            target.HasTrackedChanges = p.Value == "Yes";
                            break;
                        case "HASHIDDENROWCOL":
                            target.HasHiddenRowsCols = p.Value == "Yes";
                            break;
                        case "HASHIDDENSHEET":
                            target.HasHiddenSheets = p.Value == "Yes";
                            break;
                        case "HIDDENSLIDES":
                            target.HasHiddenSlides = p.Value == "Yes";
                            break;
                        case "SPEAKERNOTES":
                            target.HasSpeakerNotes = p.Value == "Yes";
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Created is processed first and its result is passed to the LastMod update; returns true
        /// if either date was accepted.
        /// </summary>
        protected bool UpdateDocDates(DpsDocument target, string created, string lastMod)
        {
            bool createdFromValidCandidate = UpdateDocCreated(created, target, false);
            bool lastModFromValidCandidate = UpdateDocLastMod(lastMod, target, createdFromValidCandidate);

            return createdFromValidCandidate || lastModFromValidCandidate;
        }

        /// <summary>
        /// Same order as the string overload, without the parsing step.
        /// </summary>
        protected bool UpdateDocDates(DpsDocument target, DateTime created, DateTime lastMod)
        {
            bool createdFromValidCandidate = UpdateDocCreated(created, target, false);
            bool lastModFromValidCandidate = UpdateDocLastMod(lastMod, target, createdFromValidCandidate);

            return createdFromValidCandidate || lastModFromValidCandidate;
        }

        protected bool UpdateDocCreated(string propValue, DpsDocument target, bool isLastModValid)
        {
            DateTime createdDate;
            // If the text does not parse, the document is not updated at all and false is
            // returned, because the && skips the second call.
            return DateTime.TryParse(propValue, out createdDate) && UpdateDocCreated(createdDate, target, isLastModValid);
        }
        protected bool UpdateDocCreated(DateTime? t, DpsDocument target, bool isLastModValid)
        {
            bool isCreatedValid;
            DateTime createdDate;
            isCreatedValid = ValidateDateTime(t, target, "Created", out createdDate);

            // UpdateCreated is called even when validation failed; isCreatedValid tells the
            // document whether createdDate passed validation.
            return target.UpdateCreated(createdDate, DocDateSource.Metadata, isCreatedValid, isLastModValid);
        }

        protected bool UpdateDocLastMod(string propValue, DpsDocument target, bool isCreatedValid)
        {
            DateTime LastMod;
            // Same short-circuit as for Created: unparseable text leaves the document unchanged
            // and returns false.
            return DateTime.TryParse(propValue, out LastMod) && UpdateDocLastMod(LastMod, target, isCreatedValid);
        }

        protected bool UpdateDocLastMod(DateTime? t, DpsDocument target, bool isCreatedValid)
        {
            bool isLastModValid;
            DateTime lastMod;

            isLastModValid = ValidateDateTime(t, target, "LastMod", out lastMod);

            // As with Created, the update runs even for an invalid value and carries the validity
            // of both dates.
            return target.UpdateLastMod(lastMod, DocDateSource.Metadata, isCreatedValid, isLastModValid);
        }

        protected bool ParseAndValidateDateTime(string value, DpsDocument target, string fieldName, out DateTime result)
        {
            // Both steps must succeed: parsing through the string extension, then the per-field
            // check that subclasses may override by fieldName.
            return value.ParseAndValidateDateTime(out result)
                && IsValidDateTime(target, fieldName, result);
        }

        protected bool ValidateDateTime(DateTime? value, DpsDocument target, string fieldName, out DateTime result)
        {
            // Converts the value to UTC through ToValidUniversalTime before the per-field check;
            // if the conversion fails, IsValidDateTime is skipped.
            return value.ToValidUniversalTime(out result)
                && IsValidDateTime(target, fieldName, result);
        }

        /// <summary>
        /// Hook for subclasses to reject dates per field, such as Created, LastMod or LastPrint;
        /// this base version accepts every date.
        /// </summary>
        protected virtual bool IsValidDateTime(DpsDocument target, string fieldName, DateTime dateTime)
        {
            return true;
        }

        #endregion
    }
    
    /// <summary>
    /// Chooses a format extractor for a mapped DpsDocument by FileCat and runs it; categories with
    /// no extractor only get an encryption check.
    /// </summary>
    public class MetadataProvider
    {
        #region Constants
        const string UnMappedMessage = "An unmapped document was passed to the metadata extractor";
        
        #endregion

        #region Fields
        /// <summary>
        /// Extractors are created once per provider and reused for every document; the two
        /// factories pick an extractor by OfficeCategory at call time.
        /// </summary>
        private readonly Meta.OfficeBinary.BiffMetaFactory _officeBinFactory = new OfficeBinary.BiffMetaFactory();
        private readonly OpenXml.OpenXmlMetaFactory _openXmlFactory = new OpenXml.OpenXmlMetaFactory();
        private readonly IMetadataFormat _openDoc = new OpenDocMeta();
        private readonly IMetadataFormat _pdf = new PdfMeta();
        private readonly IMetadataFormat _rtf = new RtfMeta();
        private readonly IMetadataFormat _exif = new ExifMeta();
        #endregion

        #region Public Methods
        public void Extract(MetadataFlags metadataFlag, DpsDocument target, byte[] buffer = null)
        {
            try
            {
                // Identify whether or not the passed in DpsDocument has been mapped.
                if (!target.Mapped)
                {
                    // Thrown inside the try, so the caller receives it wrapped in a
                    // MetadataExtractionException like any other failure.
                    throw new ArgumentException(UnMappedMessage);
                }

                if (target.FileCat == FileCategory.OfficeBin)
                {
                    IMetadataFormat metaFormat = _officeBinFactory.GetOfficeBinaryMetadataFormat(target.OfficeCategory);

                    metaFormat.ExtractMetadata(target, metadataFlag, buffer);
                }
                else if (target.FileCat == FileCategory.Pdf || target.FileCat == FileCategory.PdfPortfolio)
                {
                    _pdf.ExtractMetadata(target, metadataFlag, buffer);
                }
                else if (target.FileCat == FileCategory.Odf)
                {
                    _openDoc.ExtractMetadata(target, metadataFlag, buffer);
                }
                else if (target.FileCat == FileCategory.OfficeXml)
                {
                    IMetadataFormat metaFormat = _openXmlFactory.GetOpenXmlMetadataFormat(target.OfficeCategory);

                    metaFormat.ExtractMetadata(target, metadataFlag, buffer);
                }
                else if (target.FileCat == FileCategory.Rtf)
                {
                    _rtf.ExtractMetadata(target, metadataFlag, buffer);
                }
                else if(target.FileCat == FileCategory.Exif)
                {
                    // ExifMeta does nothing unless the ExifMetadata flag is set, and it logs its
                    // own failures instead of throwing.
                    _exif.ExtractMetadata(target, metadataFlag, buffer);
                }
                else //(Default)
                {
                    // Fallback for all other categories: no properties are read and only
                    // IsEncrypted is set, using the buffer when one is given and the working file
                    // otherwise.
                    DecryptionProvider decryptionProvider = new DecryptionProvider();
                    IDecryptionFormat decryptionFormat = decryptionProvider.GetDecryptionFormat(target.FileCat, target.FileType, target.OfficeCategory);
                    if (decryptionFormat != null)
                    {
                        if (buffer != null)
                        {
                            target.IsEncrypted = decryptionFormat.IsEncrypted(buffer);
                        }
                        else
                        {
                            target.IsEncrypted = decryptionFormat.IsEncrypted(target.WorkingFile);
                        }
                    }
                    else
                    {
                        // No decryption format for this file type means the document is recorded
                        // as not encrypted.
                        target.IsEncrypted = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the unmapped-document check, leaves as this exception,
                // with the file title in the message and the original exception as the inner
                // exception.
                throw new MetadataExtractionException(
                    string.Format("Metadata extraction failed file: {0}", target.FileTitle), ex);
            }
        }

        #endregion
    }
}
