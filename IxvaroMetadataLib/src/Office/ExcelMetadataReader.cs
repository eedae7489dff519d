/*
 * Reads an Excel workbook from a file path or a byte buffer and turns its built-in and custom
 * document properties into the shared DocumentProperties collection. It can also add Yes/No
 * findings about revisions, comments, hidden rows or columns and hidden sheets. The workbook is
 * opened on a separate thread that the caller waits on for at most 60 seconds. That thread and the
 * caller share only the instance fields for the input stream, the opened workbook, a completion
 * flag and a captured exception. After opening, the flags decide which groups of entries are
 * added, and the workbook is disposed; the collection handed back is the reader's own field,
 * cleared and refilled on every extraction.
 */
using System;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using System.Diagnostics.Contracts;
using System.Threading;
using System.IO;
using System.Text;
using Aspose.Cells.Properties;
using IxvaroMetadataLib.Extensions;

namespace IxvaroMetadataLib.Office
{
    class ExcelMetadataReader : OfficeMetadataReaderBase, IMetadataReader
    {
        /// <summary>
        /// Set by the opening thread and read by ExtractMetadata after the join; disposed and reset
        /// to null at the end of an extraction that gets this far.
        /// </summary>
        private Workbook _workbook;
        /// <summary>
        /// Set true by the opening thread in its finally block whether or not the open succeeded,
        /// so a false value after the join means the wait ran out.
        /// </summary>
        private bool _threadCompleted;
        /// <summary>
        /// Holds the input stream, not a name; it is assigned before the thread starts so that
        /// OpenWorkbook reads the stream of the current call.
        /// </summary>
        private Stream _fileName;
        /// <summary>
        /// Cleared before each start so an error from an earlier call is not reported again; a
        /// non-null value after the join becomes the "Unable to open" error.
        /// </summary>
        private Exception _threadException;

        /// <summary>
        /// The static constructor applies the license file once, before the first instance of this
        /// type is used.
        /// </summary>
        static ExcelMetadataReader()
        {
            License excelAsposeLicense = new License();
            excelAsposeLicense.SetLicense("Aspose.Total.NET.lic");
        }

        internal ExcelMetadataReader()
        {

        }

