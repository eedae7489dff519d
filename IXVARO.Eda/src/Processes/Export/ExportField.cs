/*
 * Describes one output column of an export, plus the attribute that marks properties as
 * exportable. ExportDocument's static setup reflects over ExportLoadFileDocument's public
 * properties that carry ExportFieldAttribute, builds ExportField entries from them, and fills
 * category and short-name dictionaries keyed by property name. ShortAlias reads that short-name
 * dictionary back to fit names into MaxShortAliasLength characters.
 */
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Processes.Export
{
    public class ExportField
    {
        public const int MaxShortAliasLength = 12;

        internal ExportField()
        {
            // Starts empty so components can be added without a null check; Clone gets its own
            // empty list the same way.
            ComponentExportFields = new List<ExportField>();
        }

        public string Name { get; set; }
        /// <summary>
        /// If left blank, returns the Name property.
        /// </summary>
        public string Alias 
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_alias))
                    return _alias;
                else 
                    return Name;
            }
            set { _alias = value; }
        }

        /// <summary>
        /// If the exported alias is longer than MaxShortAliasLength, checks the ExportDocument.SystemShortNames
        /// Dictionary, then truncates the existing Alias.
        /// </summary>
        public string ShortAlias
        {
            get
            {
                // Example: with Alias "ConversationTopic" (17 characters), the lookup by Name in
                // SystemShortNames gives "ConvTopic"; with no entry, the result is "Conversation",
                // its first 12 characters. Because the lookup uses Name, a long custom alias still
                // yields the system short name.
                if (Alias.Length <= MaxShortAliasLength)
                    return Alias;

                var shortName = ExportDocument.SystemShortNames.GetValueOrDefault(Name, null);
                if (!string.IsNullOrWhiteSpace(shortName)) return shortName;

                return Alias.Left(MaxShortAliasLength);
            }
        }
        public int Order { get; set; }
        public ExportFieldTypes FieldType { get; set; }
        public FieldCategory FieldCategory { get; set; }
        public List<ExportField> ComponentExportFields { get; set; }
        public char CustomFieldDelimiter { get; set; }

        public static ExportField GetExportField(string name, int order, FieldCategory fieldCategory, ExportFieldTypes fieldType)
        {
            return new ExportField()
                       {
                           Name = name,
                           Order =  order,
                           FieldType = fieldType,
                           FieldCategory = fieldCategory
                       };
        }

        public ExportField Clone()
        {
            // Copies only name, order, type and category; alias, delimiter and components start
            // fresh.
            return new ExportField()
                       {
                           Name = Name,
                           Order = Order,
                           FieldType = FieldType,
                           FieldCategory = FieldCategory
                       };
        }

        private string _alias;
    }

    public class ExportFieldAttribute : Attribute
    {
        public string Category { get; set; }
        public string ShortName { get; set; }
        public ExportFieldTypes Type { get; set; }

        /// <summary>
        /// Every overload ends in the three-argument constructor, which defaults the type to String
        /// and the short name to "". The setup treats that empty short name as no short name.
        /// </summary>
        public ExportFieldAttribute(string category) : this(category, "")
        {
        }

        public ExportFieldAttribute(string category, string shortName)
            : this(category, ExportFieldTypes.String, shortName)
        {
        }

        public ExportFieldAttribute(string category, ExportFieldTypes type) : this(category, type, "")
        {
        }

        public ExportFieldAttribute(string category, ExportFieldTypes type, string shortName)
        {
            Type = type;
            Category = category;
            ShortName = shortName;
        }
    }
}
