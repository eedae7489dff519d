/*
 * Reads PDF metadata into a DpsDocument, first through the IxvaroMetadataReader and, when that
 * does not succeed, through an iTextSharp PdfReader, then optionally checks for images with an
 * Aspose PdfExtractor. Both readers fill the same target fields, such as title, author, program,
 * dates, encryption, compound and comment flags. Text values pass through PdfPropertySet to decode
 * UTF-16 strings that carry a byte-order mark; on the first path they also pass through the
 * control-character table built in the constructor. On the iTextSharp path, date strings are
 * reshaped by CoerceAcrobatTimestamp into ISO-like or reordered long forms before UpdateDates
 * parses them. Encryption errors from either reader only set IsEncrypted, while other errors from
 * the iTextSharp path propagate to the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using IXVARO.Dps.Decryption;
using IXVARO.Dps.FormatHelpers;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using VELMELIA.Logging;
using High = IxvaroMetadataLib;
using IXVARO.FileIdentification;
using System.Text.RegularExpressions;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Dps.Meta
{
    /// <summary>
    /// Identifies metadata properties for PDF Format documents
    /// </summary>
    public class PdfMeta:IMetadataFormat
    {
        /// <summary>
        /// Used only to detect encryption when the target does not already know whether it is
        /// encrypted.
        /// </summary>
        private readonly PdfDecryptor _decryptor = new PdfDecryptor();
        private High.MetadataReader _ixvaroMetadataReader = new High.MetadataReader();
        /// <summary>
        /// Lookup from control characters to replacement strings, keyed and valued by one-character
        /// strings; filled once per instance by InitHashTable and read by GetAdobeChar.
        /// </summary>
        Hashtable AdobeCharMapping = new Hashtable();

        public PdfMeta()
        {
            // The table must be filled before any value is cleaned, because GetAdobeChar returns
            // an empty string for any key it cannot find.
            InitHashTable();
        }

        ~PdfMeta() { _ixvaroMetadataReader = null; }

       
        /// <summary>
        /// Entries from U+0001 to U+0020 and U+007F map to themselves, so those characters survive
        /// cleaning, while U+0080 to U+009F map to other characters; U+0000 has no entry, so
        /// CleanControlChars drops it.
        /// </summary>
        private void InitHashTable()
        {
            AdobeCharMapping.Add("\u0001", "\u0001");
            AdobeCharMapping.Add("\u0002", "\u0002");
            AdobeCharMapping.Add("\u0003", "\u0003");
            AdobeCharMapping.Add("\u0004", "\u0004");
            AdobeCharMapping.Add("\u0005", "\u0005");
            AdobeCharMapping.Add("\u0006", "\u0006");
            AdobeCharMapping.Add("\u0007", "\u0007");
            AdobeCharMapping.Add("\u0008", "\u0008");
            AdobeCharMapping.Add("\u0009", "\u0009");
            AdobeCharMapping.Add("\u000A", "\u000A");
            AdobeCharMapping.Add("\u000B", "\u000B");
            AdobeCharMapping.Add("\u000C", "\u000C");
            AdobeCharMapping.Add("\u000D", "\u000D");
            AdobeCharMapping.Add("\u000E", "\u000E");
            AdobeCharMapping.Add("\u000F", "\u000F");
            AdobeCharMapping.Add("\u0010", "\u0010");
            AdobeCharMapping.Add("\u0011", "\u0011");
            AdobeCharMapping.Add("\u0012", "\u0012");
            AdobeCharMapping.Add("\u0013", "\u0013");
            AdobeCharMapping.Add("\u0014", "\u0014");
            AdobeCharMapping.Add("\u0015", "\u0015");
            AdobeCharMapping.Add("\u0016", "\u0016");
            AdobeCharMapping.Add("\u0017", "\u0017");
            AdobeCharMapping.Add("\u0018", "\u0018");
            AdobeCharMapping.Add("\u0019", "\u0019");
            AdobeCharMapping.Add("\u001A", "\u001A");
            AdobeCharMapping.Add("\u001B", "\u001B");
            AdobeCharMapping.Add("\u001C", "\u001C");
            AdobeCharMapping.Add("\u001D", "\u001D");
            AdobeCharMapping.Add("\u001E", "\u001E");
            AdobeCharMapping.Add("\u001F", "\u001F");
            AdobeCharMapping.Add("\u0020", "\u0020");
            AdobeCharMapping.Add("\u007F", "\u007F");
            AdobeCharMapping.Add("\u0080", "\u2022");
            AdobeCharMapping.Add("\u0081", "\u2020");
            AdobeCharMapping.Add("\u0082", "\u2021");
            AdobeCharMapping.Add("\u0083", "\u2026");
            AdobeCharMapping.Add("\u0084", "\u2014");
            AdobeCharMapping.Add("\u0085", "\u2013");
            AdobeCharMapping.Add("\u0086", "\u0192");
            AdobeCharMapping.Add("\u0087", "\u2044");
            AdobeCharMapping.Add("\u0088", "\u2039");
            AdobeCharMapping.Add("\u0089", "\u203A");
            AdobeCharMapping.Add("\u008A", "\u2212");
            AdobeCharMapping.Add("\u008B", "\u2030");
            AdobeCharMapping.Add("\u008C", "\u201e");
            AdobeCharMapping.Add("\u008D", "\u201c");
            AdobeCharMapping.Add("\u008E", "\u201d");
            AdobeCharMapping.Add("\u008F", "\u2018");
            AdobeCharMapping.Add("\u0090", "\u2019");
            AdobeCharMapping.Add("\u0091", "\u201a");
            AdobeCharMapping.Add("\u0092", "\u2122");
            AdobeCharMapping.Add("\u0093", "\uFB01");
            AdobeCharMapping.Add("\u0094", "\uFB02");
            AdobeCharMapping.Add("\u0095", "\u0141");
            AdobeCharMapping.Add("\u0096", "\u0152");
            AdobeCharMapping.Add("\u0097", "\u0160");
            AdobeCharMapping.Add("\u0098", "\u0178");
            AdobeCharMapping.Add("\u0099", "\u017D");
            AdobeCharMapping.Add("\u009A", "\u0131");
            AdobeCharMapping.Add("\u009B", "\u0142");
            AdobeCharMapping.Add("\u009C", "\u0153");
            AdobeCharMapping.Add("\u009D", "\u0161");
            AdobeCharMapping.Add("\u009E", "\u017E");
            AdobeCharMapping.Add("\u009F", "\uFFFD");
        }
        // Identifies the properties of a PDF Doc

        public void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlags, byte[] buffer = null)
        {

            // Stays false when the first reader hits an encryption error or throws anything else,
            // and either case sends control to the iTextSharp fallback.
            bool isIxvaroMetaPropsExtracted = false;

            // Every exception from the first reader is swallowed here; in the encrypted case
            // IsEncrypted is already set, so the fallback skips its own encryption detection.
            try
            {
                isIxvaroMetaPropsExtracted = ExtractMetadataUsingIxvaroMetadataReader(target,metadataFlags,buffer);
            }
            catch (Exception)
            {
                
            }

            if (!isIxvaroMetaPropsExtracted)
            {
                ExtractMetadataUsingiTextSharp(target,metadataFlags,buffer);
            }

            // Images are looked for only when the document is not known to be encrypted or has
            // been decrypted; an unset IsEncrypted counts as not encrypted.
            if (metadataFlags.CheckForImages)
            {
                if ((target.IsEncrypted != true) || (target.IsDecrypted == true))
                    CheckForImages(target, buffer);
            }
        }

        /// <summary>
        /// Fallback path that reads the Info dictionary with iTextSharp, assigns fields through
        /// AssignProperties, and works out the compound and comment flags from the document
        /// structure.
        /// </summary>
        private void ExtractMetadataUsingiTextSharp(DpsDocument target, MetadataFlags metadataFlags, byte[] buffer = null)
        {
            if (!target.IsEncrypted.HasValue)
            {
                // Detection runs only while IsEncrypted is still unset, so a value set by the
                // first reader or by the caller is kept.
                target.IsEncrypted = buffer != null ? _decryptor.IsEncrypted(buffer) : _decryptor.IsEncrypted(target.WorkingFile);
            }

            PdfReader rdr = null;


            try
            {
                rdr = PdfHelper.OpenPdfReader(target.WorkingFile, buffer);

                // The Info dictionary is copied into a Hashtable so that PdfPropertySet can return
                // empty strings for missing keys and decode BOM-prefixed values.
                AssignProperties(new PdfPropertySet(new Hashtable(rdr.Info.ToDictionary(p => p.Key, p => p.Value))), target);

                // A SatchelPlus file is always compound; otherwise a portfolio or embedded files
                // in the catalog or on the pages make it compound, and the || chain stops at the
                // first positive check.
                if (target.FileCat == FileCategory.SatchelPlus)
                    target.IsCompound = true;
                else
                    target.IsCompound = PdfHelper.IsPortfolio(rdr) || PdfHelper.HasEmbeddedFilesInCatalog(rdr) || PdfHelper.HasEmbeddedFilesInPages(rdr);

                // Comment detection walks the annotations of every page, so it runs only when
                // extended metadata is requested.
                if (metadataFlags.ExtendedMetadata)
                {
                    target.HasComments = CheckForStickyNotes(rdr);
                }
            }
            catch (Exception xx)
            {
                // An encryption failure is recorded rather than raised; any other exception leaves
                // both this method and ExtractMetadata, since neither catches it.
                if(PdfHelper.IsEncryptedException(xx))
                {
                    target.IsEncrypted = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The reader is closed on every path, including the rethrow.
                if (rdr != null) rdr.Close();
            }
        }

        /// <summary>
        /// Sets HasImages from HasNextImage after running the Aspose extractor in ActuallyUsed mode
        /// on the file or the buffer.
        /// </summary>
        public void CheckForImages(DpsDocument target, byte[] buffer = null)
        {
            Stream streamToClose = null;

            PdfExtractor extractor = new PdfExtractor();

            extractor.ExtractImageMode = ExtractImageMode.ActuallyUsed;

            try
            {
                // The stored password is applied only when the document was decrypted and a
                // password is present.
                if (target.IsDecrypted && !string.IsNullOrEmpty(target.Password))
                    extractor.Password = target.Password;

                // The stream is owned by this method and disposed in finally, whichever source it
                // comes from.
                if (buffer == null)
                    streamToClose = new FileStream(target.WorkingFile, FileMode.Open, FileAccess.Read);
                else
                    streamToClose = new MemoryStream(buffer);

                extractor.BindPdf(streamToClose);
                
                extractor.ExtractImage();
                target.HasImages = extractor.HasNextImage();
            }
            catch (Exception xx)
            {
                // Any failure is logged and reported as no images instead of being thrown.
                Log.Warning($"Failed to check if PDF has images: [{target.FullPath}]. {Environment.NewLine}{xx.ToLogMessage()}");
                target.HasImages = false;                
            }
            finally
            {
                streamToClose?.Dispose();
                extractor.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when the properties were read and copied, returns false after an
        /// encryption error, and rethrows anything else for ExtractMetadata to swallow.
        /// </summary>
        private bool ExtractMetadataUsingIxvaroMetadataReader(DpsDocument target,MetadataFlags metadataFlag ,byte[] buffer = null)
        {
            bool result = false;
            High.DocumentProperties properties;

            // Standard properties are always requested; comment detection and custom PDF
            // properties are added as bit flags when the matching MetadataFlags options are set.
            var propertyFlags = High.PropertyFlags.STANDARD_PROPERTIES;

            if (metadataFlag.ExtendedMetadata)
                propertyFlags = propertyFlags | High.PropertyFlags.DETECT_COMMENTS;

            if (metadataFlag.CustomMetadataforPdf)
                propertyFlags = propertyFlags | High.PropertyFlags.CUSTOM_PDF_PROPERTIES;


            try
            {
                // A null buffer means the working file on disk is read; otherwise the in-memory
                // bytes are read.
                if (buffer == null)
                    properties =
                    _ixvaroMetadataReader.GetDocumentPropertiesFromFile(target.WorkingFile,
                        target.FileType, propertyFlags);
                else
                    properties =
                       _ixvaroMetadataReader.GetDocumentPropertiesFromStream(buffer, target.FileType, propertyFlags);
                
                PopulateMetadata(target, properties);
                result = true;
            }
            catch (Exception xx)
            {
                // Marking the target encrypted here also stops the iTextSharp fallback from
                // running its own encryption detection.
                if (PdfHelper.IsEncryptedException(xx))
                {
                    target.IsEncrypted = true;
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Assigns the Meta properties read by the IxvaroMetadataReader for the PDF file
        /// into the DpsDocument target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="props"></param>
        private void PopulateMetadata(DpsDocument target, High.DocumentProperties props)
        {
            DateTime dtTimeValue;
            // The empty property set is used only for the BOM decoding in GetCleanedPdfValue, not
            // for lookups.
            PdfPropertySet mPropSet = new PdfPropertySet(new Hashtable());

            string TempCustomVals = string.Empty;

            // SatchelPlus files start as compound; the portfolio and embedded-file properties
            // below can only turn IsCompound on, never off.
            if (target.FileCat == FileCategory.SatchelPlus)
                target.IsCompound = true;

            // These flags carry parse results from one date property to the other, so what
            // UpdateCreated and UpdateLastMod receive depends on property order: if a valid
            // CreationDate comes first, UpdateCreated gets true, false and a later valid
            // ModifiedDate gets true, true.
            bool isCreateProcessedInAllChecks = false;
            bool isModifyProcessedInAllChecks = false;

            foreach (High.DocumentProperty mProp in props)
            {

                if (!mProp.IsCustomProperty)
                {
                    switch (mProp.Name)
                    {
                        case "Keywords":
                            target.Keywords = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                            break;
                        case "Producer":
                            // A null Producer, or one that contains Aspose, is skipped with
                            // continue and leaves Program unchanged.
                            if (mProp.Value?.Contains("Aspose") != false)
                                continue;
                            target.Program = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));

                            break;
                        case "Author":
                            target.Author = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));

                            break;
                        case "Subject":
                            target.Subject = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                            break;

                        case "Title":
                            target.Title = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                            break;
                        case "CreationDate":
                            // The out value is passed on whether or not parsing succeeded, and the
                            // returned bool tells UpdateCreated which case it is.
                            isCreateProcessedInAllChecks = DpsDateTimeExtensions.ParseAndValidateDateTime(mProp.Value, out dtTimeValue);

                            target.UpdateCreated(dtTimeValue, DocDateSource.Metadata, isCreateProcessedInAllChecks , isModifyProcessedInAllChecks);
                            break;
                        case "ModifiedDate":
                            isModifyProcessedInAllChecks = DpsDateTimeExtensions.ParseAndValidateDateTime(mProp.Value, out dtTimeValue);

                            target.UpdateLastMod(dtTimeValue, DocDateSource.Metadata, isCreateProcessedInAllChecks, isModifyProcessedInAllChecks);
                            break;

                        case "Encrypted":
                            // Yes/No properties are compared exactly, so any value other than Yes,
                            // including null, counts as false.
                            target.IsEncrypted = mProp.Value == "Yes";
                            break;

                        case "Company":
                            target.Company = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                            break;

                        case "HasComments":
                            target.HasComments = mProp.Value == "Yes";
                            break;

                        case "Category":
                            target.Categories = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                            break;

                        case "IsPdfPortfolio":
                            target.IsCompound = target.IsCompound || mProp.Value == "Yes";
                            break;

                        case "HasEmbeddedFiles":
                            target.IsCompound = target.IsCompound || mProp.Value == "Yes";
                            break;
                        default:
                            break;

                    }
                }
                else
                {
                    // Custom properties are cleaned like standard text values and stored under an
                    // EP prefix, with the name first passed through Left(62).
                    TempCustomVals = RefinedValue(mPropSet.GetCleanedPdfValue(mProp.Value));
                    CustomProp cp = new CustomProp
                    {
                        FieldName = string.Format("EP{0}", mProp.Name.Left(62)),
                        FieldValue = TempCustomVals
                    };
                    target.CustomProps.Add(cp);
                }
            }
        }

        /// <summary>
        /// Null or empty input becomes an empty string; any other value has its control characters
        /// replaced through the table.
        /// </summary>
        private string RefinedValue(string value)
        {
            return string.IsNullOrEmpty(value) ? "" : CleanControlChars(value);
        }

        /// <summary>
        /// Builds the result one character at a time; for example, A, U+0000, B becomes AB because
        /// U+0000 has no table entry, while a tab maps to itself and is kept.
        /// </summary>
        private string CleanControlChars(string value)
        {
            char[] charArray = value.ToArray();

            StringBuilder newValue = new StringBuilder();
            foreach (char chr in charArray)
            {
                // char.IsControl is true for U+0000 to U+001F and for U+007F to U+009F, the same
                // ranges the table covers apart from U+0000.
                if (char.IsControl(chr))
                {
                    newValue.Append(GetAdobeChar(chr));
                }
                else
                {
                    newValue.Append(chr);
                }
            }
            return newValue.ToString();
        }

        private string GetAdobeChar(char chr)
        {
            string attr = string.Empty;
            try
            {
                // For a missing key the Hashtable indexer returns null and ToString then throws;
                // the catch turns that into an empty string, which removes the character.
                attr = AdobeCharMapping[chr.ToString()].ToString();
            }
            catch (Exception)
            { }
            return attr;
        }

        /// <summary>
        /// FieldValue returns an empty string for missing fields, so the Contains check and the
        /// assignments need no null checks; unlike PopulateMetadata, these values are not cleaned
        /// of control characters.
        /// </summary>
        private static void AssignProperties(PdfPropertySet meta, DpsDocument target)
        {
            target.Title = meta.FieldValue("Title");
            target.Subject = meta.FieldValue("Subject");
            target.Categories = meta.FieldValue("Category");
            target.Author = meta.FieldValue("Author");
            target.Keywords = meta.FieldValue("Keywords");
            target.Comments = meta.FieldValue("Comments");
            if (!meta.FieldValue("Producer").Contains("Aspose"))
                target.Program = meta.FieldValue("Producer");
            target.Company = meta.FieldValue("Company");

            // The Info dictionary key is ModDate, while the first reader names the same property
            // ModifiedDate.
            string createDateString = CoerceAcrobatTimestamp(meta.FieldValue("CreationDate"));
            string modifiedDateString = CoerceAcrobatTimestamp(meta.FieldValue("ModDate"));

            target.UpdateDates(createDateString, modifiedDateString, DocDateSource.Metadata);
        }

        /// <summary>
        /// Returns true at the first Text annotation with non-empty Contents; iTextSharp numbers
        /// pages from 1, so the loop runs to NumberOfPages inclusive.
        /// </summary>
        public bool CheckForStickyNotes(iTextSharp.text.pdf.PdfReader rdr)
        {
            for (int i = 1; i <= rdr.NumberOfPages; i++)
            {
                iTextSharp.text.pdf.PdfDictionary pg = rdr.GetPageN(i);

                if (pg != null)
                {
                    // Pages without an Annots array, and array entries that are not dictionaries,
                    // are skipped.
                    iTextSharp.text.pdf.PdfArray op = pg.GetAsArray(PdfName.Annots);
                    if (op != null)
                    {
                        for (int j = 0; j < op.Size; j++)
                        {
                            PdfDictionary procedureClause = op.GetAsDict(j);
                            if (procedureClause != null)
                            {
                                if (procedureClause.Contains(PdfName.Subtype))
                                {
                                    // A missing Contents makes the length comparison false, so a
                                    // note with no body or an empty body does not count as a
                                    // comment.
                                    if (procedureClause.Get(PdfName.Subtype).ToString().Equals("/Text") && (procedureClause.Get(PdfName.Contents)?.ToString().Length > 0))
                                    {
                                        //found comment
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The pattern is not anchored, so it matches a run of 14 digits anywhere in the value,
        /// optionally after D, d or a colon.
        /// </summary>
        private static readonly Regex ToRoundTripRex = new Regex("(D)?(d)?:?\\d{14}", RegexOptions.Compiled);
        /// <summary>
        /// Matches strings shaped like Fri May 03 16:53:47 2024, that is two three-character words,
        /// a two-digit day, a time and a four-digit year.
        /// </summary>
        private static readonly Regex ToUniversalLongRex = new Regex(".{3}\\s.{3}\\s\\d{2}\\b\\s\\d{2}:\\d{2}:\\d{2}\\s\\d{4}", RegexOptions.Compiled);

        private static readonly Regex OnlyYearRex = new Regex("^(D)?(d)?:?(19|2\\d)\\d{2}$", RegexOptions.Compiled);
        private static readonly Regex OnlyYearAndMonthRex = new Regex("^(D)?(d)?:?(19|2\\d)\\d{2}(0[1-9]|1[012])$", RegexOptions.Compiled);
        private static readonly Regex OnlyDateWithoutTimeRex = new Regex("^(D)?(d)?:?(19|2\\d)\\d{2}(0[1-9]|1[012])(0[1-9]|[12]\\d|3[01])$", RegexOptions.Compiled);

        /// <summary>
        /// Turns a raw PDF date string into text that UpdateDates can parse: the 14-digit form
        /// becomes ISO-like, the long textual form has its year moved before the time, and anything
        /// else is returned as it stands.
        /// </summary>
        private static string CoerceAcrobatTimestamp(string value)
        {
            // A trailing newline would otherwise remain part of the value after reformatting.
            if (value.EndsWith("\n"))
            {
                value = value.TrimEnd(new char[] {'\n'});
            }

            // Short values, including the empty string returned for a missing field, go to
            // AddMissingDateTimeParts before any pattern is tried.
            if (value.Length < 14)
            {
                value = High.Pdf.PdfMetadataReader.AddMissingDateTimeParts(value);
            }

            // The digit form is tried first, so a value that matches both patterns is handled as
            // digits.
            if (ToRoundTripRex.Match(value).Success)
            {
                return ToRoundtripLikeFormat(value);
            }

            if (ToUniversalLongRex.Match(value).Success)
            {
                return ToUniversalLongLikeFormat(value);
            }

            return value;
        }

        /// <summary>
        /// Example: Fri May 03 16:53:47 2024 splits into five parts and is rebuilt as Fri May 03
        /// 2024 16:53:47; a value with fewer than five parts is returned unchanged.
        /// </summary>
        private static string ToUniversalLongLikeFormat(string value)
        {
            string[] split = value.Split(' ');
            if (split.Length < 5)
            {
                return value;
            }

            var rebuiltValue = new StringBuilder();
            rebuiltValue.Append(string.Join(" ", split, 0, 3));                                                                 //Fri 03 May   (keep three first chars)
            rebuiltValue.Append(" ");                                                                                           //space (don't forget to add)
            rebuiltValue.Append(split[4]);                                                                                      //2024         (move year before time)
            rebuiltValue.Append(" ");                                                                                           //space (don't forget to add)
            rebuiltValue.Append(split[3]);                                                                                      //16:53:47     (move time)

            return rebuiltValue.ToString();
        }

        /// <summary>
        /// Example: D:20240503165347+02'00' loses its D: prefix and becomes
        /// 2024-05-03T16:53:47+02'00'. Replacing quotes with colons gives
        /// 2024-05-03T16:53:47+02:00:, and trimming the trailing colon gives
        /// 2024-05-03T16:53:47+02:00.
        /// </summary>
        private static string ToRoundtripLikeFormat(string value)
        {
            // Guards the fixed Substring offsets below, which need at least 14 characters.
            if (value.Length < 14)
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            // The D: check ignores case, in line with the optional D or d in the pattern.
            if (value.StartsWith("D:", StringComparison.CurrentCultureIgnoreCase))
            {
                value = value.Substring(2);
            }

            sb.Append(value.Substring(0, 4));
            sb.Append("-");
            sb.Append(value.Substring(4, 2));
            sb.Append("-");
            sb.Append(value.Substring(6, 2));
            sb.Append("T");
            sb.Append(value.Substring(8, 2));
            sb.Append(":");
            sb.Append(value.Substring(10, 2));
            sb.Append(":");
            sb.Append(value.Substring(12, 2));
            // Anything after the seconds, such as a time-zone offset, is copied unchanged before
            // the quotes are handled.
            if (value.Length > 14)
            {
                sb.Append(value.Substring(14));
            }

            string result = sb.ToString();
            if (result.Contains("'"))
            {
                result = result.Replace("'", ":");
                if (result.EndsWith(":"))
                {
                    result = result.TrimEnd(new[] { ':' });
                }
            }

            // A UTC value written as Z00'00' arrives here as Z00:00 and is reduced to Z.
            if (result.EndsWith("Z00:00"))
            {
                result = result.Replace("Z00:00", "Z");
            }

            return result;
        }

        /// <summary>
        /// Wraps a property Hashtable so that lookups never throw and never return null: a null
        /// table, a missing key or a null value all give an empty string.
        /// </summary>
        private class PdfPropertySet
        {
            private Hashtable _props;

            public PdfPropertySet(Hashtable propertySet)
            {
                _props = propertySet;
            }

            public string FieldValue(string fieldName)
            {
                if (_props == null)
                {
                    return string.Empty;
                }

                return _props.ContainsKey(fieldName) ? GetFieldValue(_props, fieldName) : string.Empty;
            }

            public string GetCleanedPdfValue(string value)
            {
                return GetPdfFieldValue(value);
            }

            private static string GetFieldValue(Hashtable meta, string fieldName)
            {
                string value = null;
                if (meta[fieldName] != null)
                {
                    value = meta[fieldName].ToString();
                }

                return GetPdfFieldValue(value);
            }

            /// <summary>
            /// PDF text strings may be UTF-16 with a byte-order mark, which read as Latin-1 text
            /// appears as ÿþ for little-endian or þÿ for big-endian; all other strings are returned
            /// as they are.
            /// </summary>
            private static string GetPdfFieldValue(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return "";
                }

                if (!value.StartsWith("ÿþ") && !value.StartsWith("þÿ"))
                {
                    return value;
                }

                string decoded = "";
                bool isLittleEndian = value.StartsWith("ÿþ");
                // ISO-8859-1 maps each character back to a single byte, which recovers the
                // original bytes so they can be decoded as UTF-16.
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(value);
                // A value that holds only the mark decodes to an empty string.
                if (bytes.Length <= 2)
                {
                    return decoded;
                }

                // Example: þÿ followed by the characters 0x00 and 0x41 gives the bytes FE FF 00
                // 41; skipping the mark leaves 00 41, which big-endian UTF-16 decodes to A.
                bytes = bytes.Skip(2).ToArray();
                decoded = isLittleEndian ? Encoding.Unicode.GetString(bytes) : Encoding.BigEndianUnicode.GetString(bytes);

                // Trailing NUL characters are removed from the decoded text.
                return decoded.TrimEnd('\0');
            }
        }
    }
}