        public DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag)
        {
            //// Fix for exclusively opened files.
            using (FileStream fs = File.OpenRead(filename))
            {
                // The stream is disposed when the using block ends, so the workbook must be fully
                // read inside ExtractMetadata; the returned collection is the same object that the
                // next call clears.
                this.ExtractMetadata(fs, flag);
            }

            return _items;
        }

        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                ExtractMetadata(ms, flag);
            }

            return _items;
        }

        protected override void ExtractMetadata(Stream fileName, PropertyFlags flags)
        {
            try
            {
                // OpenWorkbook runs on its own thread; ExtractMetadata is the only place that
                // starts it and waits on it.
                Thread workbookOpeningProcess = new Thread(OpenWorkbook);

                _fileName = fileName;
                _threadException = null;
                workbookOpeningProcess.Start();

                // We will wait 60 seconds for extraction of metadata, 
                // and if it'll exceed , we'll kill the process.
                TimeSpan timeout = new TimeSpan(0, 0, 60);
                // Join returns when the thread ends or after 60 seconds, whichever comes first;
                // the fields checked below tell the two outcomes apart.
                workbookOpeningProcess.Join(timeout);
                if (_items == null)
                {
                    _items = new DocumentProperties();
                }

                // The collection is emptied before any error is thrown, so a failed call leaves an
                // empty collection rather than the previous file's properties.
                _items.Clear();

                if (_threadException != null)
                {
                    // Only the message of the thread's exception is carried over, and the outer
                    // catch wraps it once more with the "Unable to open" prefix.
                    throw new Exception(_threadException.Message);
                }

                if (!_threadCompleted)
                {
                    // The timeout error raised here passes through the catch below as well, so
                    // callers see it with the same prefix as open failures.
                    workbookOpeningProcess.Abort();
                    throw new Exception("Timeout occurred performing custom metadata extraction."); // Timeout is a known failure relation to metadata extraction
                }
            }
            catch (Exception exception)
            {
                throw new Exception(string.Format("Unable to open the MS Excel Workbook.\n<Error>: {0}", exception.Message));
            }

            // A null workbook here means there was no exception and no timeout but nothing was
            // opened; the collection is then returned empty.
            if (_workbook == null)
            {
                return;
            }

            // This is when we extract the standard metadata
            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                // Built-in properties go in with an empty category and are not marked custom, so
                // their dates keep the time part.
                foreach (Aspose.Cells.Properties.DocumentProperty property in _workbook.Worksheets.BuiltInDocumentProperties)
                {
                    AddProperty(property, "");
                }
            }

            if ((flags & PropertyFlags.CUSTOM_OFFICE_PROPERTIES) > 0)
            {
                // Custom properties are tagged "Custom Metadata" and flagged custom, which makes
                // AddProperty format their dates as a date only.
                foreach (Aspose.Cells.Properties.DocumentProperty property in _workbook.Worksheets.CustomDocumentProperties)
                {
                    AddProperty(property, "Custom Metadata", true);
                }
            }

            // Detection results are added after the property lists, so they come last in the
            // collection.
            DetectProperties(_workbook, flags);

            // Clearing the field keeps the null check above from seeing this workbook on a later
            // call.
            _workbook?.Dispose();
            _workbook = null;
        }

        /// <summary>
        /// Converts one Aspose property into a DocumentProperty, choosing the string form from the
        /// mapped type; types other than date, boolean, string or blob keep the value's ToString
        /// result.
        /// </summary>
        private void AddProperty(Aspose.Cells.Properties.DocumentProperty property, string category = "", bool IsCustomProperty = false)
        {
            DateTime iConvertedDate = DateTime.MinValue;
            // Aspose types without a case in GetPropertyType map to Other and keep the plain
            // ToString value.
            PropertyType type = this.GetPropertyType(property.Type);

            // Fixed issues where 'Proporties' object was not accessible in hosting code. The format is available now inside value object.
            string sValue = property.Value.ToString();

            if (type == PropertyType.DateTime)
            {
                // Adding target timezone check
                if (TargetTimeZone?.Length > 0)
                {
                    // The conversion into the named zone is done by an extension method; when no
                    // zone is set, the machine's local time is used instead.
                    iConvertedDate = property.ToDateTime().ToTargetTimeZone(TargetTimeZone);
                }
                else
                {
                    iConvertedDate = property.ToDateTime().ToLocalTime();
                }

                //// Caution: Do not change the tokens below. "yyyy-MM-dd hh:mm:ss tt" is the standard date format, coming as a default from Aspose.
                //// This need to remain intact for data search functions.
                //// Making condition for custom properties
                if (IsCustomProperty)
                {
                    sValue = iConvertedDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    // Built-in dates use a 12-hour clock with AM/PM, so a time of 15:05:00 is
                    // written as "03:05:00 PM" after the date part.
                    sValue = iConvertedDate.ToString("yyyy-MM-dd hh:mm:ss tt");
                }
            }
            else if (type == PropertyType.Boolean)
            {
                // Booleans become "Yes" or "No", the same wording the detection entries use.
                sValue = property.ToBool() ? "Yes" : "No";
            }
            else if (type == PropertyType.String || type == PropertyType.Blob)
            {
                // The branch is chosen from the runtime type name of the value, so an array of any
                // other element type keeps its ToString result and its original type.
                string sValueType = property.Value.GetType().Name;
                if (sValueType.CompareTo("Object[]") == 0)
                {
                    Object[] arrValue = (Object[])property.Value;
                    // Items are joined with a comma and a space, so {"a","b"} gives "a, b", and
                    // the type changes to the matching array kind.
                    sValue = string.Join(", ", arrValue);
                    type = PropertyType.ObjectArray;
                }
                else if (sValueType.CompareTo("String[]") == 0)
                {
                    string[] arrValue = (string[])property.Value;
                    sValue = string.Join(", ", arrValue);
                    type = PropertyType.StringArray;
                }
                else if (sValueType.CompareTo("Byte[]") == 0)
                {
                    UnicodeEncoding uniEncoding = new UnicodeEncoding();
                    byte[] arrValue = (byte[])property.Value;
                    sValue = uniEncoding.GetString(arrValue);
                    sValue = sValue.Replace("\0", "");
                    sValue = sValue.Replace("\u0003", "");
                    type = PropertyType.ObjectArray;
                }

            }

            // The property's own name is the key, and the category comes from the caller.
            _items.Add(new DocumentProperty(property.Name.ToString(), sValue, type, category, IsCustomProperty));
        }

        /// <summary>
        /// Adds one Yes/No entry under "Office Properties" for each detection flag that is set;
        /// flags that are not set add nothing.
        /// </summary>
        private void DetectProperties(Workbook workbook, PropertyFlags flags)
        {
            if ((flags & PropertyFlags.DETECT_TRACK_CHANGES) > 0)
            {
                string data = workbook.HasRevisions ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasTrackChanges", data, PropertyType.String, "Office Properties", false));
            }

            if ((flags & PropertyFlags.DETECT_COMMENTS) > 0)
            {
                string data = HasComments(workbook) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasComments", data, PropertyType.String, "Office Properties", false));
            }

            if ((flags & PropertyFlags.DETECT_HIDDEN_ROWCOL) > 0)
            {
                string data = HasHiddenRowCol(workbook) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasHiddenRowCol", data, PropertyType.String, "Office Properties", false));
            }

            if ((flags & PropertyFlags.DETECT_HIDDEN_SHEET) > 0)
            {
                string data = HasHiddenWorksheet(workbook) ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasHiddenSheet", data, PropertyType.String, "Office Properties", false));
            }
        }

        /// <summary>
        /// Maps the Aspose property type onto the library's own PropertyType; any value not listed
        /// maps to Other.
        /// </summary>
        private PropertyType GetPropertyType(Aspose.Cells.Properties.PropertyType propertyType)
        {
            PropertyType type = PropertyType.Other;
            switch (propertyType)
            {
                case Aspose.Cells.Properties.PropertyType.Boolean:
                    type = PropertyType.Boolean;
                    break;
                case Aspose.Cells.Properties.PropertyType.DateTime:
                    type = PropertyType.DateTime;
                    break;
                case Aspose.Cells.Properties.PropertyType.Number:
                    type = PropertyType.Number;
                    break;
                case Aspose.Cells.Properties.PropertyType.String:
                    type = PropertyType.String;
                    break;
                case Aspose.Cells.Properties.PropertyType.Double:
                    type = PropertyType.Double;
                    break;
                case Aspose.Cells.Properties.PropertyType.Blob:
                    type = PropertyType.Blob;
                    break;
            }

            return type;
        }

        /// <summary>
        /// True as soon as any worksheet holds at least one comment; a workbook with no sheets
        /// gives false.
        /// </summary>
        private bool HasComments(Aspose.Cells.Workbook workbook)
        {
            foreach (Aspose.Cells.Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Comments.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On each sheet, checks columns 0 to MaxDataColumn and rows 0 to MaxDataRow, so only rows
        /// and columns inside the used data range are examined; it returns at the first hidden one.
        /// </summary>
        private bool HasHiddenRowCol(Aspose.Cells.Workbook workbook)
        {
            foreach (Aspose.Cells.Worksheet sheet in workbook.Worksheets)
            {
                int maxCols = 0;
                int maxRows = 0;
                maxCols = sheet.Cells.MaxDataColumn;
                maxRows = sheet.Cells.MaxDataRow;

                // When MaxDataColumn is negative, this loop does not run.
                for (int i = 0; i <= maxCols; i++)
                {
                    if (sheet.Cells.Columns[i].IsHidden)
                    {
                        return true;
                    }
                }

                for (int i = 0; i <= maxRows; i++)
                {
                    if (sheet.Cells.Rows[i].IsHidden)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A sheet counts only when it is not visible and its visibility type is Hidden or
        /// VeryHidden.
        /// </summary>
        private bool HasHiddenWorksheet(Aspose.Cells.Workbook workbook)
        {
            foreach (Aspose.Cells.Worksheet workSheet in workbook.Worksheets)
            {
                if (!workSheet.IsVisible)
                {
                    if (workSheet.VisibilityType == VisibilityType.Hidden || workSheet.VisibilityType == VisibilityType.VeryHidden)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread started by ExtractMetadata and never lets an exception escape;
        /// any error is stored for the caller instead.
        /// </summary>
        private void OpenWorkbook()
        {
            try
            {
                LoadOptions opts = new LoadOptions();
                opts.MemorySetting = MemorySetting.MemoryPreference;
                // Reset here so the caller's check reflects this run; the finally block sets it
                // back to true once opening ends in any way.
                _threadCompleted = false;
                _workbook = new Workbook(_fileName);
            }
            catch (Exception exception)
            {
                _threadException = exception;
            }
            finally
            {
                _threadCompleted = true;
            }
        }
    }
}
