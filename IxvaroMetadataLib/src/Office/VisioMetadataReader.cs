/*
 * Reads Visio document properties through Aspose.Diagram into the inherited _items collection,
 * which both public entry points return after wrapping their input in a stream. The diagram is
 * opened and the collection cleared before any flag is checked, so each call replaces the previous
 * result. STANDARD_PROPERTIES adds a fixed set of summary fields, with the application name always
 * "Microsoft Visio". CUSTOM_OFFICE_PROPERTIES adds every custom property, typed through
 * GetPropertyType and given the "Custom Metadata" category.
 */
using Aspose.Diagram;
using IxvaroMetadataLib.Extensions;
using System;
using System.IO;

namespace IxvaroMetadataLib.Office
{
    internal class VisioMetadataReader : OfficeMetadataReaderBase, IMetadataReader
    {

        /// <summary>
        /// Applies the Aspose license once, before the first reader of this type is created.
        /// </summary>
        static VisioMetadataReader()
        {
            License license = new License();
            license.SetLicense("Aspose.Total.NET.lic");
        }

        internal VisioMetadataReader()
        {
        }

        protected override void ExtractMetadata(Stream stream, PropertyFlags flags)
        {
            if (_items == null)
            {
                _items = new DocumentProperties();
            }
            _items.Clear();
            // The diagram is opened whatever the flags are, so an unreadable file throws the
            // library's exception here even when no flag is set.
            Aspose.Diagram.Diagram document = new Aspose.Diagram.Diagram(stream);
            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                _items.Add(new DocumentProperty("NameOfApplication", "Microsoft Visio", PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Keywords", document.DocumentProps.Keywords, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Creator", document.DocumentProps.Creator, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Company", document.DocumentProps.Company, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Category", document.DocumentProps.Category, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Manager", document.DocumentProps.Manager, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Title", document.DocumentProps.Title, PropertyType.String, "", false));
                // These entries are typed DateTime but hold text: an empty string when the stored
                // date is DateTime.MinValue, otherwise local time in 12-hour form such as 02:05:09
                // PM.
                _items.Add(new DocumentProperty("TimeCreated", document.DocumentProps.TimeCreated == DateTime.MinValue ? "" : document.DocumentProps.TimeCreated.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty("Subject", document.DocumentProps.Subject, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("Template", document.DocumentProps.Template, PropertyType.String, "", false));
                _items.Add(new DocumentProperty("ModifiedDate", document.DocumentProps.TimeSaved == DateTime.MinValue ? "" : document.DocumentProps.TimeSaved.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.DateTime, "", false));
                _items.Add(new DocumentProperty("LastPrint", document.DocumentProps.TimePrinted == DateTime.MinValue ? "" : document.DocumentProps.TimePrinted.ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.DateTime, "", false));
            }

            if ((flags & PropertyFlags.CUSTOM_OFFICE_PROPERTIES) > 0)
            {
                foreach (CustomProp item in document.DocumentProps.CustomProps)
                {
                    // Date, string, number and boolean properties get a value; any other custom
                    // type is added with an empty string.
                    DateTime propDate = DateTime.MinValue;
                    PropertyType type = GetPropertyType(item.PropType);
                    string value = string.Empty;
                    if (type == PropertyType.DateTime)
                    {
                        // A non-empty TargetTimeZone sends the value through ToTargetTimeZone,
                        // which treats it as UTC; a null or empty one falls back to the machine's
                        // local zone.
                        if (TargetTimeZone?.Length > 0)
                        {
                            propDate = item.CustomValue.ValueDate.ToTargetTimeZone(TargetTimeZone);
                        }
                        else
                        {
                            propDate = item.CustomValue.ValueDate.ToLocalTime();
                        }
                        // Custom dates keep only the date part, unlike the full timestamp used for
                        // the standard fields.
                        value = propDate.ToString("yyyy-MM-dd");
                    }
                    else if (type == PropertyType.String)
                    {
                        value = item.CustomValue.ValueString;
                    }
                    else if (type == PropertyType.Number)
                    {
                        // Formatted with the current culture, so the decimal separator depends on
                        // the machine.
                        value = item.CustomValue.ValueNumber.ToString();
                    }
                    else if (type == PropertyType.Boolean)
                    {
                        value = item.CustomValue.ValueBool ? "Yes" : "No";
                    }
                    // The type comes from GetPropertyType again; a kind mapped to Object keeps the
                    // empty value set above.
                    _items.Add(new DocumentProperty(item.Name, value, GetPropertyType(item.PropType), "Custom Metadata", true));
                }
            }
        }

        /// <summary>
        /// Translates the four Aspose custom-property kinds to PropertyType; any other kind becomes
        /// Object.
        /// </summary>
        private PropertyType GetPropertyType(PropType propType)
        {
            PropertyType type = PropertyType.Object;
            switch (propType)
            {
                case PropType.Boolean:
                    type = PropertyType.Boolean;
                    break;
                case PropType.Date:
                    type = PropertyType.DateTime;
                    break;
                case PropType.Number:
                    type = PropertyType.Number;
                    break;
                case PropType.String:
                    type = PropertyType.String;
                    break;
                default:
                    type = PropertyType.Object;
                    break;
            }
            return type;
        }

        /// <summary>
        /// The file stream is closed before returning; the returned object is the shared _items,
        /// overwritten on the next call.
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
        /// Same flow for an in-memory buffer, returning the same shared collection.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (var stream = new MemoryStream(buffer))
            {
                ExtractMetadata(stream, flag);
            }
            return _items;
        }

    }
}
