/*
 * Holds export settings and export progress records, and turns both to and from XML. ExportDetail
 * tracks one operation's totals and message, and serializes through a cached XmlSerializer.
 * ExportConfig starts from constructor defaults. SetDefaults then rewrites those defaults from the
 * parent case and export, and hands the finished config back to the export through
 * SetExportConfig. Stored profiles are read with Deserialize, and IsValidExportProfileString
 * accepts a string only when that call completes without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VELMELIA.GenUtils.Windows;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
#pragma warning disable

namespace IXVARO.Eda.Models
{
    /// <summary>
    /// Progress snapshot for one export operation: Total and Processed start at zero and Operation
    /// starts as Generate.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Operation:{Operation}, Total:{Total}, Processed:{Processed}")]
    public class ExportDetail
    {
        public int Total { get; set; } = 0;
        public int Processed { get; set; } = 0;
        public string Message { get; set; }
        public ExportOperations Operation { get; set; }
        

        public ExportDetail()
        {
            Operation = ExportOperations.Generate;
        }
        
        /// <summary>
        /// Building an XmlSerializer for a type is costly, so one static instance is created once
        /// and reused by Serialize and Deserialize.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer ExportDetailSerializer = 
            new System.Xml.Serialization.XmlSerializer(typeof(ExportDetail));
        
        public static ExportDetail Deserialize(string serializedExportDetail)
        {
            return SerializationHelper.Deserialize<ExportDetail>(serializedExportDetail, ExportDetailSerializer, true);
        }

        internal static string Serialize(ExportDetail detail)
        {
            return SerializationHelper.Serialize(detail, ExportDetailSerializer);
        }


    }
    /// <summary>
    /// Export profile: every public settable property without XmlIgnore is written by XmlSerializer
    /// and read back when a saved profile is loaded.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("v:{ConfigSchemaVersion}, Scope:{ExportScope}")]
    public class ExportConfig
    {
        public const string DefaultNumberingSeed = "00000001";
        public const string DefaultEdrmDateTimeFormat = "s";
        public const string DefaultDatDateFormat = "yyyyMMdd";
        public const string DefaultDatTimeFormat = "HH:mm:ss";
        
        public enum ExportSetOrderBy {Custodian, Session, Source, InventoryNumber, IxvaroBatesNumber}

        public enum EmailItemOrderBy
        {
            SentOnOldestToNewest,
            SentOnNewestToOldest,
            SentDateTimeUsingReceivedInDisplayTZ,
            TimezoneOffsetSenderTime
        }

        public int ConfigSchemaVersion { get; set; }

        public string IxvaroCaseName { get; set; }
        public string IxvaroCaseIni { get; set; }
        public int IxvaroMaxDocOrder { get; set; }
        public bool IncludeEmailsInThread { get; set; }

        /// <summary>
        /// Derived rather than stored: true when any selected export field name begins with the
        /// case-sensitive prefix "ET_", and XmlIgnore keeps it out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool ContainsEmailThreadingFields => ExportFields.Any(x => x.Name.StartsWith("ET_"));
        
        /// <summary>
        /// Same check as above for the "ND_" prefix; it is recomputed from ExportFields on every
        /// read.
        /// </summary>
        [XmlIgnore]
        public bool ContainsNearDupeFields => ExportFields.Any(x => x.Name.StartsWith("ND_"));

        public ExportScopes ExportScope { get; set; } // Scope from which documents will be exported (Reviewset or case wide)
        public List<int> IncludedTagIds { get; set; } // tags used to include export documents (only documents with these tag(s) will be exported)
        public List<int> ExcludedTagIds { get; set; } // tags used to exclude export documents (any document with these tag(s) will not be exported)
        public ExportTargets ExportTargets { get; set; } // Type of export (DAT, text, Summation, etc...)
        public List<ExportField> ExportFields { get; set; } // fields to include in export
        /// <summary>
        /// The XML element name is fixed here, so renaming the property does not break existing XML
        /// that uses OutlookMessageFormat.
        /// </summary>
        [XmlElement(ElementName = "OutlookMessageFormat")]
        public MessageFormats MessageFormat { get; set; }
        [XmlElement(ElementName = "AuxiliaryOutlookMessageFormat")]
        public MessageFormats AuxiliaryMessageFormat { get; set; }
        public string ExportDirectory { get; set; } // Base path to export documents
        public bool DatIncludeFieldNames { get; set; } // if Dat export, weather or not to include field names in first row
        public char DatCommaDelimiter { get; set; } // character delimter in Dat file
        public char DatQuoteDelimiter { get; set; } // character quotation delimter in Dat file
        public char DatNewline { get; set; } // character to replace a newline charcter when encoutered within a Dat field

        /// <summary>
        /// These initializers run before the constructor body, so a deserialized profile without
        /// these elements keeps the Default* formats.
        /// </summary>
        public string EdrmDateTimeFormat { get; set; } = DefaultEdrmDateTimeFormat; // date/time format to be used in EDRM exports
        public string DatDateFormat { get; set; } = DefaultDatDateFormat; // date format to be used in DAT exports
        public string DatTimeFormat { get; set; } = DefaultDatTimeFormat; // time format to be used in DAT exports

        public bool IncludeVolumeInFolderPath { get; set; }
        public bool IncludeTextFiles { get; set; }
        public bool IncludeNativeFiles { get; set; }
        public bool DatGenerateOpt { get; set; }
        public bool IncludeAttachments { get; set; }
        public bool IncludeLotusNotesDxl { get; set; }
        public bool OverwriteExportedFiles { get; set; }
        public bool AlphaNumericNumbering { get; set; }
        public bool NumberAttachments { get; set; }
        public string NumberingSeed { get; set; }
        public string OriginalNumberingSeed { get; set; }
        public bool ExportExtractionFailures { get; set; }
        public int DocumentsPerFolder { get; set; }
        public string SubsetFile { get; set; }
        public bool ExportLocationsAssigned { get; set; }
        public ExportHeaderFormat TextHeaderFormat { get; set; }
        public ExportSetOrderBy[] ExportSetOrderBys { get; set; }
        public bool UseLegacyFolderStructure { get; set; }
        public EmailItemOrderBy EmailSortOrder { get; set; }

        public bool UseNestedFilenames { get; set; } // Produced files should use a slightly nested format

        /// <summary>
        /// XmlSerializer calls this constructor before filling in elements, so any element missing
        /// from stored XML keeps the value set here.
        /// </summary>
        public ExportConfig()
        {
            ConfigSchemaVersion = 1;
            IxvaroCaseIni = "";
            IxvaroCaseName = "";
            ExportDirectory = "";
            IncludedTagIds = new List<int>();
            ExcludedTagIds = new List<int>();
            ExportFields = new List<ExportField>();
            ExportScope = ExportScopes.Filtered;
            IncludeEmailsInThread = false;
            IncludeNativeFiles = true;
            IncludeTextFiles = true;
            IncludeAttachments = true;
            DatIncludeFieldNames = true;
            DatCommaDelimiter = Convert.ToChar(20);
            DatQuoteDelimiter = Convert.ToChar(254);
            DatNewline = Convert.ToChar(174);
            OverwriteExportedFiles = false;
            ExportExtractionFailures = true;
            SubsetFile = "";
            IncludeVolumeInFolderPath = false;
            UseLegacyFolderStructure = true;
            AlphaNumericNumbering = false;
            NumberingSeed = DefaultNumberingSeed;
            OriginalNumberingSeed = "";
            NumberAttachments = false;
            DocumentsPerFolder = 1000;
            MessageFormat = MessageFormats.Native;
            AuxiliaryMessageFormat = MessageFormats.HtmlOrMhtml;
            TextHeaderFormat = ExportHeaderFormat.Legacy;
            UseNestedFilenames = true;
        }

        /// <summary>
        /// Replaces the constructor defaults with settings that depend on the export type, then
        /// stores the result on parentExport. Call it only after the export has a Name and Type,
        /// since both are read here.
        /// </summary>
        public void SetDefaults(IEdaCase parentCase, EdaData.Exports.Export parentExport, bool isApiExport = false)
        {
            // Example: HomeDir "C:\Cases\A" with a safe export name "Q1" gives
            // "C:\Cases\A\$EDA\Exports\Q1"; the name first passes through ToSafeWindowsFileName
            // with "_".
            ExportDirectory = Path.Combine(parentCase.HomeDir, "$EDA", "Exports", parentExport.Name.ToSafeWindowsFileName("_"));
            this.ExportTargets = ExportTargets.None;

            ExportLocationsAssigned = true;
            UseLegacyFolderStructure = false;

            ExportSetOrderBys = new []{ExportSetOrderBy.Custodian, ExportSetOrderBy.Source};

            EmailSortOrder = EmailItemOrderBy.SentOnOldestToNewest;

            // Discovery exports clear ExportDirectory after it was built above, so a caller must
            // supply the location later. Discovery also uses the standard text header and leaves
            // out field names and extraction failures.
            if (parentExport.Type == ExportType.Discovery)
            {
                IncludeTextFiles = true;
                TextHeaderFormat = ExportHeaderFormat.Standard;
                IncludeNativeFiles = true;
                ExportDirectory = string.Empty;
                DatIncludeFieldNames = false;
                DatGenerateOpt = false;
                IncludeAttachments = true;
                ExportExtractionFailures = false;
                IncludeVolumeInFolderPath = false;
                UseNestedFilenames = true;
            }
            else
            {
                // Non-discovery exports take the header format from the case's own default instead
                // of the constructor's Legacy value.
                TextHeaderFormat = parentCase.Properties.ExportHeaderFormatDefault;
                ExportExtractionFailures = true;

                // API exports skip text files and receive no preset fields. Other exports get the
                // six general identification fields below.
                if (isApiExport)
                {
                    IncludeTextFiles = false;
                }
                else
                {
                    string[] exportFieldNames = {
                                                    "EdaId",
                                                    "GUID",
                                                    "ExportNumber",
                                                    "Directory",
                                                    "FileName",
                                                    "FileUri"
                                                };

                    // Pre-increment numbers the fields from 1, so EdaId gets Order 1 and FileUri
                    // gets Order 6. They are appended to any fields already in ExportFields, and
                    // the numbering still starts at 1.
                    int order = 0;
                    foreach (var exportFieldName in exportFieldNames)
                    {
                        ExportFields.Add(new ExportField
                        {
                            Name = exportFieldName,
                            Order = ++order,
                            FieldCategory = FieldCategory.General
                        });
                    }
                }
            }

            // Pushes this finished config onto the export, so every change above must be made
            // before this call.
            parentExport.SetExportConfig(this);

            return;
        }

        internal static ExportConfig Deserialize(string exportConfigSerialized)
        {
            return SerializationHelper.Deserialize<ExportConfig>(exportConfigSerialized, true);
        }

        /// <summary>
        /// When includeXmlDeclaration is false, the output has no leading XML declaration, for
        /// example when the text is embedded in other XML. Both paths use the cached
        /// ConfigSerializer.
        /// </summary>
        internal static string Serialize(ExportConfig config, bool includeXmlDeclaration = true)
        {
            if (!includeXmlDeclaration)
            {
                return SerializationHelper.SerializeOmitDeclaration(config, ConfigSerializer);
            }
            
            return SerializationHelper.Serialize(config, ConfigSerializer);
        }

        /// <summary>
        /// Any exception from Deserialize, whether from malformed XML or from elements that do not
        /// match ExportConfig, yields false instead of propagating. The parsed object is discarded.
        /// </summary>
        public static bool IsValidExportProfileString(string xml)
        {
            try
            {
                ExportConfig.Deserialize(xml);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Static initializers run before any static method of the class is used, so Serialize can
        /// rely on this field even though it is declared last.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer ConfigSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ExportConfig));
    }
}
