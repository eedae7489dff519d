/*
 * Reads the built-in and custom properties of a Word document through Aspose.Words, and can add
 * Yes/No entries for tracked changes and comments. Both public entry points wrap their input in a
 * stream for ExtractMetadata. That method opens the document, clears the inherited _items
 * collection and fills it according to the flags. AddProperty turns each Aspose property into a
 * string value and a PropertyType, shifting dates to a time zone and joining arrays into
 * comma-separated text.
 */
using Aspose.Words;
using IxvaroMetadataLib.Extensions;
using System;
using System.IO;

namespace IxvaroMetadataLib.Office
{
    internal class WordMetadataReader : OfficeMetadataReaderBase, IMetadataReader
    {
        static WordMetadataReader()
        {
            License license = new License();
            license.SetLicense("Aspose.Total.NET.lic");
        }

        internal WordMetadataReader()
        {
        }

        /// <summary>
        /// Starts from the value's ToString text and overrides it only for dates, booleans and the
        /// two array kinds.
        /// </summary>
        private void AddProperty(Aspose.Words.Properties.DocumentProperty property, string category = "", bool IsCustomProperty = false)
        {
            DateTime propDate = DateTime.MinValue;
            PropertyType type = GetPropertyType(property.Type);
            string value = property.Value.ToString();
            if (type == PropertyType.DateTime)
            {
                // A non-empty TargetTimeZone treats the stored time as UTC and converts it to that
                // zone; otherwise the machine's local zone is used.
                if (TargetTimeZone?.Length > 0)
                {
                    propDate = property.ToDateTime().ToTargetTimeZone(TargetTimeZone);
                }
                else
                {
                    propDate = property.ToDateTime().ToLocalTime();
                }

                // Custom dates keep only the yyyy-MM-dd part, while built-in ones keep the time in
                // 12-hour form with an AM/PM designator.
                if (IsCustomProperty)
                {
                    value = propDate.ToString("yyyy-MM-dd");
                }
                else
                {
                    value = propDate.ToString("yyyy-MM-dd hh:mm:ss tt");
                }
            }
            else if (type == PropertyType.Boolean)
            {
                value = property.ToBool() ? "Yes" : "No";
            }
            else if (type == PropertyType.Object)
            {
                // Arrays are recognised by runtime type name: {"a","b"} as string[] becomes "a, b"
                // typed StringArray, while any other object keeps its ToString text and the Object
                // type.
                string strtype = property.Value.GetType().Name;
                if (strtype.CompareTo("Object[]") == 0)
                {
                    object[] list = (object[])property.Value;
                    value = string.Join(", ", list);
                    type = PropertyType.ObjectArray;
                }
                else if (strtype.CompareTo("String[]") == 0)
                {
                    string[] list = (string[])property.Value;
                    value = string.Join(", ", list);
                    type = PropertyType.StringArray;
                }
            }
            _items.Add(new DocumentProperty(property.Name.ToString(), value, type, category, IsCustomProperty));
        }

        protected override void ExtractMetadata(Stream stream, PropertyFlags flags)
        {
            Document document = null;
            // The document is opened before _items is cleared, so a failed open leaves the
            // previous call's results in place.
            try
            {
                document = new Document(stream);
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception is not attached.
                throw new Exception(String.Format("Unable to open the MS Word document.\n<Error>: {0}", ex.Message));
            }
            if (_items == null)
            {
                _items = new DocumentProperties();
            }
            _items.Clear();
            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                foreach (Aspose.Words.Properties.DocumentProperty property in document.BuiltInDocumentProperties)
                {
                    AddProperty(property, "Office Properties");
                }
            }
            if ((flags & PropertyFlags.CUSTOM_OFFICE_PROPERTIES) > 0)
            {
                foreach (Aspose.Words.Properties.DocumentProperty property in document.CustomDocumentProperties)
                {
                    AddProperty(property, "Custom Metadata", true);
                }
            }
            // These two checks compare the masked value with the flag itself, which for a
            // single-bit flag matches the > 0 tests above.
            if ((flags & PropertyFlags.DETECT_TRACK_CHANGES) == PropertyFlags.DETECT_TRACK_CHANGES)
            {
                string value = document.HasRevisions ? "Yes" : "No";
                _items.Add(new DocumentProperty("HasTrackChanges", value, PropertyType.String, "Office Properties", false));
            }
            if ((flags & PropertyFlags.DETECT_COMMENTS) == PropertyFlags.DETECT_COMMENTS)
            {
                HasComments(document);
            }
        }

        private void HasComments(Document document)
        {
            // The second argument makes the search cover all descendants, so comments anywhere in
            // the document count.
            string value = document.GetChildNodes(NodeType.Comment, true).Count > 0 ? "Yes" : "No";
            _items.Add(new DocumentProperty("HasComments", value, PropertyType.String, "Office Properties", false));
        }

        /// <summary>
        /// Maps the four basic Aspose property types; anything else becomes Object, and AddProperty
        /// refines that for arrays.
        /// </summary>
        private PropertyType GetPropertyType(Aspose.Words.Properties.PropertyType propertyType)
        {
            PropertyType type = PropertyType.Object;
            switch (propertyType)
            {
                case Aspose.Words.Properties.PropertyType.Boolean:
                    type = PropertyType.Boolean;
                    break;
                case Aspose.Words.Properties.PropertyType.DateTime:
                    type = PropertyType.DateTime;
                    break;
                case Aspose.Words.Properties.PropertyType.Number:
                    type = PropertyType.Number;
                    break;
                case Aspose.Words.Properties.PropertyType.String:
                    type = PropertyType.String;
                    break;
                default:
                    type = PropertyType.Object;
                    break;
            }
            return type;
        }

        /// <summary>
        /// The file stream is closed before returning; the returned object is the reader's shared
        /// _items, refilled on the next call.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag)
        {
            using (var stream = File.OpenRead(filename))
            {
                ExtractMetadata(stream, flag);
            }
            return _items;
            
        }

        /// <summary>
        /// Same flow over an in-memory buffer.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (var stream = new MemoryStream(buffer)) {
                ExtractMetadata(stream, flag);
            }
            return _items;
        }
    }
}
