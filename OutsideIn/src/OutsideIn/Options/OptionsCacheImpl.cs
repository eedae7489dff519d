/*
 * Holds the conversion options for an export job in two dictionaries, one for the current source
 * file and one cumulative across files, and later pushes them to the engine link. Each typed
 * setter first checks its argument where it has a check, then calls AddOptionToCache, which writes
 * the same value into both dictionaries and records any special-option flag. Each typed getter
 * reads only the cumulative dictionary and falls back to the option's declared default.
 * Source-file calls create or reuse the per-file record and copy the cumulative options into it,
 * so later files inherit earlier settings. At export time SetOptions(hdoc, scope) either sends the
 * set options as one JSON string, or sends each option of the given scope and then
 * SetSpecialOptions, which builds composite engine values from several getters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;



using OILink.API;
using OutsideIn.Common;
using OutsideIn.Common.Interface;



namespace OutsideIn.Options
{
    /// <summary>
    /// Implements OptionsCache as a fluent builder: every setter returns this so calls can be
    /// chained. Option values are not kept in per-option fields; they live in the SourceFileInfo
    /// records below. The link, handle and destination fields are protected, so derived classes can
    /// reach them directly.
    /// </summary>
    internal class OptionsCacheImpl : OptionsCache
    {
        /// <summary>
        /// Each SetSourceFile or AddSourceFile call appends the current m_srcInfo object here.
        /// SetSourceFile clears the list first, so it begins a new batch of sources, while
        /// AddSourceFile extends the existing batch.
        /// </summary>
        protected List<SourceFileInfo> m_srcInfoList;        // Original Input Source file info
        /// <summary>
        /// Receives every option write together with m_cumulativeInfo. After the first source-file
        /// call, each later source-file call replaces it with a fresh record and fills that record
        /// from the cumulative set.
        /// </summary>
        protected SourceFileInfo m_srcInfo;                  // Current Source file info
        /// <summary>
        /// Read by every typed getter and by all the engine push methods. It persists across source
        /// files, so an option set once keeps applying to every later file until it is overwritten.
        /// </summary>
        protected SourceFileInfo m_cumulativeInfo;           // Topmost context level source file info and options and overrides thereafter
        /// <summary>
        /// Used by SetOptions, SetSpecialOptions, SetCustomOptions and SetMetricsFilename, which
        /// dereference it directly, so it must be assigned before any push. SetConversionId is the
        /// one method here that checks it for null first.
        /// </summary>
        protected IOILink m_lnk;                                 // Link instance to engine
        /// <summary>
        /// Handle used by SetCustomOptions and by the per-option loop in SetOptions.
        /// SetSpecialOptions instead uses the handle passed to it as an argument.
        /// </summary>
        protected IOIHandle m_hdoc;                          // Current Document being processed
        /// <summary>
        /// Set to Name by the FileInfo destination overload and to Stream by the stream overload.
        /// It tells which of m_dstFile or m_dstStream holds the current target, because neither
        /// overload clears the other field.
        /// </summary>
        protected IO_FILETYPE m_dstFileType;             // Destination Filetype
        protected IFileFormat m_srcFileId;                   // Input file format 
        /// <summary>
        /// Meaningful only while m_dstFileType is Name.
        /// </summary>
        protected FileInfo m_dstFile;                        // Destination file information
        /// <summary>
        /// Built by SetDestinationFile(Stream, string), and only after the stream passes its read,
        /// write and seek checks.
        /// </summary>
        protected IBasicIO m_dstStream;                      // Destination IO Stream for IFullChain methods
        /// <summary>
        /// Assigned by both SetDestinationFormat overloads, returned by GetDestinationFormat, and
        /// carried over by the copy constructor.
        /// </summary>
        protected IFileFormat m_dstFileId;                   // Output file format 

        /// <summary>
        /// Set to true by the AddSourceFile overload that takes a stream and a file name; the other
        /// AddSourceFile overloads leave it unchanged.
        /// </summary>
        protected bool m_bNextFile;                         // Flag that indicates we are processing multiple files.
        /// <summary>
        /// Starts true and is set to true again by SetupSourceFile and SetSourceFormat whenever the
        /// source or its declared format changes.
        /// </summary>
        protected bool m_bDirtyFlag = true;                 // whether or not the cache requires options refresh
        /// <summary>
        /// Recomputed in SetSpecialOptions while feature toggles are sent to the link. When it is
        /// true, the exporter's ExportTimeout is sent right after the toggles.
        /// </summary>
        protected bool ShouldSendTimeoutValue;              // Whether or not the job timeout value should be sent to OI.
        /// <summary>
        /// Compared by exact, case-sensitive string equality against each toggle name the link
        /// returns. Only a match whose toggle the provider reports as enabled sets
        /// ShouldSendTimeoutValue.
        /// </summary>
        private const string JOBOBJECTTIMEOUT_TOGGLENAME = @"Relativity.OI.Export.EnableOILinkJobTimeLimitToggle";
                                                            // Name of the export time limit function feature toggle

        protected PageInformationValues _EndPageInfoRequirements;
        /// <summary>
        /// Engine configuration behind ProcessMemoryLimit. While it is null, reads return the
        /// default limit and writes are ignored. The copy constructor shares the same object.
        /// </summary>
        protected OILink.API.IOILinkConfiguration _OILinkConfig = null;
        /// <summary>
        /// Equals the offset value that the TimeZoneOffset summary gives for keeping a file's
        /// native time zone.
        /// </summary>
        public const int TimeZoneOffset_UseNative = 61440;

        const int SCCIDTYPE_STRING = 65536;
        const int SCCIDTYPE_OPTION = 262144;
        const int OILINK_CUSTOM_OPTION = 268435456;
        /// <summary>
        /// Identifier under which SetCustomOptions sends the Lotus Notes ID file path, which
        /// happens only when a path has been set.
        /// </summary>
        const int OILINK_NOTESID_OPTIONID = 268697601;
        /// <summary>
        /// Identifier under which SetCustomOptions sends the exporter password list on every call,
        /// including when the list is null.
        /// </summary>
        const int OILINK_PASSWORD_OPTIONID = 268697602;
        /// <summary>
        /// Identifier for the last piece of the feature-toggle string, or for an empty string when
        /// the link reports no toggles.
        /// </summary>
        const int OILINK_FEATURETOGGLES_OPTIONID = 268697603;
        /// <summary>
        /// Identifier under which SetCustomOptions sends the allowed URL list on every call,
        /// including when the list is null.
        /// </summary>
        const int OILINK_ALLOWED_URLS_OPTIONID = 268697604;

        /// <summary>
        /// Template I/O object created by SetExportTemplate. The copy constructor shares this same
        /// object rather than opening the template again.
        /// </summary>
        protected IBasicIO m_templateio;



        /// <summary>
        /// IDRUnit::IDRGetMaxLogLevel
        /// Retrieve the log level
        /// </summary>
        public Options.OILogLevel MaxLogLevel
        {
            get { return GetMaxLogLevel(); }
            // Assignment goes through SetMaxLogLevel, so the enum check also guards the property
            // form.
            set { SetMaxLogLevel(value); }
        }
        /// <summary>
        /// The enum check throws before AddOptionToCache runs. A rejected value therefore leaves
        /// the previously cached level unchanged in both records.
        /// </summary>
        public OptionsCache SetMaxLogLevel (Options.OILogLevel MaxLogLevel)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.OILogLevel), MaxLogLevel))
                throw new OutsideInException("Invalid Enumeration value for type Options.OILogLevel");
            AddOptionToCache(Options.MaxLogLevel, MaxLogLevel);
            return (this);
        }
        /// <summary>
        /// Reads the cumulative record only. When no level has been set it unboxes
        /// Options.MaxLogLevel.GetDefault(), so callers get the declared default rather than an
        /// exception for a missing key.
        /// </summary>
        public Options.OILogLevel GetMaxLogLevel()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.MaxLogLevel)) 
                return (Options.OILogLevel)m_cumulativeInfo.m_optionsCache[Options.MaxLogLevel];
            else
                return (Options.OILogLevel)Options.MaxLogLevel.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDefaultInputCharacterSet
        /// Retrieve the default input character set on the unit. If this returns UNIT_INPUT_CHARACTER_SET_UNKNOWN the engine will be used to automatically detect the input character set
        /// </summary>
        public Options.DefaultInputCharacterSetValue DefaultInputCharacterSet
        {
            get { return GetDefaultInputCharacterSet(); }
            // Uses the setter method, so property assignment is validated the same way.
            set { SetDefaultInputCharacterSet(value); }
        }
        /// <summary>
        /// Validated against DefaultInputCharacterSetValue before caching. The cached object is the
        /// boxed enum, which is the exact type the getter unboxes to.
        /// </summary>
        public OptionsCache SetDefaultInputCharacterSet (Options.DefaultInputCharacterSetValue DefaultInputCharacterSet)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.DefaultInputCharacterSetValue), DefaultInputCharacterSet))
                throw new OutsideInException("Invalid Enumeration value for type Options.DefaultInputCharacterSetValue");
            AddOptionToCache(Options.DefaultInputCharacterSet, DefaultInputCharacterSet);
            return (this);
        }
        /// <summary>
        /// With no cached entry, the option's declared default is returned. That default is read
        /// again on each call rather than stored.
        /// </summary>
        public Options.DefaultInputCharacterSetValue GetDefaultInputCharacterSet()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DefaultInputCharacterSet)) 
                return (Options.DefaultInputCharacterSetValue)m_cumulativeInfo.m_optionsCache[Options.DefaultInputCharacterSet];
            else
                return (Options.DefaultInputCharacterSetValue)Options.DefaultInputCharacterSet.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetUnmappableCharacter
        /// Retrieve the unmappable character on the unit. This character will be inserted if input character A cannot be converted to character set B, A!=B if this is not specified the engine will use the '?' character.
        /// </summary>
        public ushort UnmappableCharacter
        {
            get { return GetUnmappableCharacter(); }
            set { SetUnmappableCharacter(value); }
        }
        /// <summary>
        /// No range check: any ushort is stored as a boxed ushort, which matches the (ushort)
        /// unboxing in the getter. A boxed int under this key would make that cast throw
        /// InvalidCastException.
        /// </summary>
        public OptionsCache SetUnmappableCharacter (ushort UnmappableCharacter)
        {
            AddOptionToCache(Options.UnmappableCharacter, UnmappableCharacter);
            return (this);
        }
        /// <summary>
        /// Returns the cached code unit or the declared default. The summary's fallback to '?'
        /// applies when nothing is sent, so an explicit value here overrides it.
        /// </summary>
        public ushort GetUnmappableCharacter()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.UnmappableCharacter)) 
                return (ushort)m_cumulativeInfo.m_optionsCache[Options.UnmappableCharacter];
            else
                return (ushort)Options.UnmappableCharacter.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetUnicodeByteOrder
        /// Retrieve the unicode byte order on the unit. This will determine the output byte order of conversions to UTF-16, UTF-32.
        /// </summary>
        public Options.UnicodeByteOrderValue UnicodeByteOrder
        {
            get { return GetUnicodeByteOrder(); }
            set { SetUnicodeByteOrder(value); }
        }
        /// <summary>
        /// An out-of-range cast such as (UnicodeByteOrderValue)99 is rejected by IsValidEnum with
        /// OutsideInException before either record changes.
        /// </summary>
        public OptionsCache SetUnicodeByteOrder (Options.UnicodeByteOrderValue UnicodeByteOrder)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.UnicodeByteOrderValue), UnicodeByteOrder))
                throw new OutsideInException("Invalid Enumeration value for type Options.UnicodeByteOrderValue");
            AddOptionToCache(Options.UnicodeByteOrder, UnicodeByteOrder);
            return (this);
        }
        /// <summary>
        /// Reads the byte order from the cumulative record. Per-file records are never consulted by
        /// getters.
        /// </summary>
        public Options.UnicodeByteOrderValue GetUnicodeByteOrder()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.UnicodeByteOrder)) 
                return (Options.UnicodeByteOrderValue)m_cumulativeInfo.m_optionsCache[Options.UnicodeByteOrder];
            else
                return (Options.UnicodeByteOrderValue)Options.UnicodeByteOrder.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetOutputCharacterSet
        /// Retrieve the output character set on the unit. This will be the target capacity for the output for conversions.
        /// </summary>
        public Options.OutputCharacterSetValue OutputCharacterSet
        {
            get { return GetOutputCharacterSet(); }
            set { SetOutputCharacterSet(value); }
        }
        /// <summary>
        /// Follows the validate-then-cache pattern. A second call with a different valid value
        /// replaces the first in both records, because AddOptionToCache removes any existing entry
        /// first.
        /// </summary>
        public OptionsCache SetOutputCharacterSet (Options.OutputCharacterSetValue OutputCharacterSet)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.OutputCharacterSetValue), OutputCharacterSet))
                throw new OutsideInException("Invalid Enumeration value for type Options.OutputCharacterSetValue");
            AddOptionToCache(Options.OutputCharacterSet, OutputCharacterSet);
            return (this);
        }
        /// <summary>
        /// Unboxes to OutputCharacterSetValue. JSON input reaches the cache through SetOptions
        /// after GetObjectFromStringAndDataType has converted a name or number to this enum type.
        /// </summary>
        public Options.OutputCharacterSetValue GetOutputCharacterSet()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.OutputCharacterSet)) 
                return (Options.OutputCharacterSetValue)m_cumulativeInfo.m_optionsCache[Options.OutputCharacterSet];
            else
                return (Options.OutputCharacterSetValue)Options.OutputCharacterSet.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetOutputChangeTracking
        /// Retrieve change tracking (track changes / revision) marks output mode in converted document.
        /// 
        /// If this value is set false or the method fails the converted document may not show changes made to the original document.
        /// </summary>
        public bool OutputChangeTracking
        {
            get { return GetOutputChangeTracking(); }
            set { SetOutputChangeTracking(value); }
        }
        /// <summary>
        /// No validation is needed for a bool. Setting false still creates a cache entry, so false
        /// is then pushed explicitly rather than left to the engine.
        /// </summary>
        public OptionsCache SetOutputChangeTracking (bool OutputChangeTracking)
        {
            AddOptionToCache(Options.OutputChangeTracking, OutputChangeTracking);
            return (this);
        }
        /// <summary>
        /// When nothing is cached, the declared default decides whether change tracking is on.
        /// </summary>
        public bool GetOutputChangeTracking()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.OutputChangeTracking)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.OutputChangeTracking];
            else
                return (bool)Options.OutputChangeTracking.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetEnableSearchableImages
        /// Retrieve if natives should be transformed with OCR text layer 
        /// 
        /// If this value is set to true natives will be transformed with OCR text layer.
        /// </summary>
        public bool EnableSearchableImages
        {
            get { return GetEnableSearchableImages(); }
            set { SetEnableSearchableImages(value); }
        }
        /// <summary>
        /// Caches the flag in both records. Until this setter runs there is no entry, so neither
        /// the JSON push nor the per-option loop sends the option.
        /// </summary>
        public OptionsCache SetEnableSearchableImages (bool EnableSearchableImages)
        {
            AddOptionToCache(Options.EnableSearchableImages, EnableSearchableImages);
            return (this);
        }
        /// <summary>
        /// Unboxes to bool. A JSON string "true" becomes a bool through Convert.ChangeType before
        /// it reaches the cache.
        /// </summary>
        public bool GetEnableSearchableImages()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.EnableSearchableImages)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.EnableSearchableImages];
            else
                return (bool)Options.EnableSearchableImages.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetCollapseWhiteSpace
        /// Retrieve the collapse white space on the unit. This provides extra formatting control over the processing of tabs, white spaces, '\u0085', paragraph end tags, '\n' and line break '\n'. When true all consecutive instances are converted to a single blank with no special function.
        /// </summary>
        public bool CollapseWhiteSpace
        {
            get { return GetCollapseWhiteSpace(); }
            set { SetCollapseWhiteSpace(value); }
        }
        /// <summary>
        /// Stores the flag. The per-option loop in SetOptions sends it only when the option's scope
        /// matches the scope being pushed.
        /// </summary>
        public OptionsCache SetCollapseWhiteSpace (bool CollapseWhiteSpace)
        {
            AddOptionToCache(Options.CollapseWhiteSpace, CollapseWhiteSpace);
            return (this);
        }
        /// <summary>
        /// Cumulative value or declared default. The value applies to every source file added after
        /// it was set.
        /// </summary>
        public bool GetCollapseWhiteSpace()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.CollapseWhiteSpace)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.CollapseWhiteSpace];
            else
                return (bool)Options.CollapseWhiteSpace.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetExtractEmbeddedFiles
        /// Retrieve flag that enables the extraction of embedded source files.
        /// </summary>
        public Options.ExtractEmbeddedFilesValue ExtractEmbeddedFiles
        {
            get { return GetExtractEmbeddedFiles(); }
            set { SetExtractEmbeddedFiles(value); }
        }
        /// <summary>
        /// Enum check first; an undefined numeric value throws OutsideInException and nothing is
        /// cached.
        /// </summary>
        public OptionsCache SetExtractEmbeddedFiles (Options.ExtractEmbeddedFilesValue ExtractEmbeddedFiles)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.ExtractEmbeddedFilesValue), ExtractEmbeddedFiles))
                throw new OutsideInException("Invalid Enumeration value for type Options.ExtractEmbeddedFilesValue");
            AddOptionToCache(Options.ExtractEmbeddedFiles, ExtractEmbeddedFiles);
            return (this);
        }
        /// <summary>
        /// Unboxes to ExtractEmbeddedFilesValue; the default comes from the option descriptor.
        /// </summary>
        public Options.ExtractEmbeddedFilesValue GetExtractEmbeddedFiles()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ExtractEmbeddedFiles)) 
                return (Options.ExtractEmbeddedFilesValue)m_cumulativeInfo.m_optionsCache[Options.ExtractEmbeddedFiles];
            else
                return (Options.ExtractEmbeddedFilesValue)Options.ExtractEmbeddedFiles.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetHTMLFlavor
        /// Retrieve HTML export flavor used by HTML exporters.
        /// 
        /// This will determine the exact formatting of the exported output. Transitionary HTML uses a lot of self closing
        /// tags that older browsers may have issues with and HTML 5 will export common semantic tags.
        /// </summary>
        public Options.HTMLFlavorValue HTMLFlavor
        {
            get { return GetHTMLFlavor(); }
            set { SetHTMLFlavor(value); }
        }
        /// <summary>
        /// Validated, then cached. Reading the JSON form back gives the member name, because
        /// GetOptionsJsonString serialises enums with StringEnumConverter.
        /// </summary>
        public OptionsCache SetHTMLFlavor (Options.HTMLFlavorValue HTMLFlavor)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.HTMLFlavorValue), HTMLFlavor))
                throw new OutsideInException("Invalid Enumeration value for type Options.HTMLFlavorValue");
            AddOptionToCache(Options.HTMLFlavor, HTMLFlavor);
            return (this);
        }
        /// <summary>
        /// Returns the flavor from the cumulative record or the declared default.
        /// </summary>
        public Options.HTMLFlavorValue GetHTMLFlavor()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.HTMLFlavor)) 
                return (Options.HTMLFlavorValue)m_cumulativeInfo.m_optionsCache[Options.HTMLFlavor];
            else
                return (Options.HTMLFlavorValue)Options.HTMLFlavor.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetHTMLOutputFormatting
        /// Retrieve HTML output formatting
        /// 
        /// This will determine the exact formatting of the exported output. Turning this off will ensure that the HTML 
        /// gets exported unmodified, but does not ensure correspondence to any set standards.
        /// </summary>
        public bool HTMLOutputFormatting
        {
            get { return GetHTMLOutputFormatting(); }
            set { SetHTMLOutputFormatting(value); }
        }
        /// <summary>
        /// Caches the formatting flag. Setting it again with the same value just replaces the
        /// entry.
        /// </summary>
        public OptionsCache SetHTMLOutputFormatting (bool HTMLOutputFormatting)
        {
            AddOptionToCache(Options.HTMLOutputFormatting, HTMLOutputFormatting);
            return (this);
        }
        /// <summary>
        /// Unboxes the cached flag or returns the declared default.
        /// </summary>
        public bool GetHTMLOutputFormatting()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.HTMLOutputFormatting)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.HTMLOutputFormatting];
            else
                return (bool)Options.HTMLOutputFormatting.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetShowHiddenText
        /// Retrieve whether the text should retrieve hidden text.
        /// </summary>
        public bool ShowHiddenText
        {
            get { return GetShowHiddenText(); }
            set { SetShowHiddenText(value); }
        }
        /// <summary>
        /// Stores whether hidden text is included. The value is boxed once and shared by both
        /// records.
        /// </summary>
        public OptionsCache SetShowHiddenText (bool ShowHiddenText)
        {
            AddOptionToCache(Options.ShowHiddenText, ShowHiddenText);
            return (this);
        }
        /// <summary>
        /// Reads the flag from the cumulative record only.
        /// </summary>
        public bool GetShowHiddenText()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ShowHiddenText)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ShowHiddenText];
            else
                return (bool)Options.ShowHiddenText.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetSimpleStyleNames
        /// Retreive a boolean flag that provides the ability to produce simple style names
        /// If this is turned on the names will not be concatenated to produce potentially
        /// long style names.
        /// </summary>
        public bool SimpleStyleNames
        {
            get { return GetSimpleStyleNames(); }
            set { SetSimpleStyleNames(value); }
        }
        /// <summary>
        /// Caches the flag. As with every setter here, it returns this so it can be chained with
        /// other setters.
        /// </summary>
        public OptionsCache SetSimpleStyleNames (bool SimpleStyleNames)
        {
            AddOptionToCache(Options.SimpleStyleNames, SimpleStyleNames);
            return (this);
        }
        /// <summary>
        /// Unboxes to bool or falls back to the declared default.
        /// </summary>
        public bool GetSimpleStyleNames()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.SimpleStyleNames)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.SimpleStyleNames];
            else
                return (bool)Options.SimpleStyleNames.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetShowHiddenSpreadSheetData
        /// Retrieve whether the spreadsheet export will include hidden sheets and hidden cells.
        /// </summary>
        public bool ShowHiddenSpreadSheetData
        {
            get { return GetShowHiddenSpreadSheetData(); }
            set { SetShowHiddenSpreadSheetData(value); }
        }
        /// <summary>
        /// Stores the flag for hidden sheets and cells. This is a separate option from
        /// ShowHiddenCells further down, which has its own key.
        /// </summary>
        public OptionsCache SetShowHiddenSpreadSheetData (bool ShowHiddenSpreadSheetData)
        {
            AddOptionToCache(Options.ShowHiddenSpreadSheetData, ShowHiddenSpreadSheetData);
            return (this);
        }
        /// <summary>
        /// Returns the cached flag or the default.
        /// </summary>
        public bool GetShowHiddenSpreadSheetData()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ShowHiddenSpreadSheetData)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ShowHiddenSpreadSheetData];
            else
                return (bool)Options.ShowHiddenSpreadSheetData.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetProductString
        /// Retrieve Product String Value.
        ///
        /// Value is sent as User-Agent HTTP-Request header when downloading files from websites.
        /// </summary>
        public string ProductString
        {
            get { return GetProductString(); }
            set { SetProductString(value); }
        }
        /// <summary>
        /// A null string is stored as an entry, not as a removal. After SetProductString(null) the
        /// getter returns null rather than the default.
        /// </summary>
        public OptionsCache SetProductString (string ProductString)
        {
            AddOptionToCache(Options.ProductString, ProductString);
            return (this);
        }
        /// <summary>
        /// Casts the cached object to string. A missing key gives the declared default; a cached
        /// null gives null.
        /// </summary>
        public string GetProductString()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ProductString)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.ProductString];
            else
                return (string)Options.ProductString.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetVersionString
        /// Retrieve Version String Value.
        ///
        /// Value is sent as User-Agent HTTP-Request header when downloading files from websites.
        /// </summary>
        public string VersionString
        {
            get { return GetVersionString(); }
            set { SetVersionString(value); }
        }
        /// <summary>
        /// No format check is made on the version text; the string is cached exactly as given.
        /// </summary>
        public OptionsCache SetVersionString (string VersionString)
        {
            AddOptionToCache(Options.VersionString, VersionString);
            return (this);
        }
        /// <summary>
        /// Cached version string or the declared default.
        /// </summary>
        public string GetVersionString()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.VersionString)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.VersionString];
            else
                return (string)Options.VersionString.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDatePlaceholder
        /// Retrieve Date placeholder string
        ///
        /// The value of this string replaces any format codes in dates when using RTF processing.
        /// </summary>
        public string DatePlaceholder
        {
            get { return GetDatePlaceholder(); }
            set { SetDatePlaceholder(value); }
        }
        /// <summary>
        /// Caches the placeholder text unchanged. An empty string is a real value and is cached
        /// like any other.
        /// </summary>
        public OptionsCache SetDatePlaceholder (string DatePlaceholder)
        {
            AddOptionToCache(Options.DatePlaceholder, DatePlaceholder);
            return (this);
        }
        /// <summary>
        /// Returns the cached placeholder, which may be null if null was set.
        /// </summary>
        public string GetDatePlaceholder()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DatePlaceholder)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.DatePlaceholder];
            else
                return (string)Options.DatePlaceholder.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTimePlaceholder
        /// Retrieve Time placeholder string
        ///
        /// The value of this string replaces any format codes in times when using RTF processing.
        /// </summary>
        public string TimePlaceholder
        {
            get { return GetTimePlaceholder(); }
            set { SetTimePlaceholder(value); }
        }
        /// <summary>
        /// Stores the time placeholder without validation, in both records.
        /// </summary>
        public OptionsCache SetTimePlaceholder (string TimePlaceholder)
        {
            AddOptionToCache(Options.TimePlaceholder, TimePlaceholder);
            return (this);
        }
        /// <summary>
        /// Cached time placeholder or the declared default.
        /// </summary>
        public string GetTimePlaceholder()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TimePlaceholder)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.TimePlaceholder];
            else
                return (string)Options.TimePlaceholder.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDateFormat
        /// Retrieve Date Format to be used
        ///
        /// The format to be used for formatting dates based on one of three DateTemplates or
        /// whether locale/source file independent (ISO8601) needs to be used..
        /// </summary>
        public ShortDateFormat DateFormat
        {
            get { return GetDateFormat(); }
            set { SetDateFormat(value); }
        }
        /// <summary>
        /// Stored without a type check. SetSpecialOptions sends it at Output scope, but only when
        /// the DateOrderFormat bit is set in the cumulative flags and the getter returns non-null.
        /// </summary>
        public OptionsCache SetDateFormat (ShortDateFormat DateFormat)
        {
            AddOptionToCache(Options.DateFormat, DateFormat);
            return (this);
        }
        /// <summary>
        /// SetSpecialOptions reads this getter, so the declared default is what gets sent when the
        /// flag bit is set but nothing is cached.
        /// </summary>
        public ShortDateFormat GetDateFormat()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DateFormat)) 
                return (ShortDateFormat)m_cumulativeInfo.m_optionsCache[Options.DateFormat];
            else
                return (ShortDateFormat)Options.DateFormat.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFallbackFormat
        /// Retrieve Fallback Format to deal with the situation when there are no exporters 
        /// able to process the input file.
        ///
        /// Sets the behavior on a flag that decides whether to export an image view based on the original file or simply show 
        /// the icon associated with the locale resources installed on the machine.
        /// </summary>
        public Options.FallbackFormatValue FallbackFormat
        {
            get { return GetFallbackFormat(); }
            set { SetFallbackFormat(value); }
        }
        /// <summary>
        /// The enum check rejects values that are not members of the enum before anything is
        /// cached.
        /// </summary>
        public OptionsCache SetFallbackFormat (Options.FallbackFormatValue FallbackFormat)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.FallbackFormatValue), FallbackFormat))
                throw new OutsideInException("Invalid Enumeration value for type Options.FallbackFormatValue");
            AddOptionToCache(Options.FallbackFormat, FallbackFormat);
            return (this);
        }
        /// <summary>
        /// Returns the fallback choice from the cumulative record or the default.
        /// </summary>
        public Options.FallbackFormatValue GetFallbackFormat()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FallbackFormat)) 
                return (Options.FallbackFormatValue)m_cumulativeInfo.m_optionsCache[Options.FallbackFormat];
            else
                return (Options.FallbackFormatValue)Options.FallbackFormat.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetExtractXMPMetadata
        /// Decides whether to extract an xmp stream from the source file.
        /// </summary>
        public bool ExtractXMPMetadata
        {
            get { return GetExtractXMPMetadata(); }
            set { SetExtractXMPMetadata(value); }
        }
        /// <summary>
        /// Caches the extract flag. ParseXMPMetadata below is a separate option and is not changed
        /// by this call.
        /// </summary>
        public OptionsCache SetExtractXMPMetadata (bool ExtractXMPMetadata)
        {
            AddOptionToCache(Options.ExtractXMPMetadata, ExtractXMPMetadata);
            return (this);
        }
        /// <summary>
        /// Unboxes the flag or returns the default.
        /// </summary>
        public bool GetExtractXMPMetadata()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ExtractXMPMetadata)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ExtractXMPMetadata];
            else
                return (bool)Options.ExtractXMPMetadata.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetParseXMPMetadata
        /// Decides whether to parse the extracted XMP metadata stream.
        /// </summary>
        public bool ParseXMPMetadata
        {
            get { return GetParseXMPMetadata(); }
            set { SetParseXMPMetadata(value); }
        }
        /// <summary>
        /// Caches whether the extracted XMP stream is parsed, independently of the extract flag.
        /// </summary>
        public OptionsCache SetParseXMPMetadata (bool ParseXMPMetadata)
        {
            AddOptionToCache(Options.ParseXMPMetadata, ParseXMPMetadata);
            return (this);
        }
        /// <summary>
        /// Cumulative value or the declared default.
        /// </summary>
        public bool GetParseXMPMetadata()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ParseXMPMetadata)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ParseXMPMetadata];
            else
                return (bool)Options.ParseXMPMetadata.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPerformExtendedFI
        /// Performs extended format identification for some file types being imported. In 
        /// certain cases IDRIdentifyFormat APIs will attempt delayed identification until 
        /// the IDRExport API is called.
        /// </summary>
        public bool PerformExtendedFI
        {
            get { return GetPerformExtendedFI(); }
            set { SetPerformExtendedFI(value); }
        }
        /// <summary>
        /// SetSpecialOptions packs this flag with PerformCSVIdentfication into one engine value at
        /// scope zero. This flag alone gives 1, and both flags together give 3. The packed value is
        /// sent only when the FIFlagsOption bit is set in the cumulative flags.
        /// </summary>
        public OptionsCache SetPerformExtendedFI (bool PerformExtendedFI)
        {
            AddOptionToCache(Options.PerformExtendedFI, PerformExtendedFI);
            return (this);
        }
        /// <summary>
        /// Read by SetSpecialOptions through the property. An unset flag contributes its declared
        /// default to the packed value.
        /// </summary>
        public bool GetPerformExtendedFI()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PerformExtendedFI)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.PerformExtendedFI];
            else
                return (bool)Options.PerformExtendedFI.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPerformCSVIdentfication
        /// Determines whether to use identification algorithms to decide whether an input file is a CSV file. The input 
        /// may not indicate the file type scanning the first 16K of the file to determine if it looks like a CSV file.
        /// </summary>
        public bool PerformCSVIdentfication
        {
            get { return GetPerformCSVIdentfication(); }
            set { SetPerformCSVIdentfication(value); }
        }
        /// <summary>
        /// Supplies bit 2 of the packed identification value. With extended identification off and
        /// this flag on, the engine receives 2.
        /// </summary>
        public OptionsCache SetPerformCSVIdentfication (bool PerformCSVIdentfication)
        {
            AddOptionToCache(Options.PerformCSVIdentfication, PerformCSVIdentfication);
            return (this);
        }
        /// <summary>
        /// Returns the cached flag or the default; SetSpecialOptions reads it through the property.
        /// </summary>
        public bool GetPerformCSVIdentfication()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PerformCSVIdentfication)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.PerformCSVIdentfication];
            else
                return (bool)Options.PerformCSVIdentfication.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetLotusNotesDirectory
        /// Retrieve the Lotus Notes Program Directory
        ///
        /// Program directory for the lotus Notes installation. This directory should be where you can find the library nnotes.dll.
        /// </summary>
        public string LotusNotesDirectory
        {
            get { return GetLotusNotesDirectory(); }
            set { SetLotusNotesDirectory(value); }
        }
        /// <summary>
        /// Caches the directory path as a string. Nothing checks that the directory exists.
        /// </summary>
        public OptionsCache SetLotusNotesDirectory (string LotusNotesDirectory)
        {
            AddOptionToCache(Options.LotusNotesDirectory, LotusNotesDirectory);
            return (this);
        }
        /// <summary>
        /// Returns the cached path, null if null was set, or the declared default.
        /// </summary>
        public string GetLotusNotesDirectory()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.LotusNotesDirectory)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.LotusNotesDirectory];
            else
                return (string)Options.LotusNotesDirectory.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPDFReorderBiDi
        /// Retrieve PDF BIDI Reordering setting
        /// 
        /// This property determines if any special PDF Text reordering operations are performed when the source document
        /// contains right to left texts.
        /// </summary>
        public Options.PDFReorderBiDiValue PDFReorderBiDi
        {
            get { return GetPDFReorderBiDi(); }
            set { SetPDFReorderBiDi(value); }
        }
        /// <summary>
        /// Validated against PDFReorderBiDiValue before caching.
        /// </summary>
        public OptionsCache SetPDFReorderBiDi (Options.PDFReorderBiDiValue PDFReorderBiDi)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.PDFReorderBiDiValue), PDFReorderBiDi))
                throw new OutsideInException("Invalid Enumeration value for type Options.PDFReorderBiDiValue");
            AddOptionToCache(Options.PDFReorderBiDi, PDFReorderBiDi);
            return (this);
        }
        /// <summary>
        /// Unboxes the reorder mode or returns the default.
        /// </summary>
        public Options.PDFReorderBiDiValue GetPDFReorderBiDi()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PDFReorderBiDi)) 
                return (Options.PDFReorderBiDiValue)m_cumulativeInfo.m_optionsCache[Options.PDFReorderBiDi];
            else
                return (Options.PDFReorderBiDiValue)Options.PDFReorderBiDi.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPDFWordSpacingFactor
        /// Retrieve PDF Word Spacing Factor.
        /// 
        /// A word space adjustment must be larger than the largest character height on the Text Line multipled by this
        /// factor to be considered a word space.
        /// </summary>
        public float PDFWordSpacingFactor
        {
            get { return GetPDFWordSpacingFactor(); }
            set { SetPDFWordSpacingFactor(value); }
        }
        /// <summary>
        /// Any float is accepted, including zero, negative values and NaN. The value is stored as a
        /// boxed float to match the (float) unboxing in the getter.
        /// </summary>
        public OptionsCache SetPDFWordSpacingFactor (float PDFWordSpacingFactor)
        {
            AddOptionToCache(Options.PDFWordSpacingFactor, PDFWordSpacingFactor);
            return (this);
        }
        /// <summary>
        /// A boxed double under this key would make the (float) unboxing throw, so the cache must
        /// hold a float. The typed setter ensures that.
        /// </summary>
        public float GetPDFWordSpacingFactor()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PDFWordSpacingFactor)) 
                return (float)m_cumulativeInfo.m_optionsCache[Options.PDFWordSpacingFactor];
            else
                return (float)Options.PDFWordSpacingFactor.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPDFInputMaxEmbeddedObjects
        /// </summary>
        public uint PDFInputMaxEmbeddedObjects
        {
            get { return GetPDFInputMaxEmbeddedObjects(); }
            set { SetPDFInputMaxEmbeddedObjects(value); }
        }
        /// <summary>
        /// No upper or lower bound is applied; zero is cached like any other uint.
        /// </summary>
        public OptionsCache SetPDFInputMaxEmbeddedObjects (uint PDFInputMaxEmbeddedObjects)
        {
            AddOptionToCache(Options.PDFInputMaxEmbeddedObjects, PDFInputMaxEmbeddedObjects);
            return (this);
        }
        /// <summary>
        /// Unboxes to uint. A JSON value of -1 fails in Convert.ChangeType and is dropped by
        /// SetOptions, so it never reaches here.
        /// </summary>
        public uint GetPDFInputMaxEmbeddedObjects()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PDFInputMaxEmbeddedObjects)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.PDFInputMaxEmbeddedObjects];
            else
                return (uint)Options.PDFInputMaxEmbeddedObjects.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPDFInputMaxVectorPaths
        /// Maximum Number of Vector paths processed from input stream.
        /// 
        /// A vector path is a series of vector graphics objects that form a single drawing and are grouped together as 
        /// a single unit. For example, a software company art department may use a graphics programme to design a logo 
        /// which would be a vector path.
        /// </summary>
        public uint PDFInputMaxVectorPaths
        {
            get { return GetPDFInputMaxVectorPaths(); }
            set { SetPDFInputMaxVectorPaths(value); }
        }
        /// <summary>
        /// Caches the vector path limit without bounds checking.
        /// </summary>
        public OptionsCache SetPDFInputMaxVectorPaths (uint PDFInputMaxVectorPaths)
        {
            AddOptionToCache(Options.PDFInputMaxVectorPaths, PDFInputMaxVectorPaths);
            return (this);
        }
        /// <summary>
        /// Cached limit or declared default, unboxed as uint.
        /// </summary>
        public uint GetPDFInputMaxVectorPaths()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PDFInputMaxVectorPaths)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.PDFInputMaxVectorPaths];
            else
                return (uint)Options.PDFInputMaxVectorPaths.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTimeZoneOffset
        /// Retrieve the time zone offset value on the unit. This is the number of minutes
        /// the UTC time differs from the local time.
        ///
        /// Set timezoneoffset to 61440 to use the native timezone value in the file e.g. Documents.
        /// 
        /// If you desire a native time on a file format that does not have a native timezone, then perform two passes
        /// e.g. one to get the stime and another to set the native timezone.
        /// </summary>
        public int TimeZoneOffset
        {
            get { return GetTimeZoneOffset(); }
            set { SetTimeZoneOffset(value); }
        }
        /// <summary>
        /// Any int is accepted. TimeZoneOffset_UseNative is the value the summary gives for keeping
        /// the native time zone; other values are cached unchanged.
        /// </summary>
        public OptionsCache SetTimeZoneOffset (int TimeZoneOffset)
        {
            AddOptionToCache(Options.TimeZoneOffset, TimeZoneOffset);
            return (this);
        }
        /// <summary>
        /// Returns the cached offset or the declared default, both unboxed as int.
        /// </summary>
        public int GetTimeZoneOffset()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TimeZoneOffset)) 
                return (int)m_cumulativeInfo.m_optionsCache[Options.TimeZoneOffset];
            else
                return (int)Options.TimeZoneOffset.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTimeZoneId
        /// Sets the time zone local on the unit. Unit will do it's best to set this information on the
        /// output document, but only a subset of formats support this information. Not all available
        /// time zone names may be supported, this is also dependent on the host Operating System
        /// time tables.
        ///
        /// The engine will make a best attempt at determining a base timezone id to map to the time 
        /// zone offset while this property is set. It is the responsibility of the caller to ensure
        /// that the values line up. If the values do not match nothing will be changed.
        /// </summary>
        public string TimeZoneId
        {
            get { return GetTimeZoneId(); }
            set { SetTimeZoneId(value); }
        }
        /// <summary>
        /// Caches the zone name as given. Whether it matches the offset is not checked here.
        /// </summary>
        public OptionsCache SetTimeZoneId (string TimeZoneId)
        {
            AddOptionToCache(Options.TimeZoneId, TimeZoneId);
            return (this);
        }
        /// <summary>
        /// Returns the cached zone name, or the default when none was set.
        /// </summary>
        public string GetTimeZoneId()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TimeZoneId)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.TimeZoneId];
            else
                return (string)Options.TimeZoneId.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetISODateTimes
        /// Selects whether or not converted documents are to use a standard format representation for dates and times (ISO 8601)
        /// 
        /// If you desire ISO 8601 timestamps output in the files you must set it to true using this option. ISO 8601 formats
        /// have an important advantage in that sorting a series of date values in their string format will also sort them in
        /// their chronological order as the dates themselves are represented from the most significant (YEAR part) to the least (SECONDS part).
        /// </summary>
        public bool ISODateTimes
        {
            get { return GetISODateTimes(); }
            set { SetISODateTimes(value); }
        }
        /// <summary>
        /// SetSpecialOptions turns this into bit 1 of a format-flags value at Output scope,
        /// combined with StrictFile as bit 2. For example, both true gives 3 and only this flag
        /// gives 1. The value is sent only when the FormatFlagsOption bit is set.
        /// </summary>
        public OptionsCache SetISODateTimes (bool ISODateTimes)
        {
            AddOptionToCache(Options.ISODateTimes, ISODateTimes);
            return (this);
        }
        /// <summary>
        /// Read through the property by SetSpecialOptions, so the default counts when the flag bit
        /// is set but this option was not.
        /// </summary>
        public bool GetISODateTimes()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ISODateTimes)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ISODateTimes];
            else
                return (bool)Options.ISODateTimes.GetDefault();
        }

        /// <summary>
        /// Retrieve Strict File Processing
        /// Process the file in strict mode flag
        /// </summary>
        public bool StrictFile
        {
            get { return GetStrictFile(); }
            set { SetStrictFile(value); }
        }
        /// <summary>
        /// Supplies bit 2 of the format-flags value. With ISODateTimes false and this flag true,
        /// the engine receives 2.
        /// </summary>
        public OptionsCache SetStrictFile (bool StrictFile)
        {
            AddOptionToCache(Options.StrictFile, StrictFile);
            return (this);
        }
        /// <summary>
        /// Returns the strict-mode flag or its default.
        /// </summary>
        public bool GetStrictFile()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.StrictFile)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.StrictFile];
            else
                return (bool)Options.StrictFile.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetIgnorePassword
        /// Get the Ignore Password state
        /// </summary>
        public bool IgnorePassword
        {
            get { return GetIgnorePassword(); }
            set { SetIgnorePassword(value); }
        }
        /// <summary>
        /// Caches the ignore-password flag. The password list itself is kept separately, in the
        /// exporter options, by SetPasswordsList.
        /// </summary>
        public OptionsCache SetIgnorePassword (bool IgnorePassword)
        {
            AddOptionToCache(Options.IgnorePassword, IgnorePassword);
            return (this);
        }
        /// <summary>
        /// Unboxes the flag or returns the default.
        /// </summary>
        public bool GetIgnorePassword()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IgnorePassword)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.IgnorePassword];
            else
                return (bool)Options.IgnorePassword.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetBiDiReorderMethod
        /// Retrieve BIDI Reordering setting
        /// 
        /// This property determines if any bidirectional reordering operations are performed when the source document
        /// contains right to left texts.
        /// </summary>
        public Options.BiDiReorderMethodValue BiDiReorderMethod
        {
            get { return GetBiDiReorderMethod(); }
            set { SetBiDiReorderMethod(value); }
        }
        /// <summary>
        /// Enum check, then cache. This option is separate from PDFReorderBiDi, although both
        /// concern right-to-left text.
        /// </summary>
        public OptionsCache SetBiDiReorderMethod (Options.BiDiReorderMethodValue BiDiReorderMethod)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.BiDiReorderMethodValue), BiDiReorderMethod))
                throw new OutsideInException("Invalid Enumeration value for type Options.BiDiReorderMethodValue");
            AddOptionToCache(Options.BiDiReorderMethod, BiDiReorderMethod);
            return (this);
        }
        /// <summary>
        /// Returns the cumulative reorder method or the default.
        /// </summary>
        public Options.BiDiReorderMethodValue GetBiDiReorderMethod()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.BiDiReorderMethod)) 
                return (Options.BiDiReorderMethodValue)m_cumulativeInfo.m_optionsCache[Options.BiDiReorderMethod];
            else
                return (Options.BiDiReorderMethodValue)Options.BiDiReorderMethod.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetIECondCommentMode
        /// Retrieve IE Conditional Comment Mode
        ///
        /// These flags define what to do with IE Conditional Comment content.
        /// </summary>
        public Options.IECondCommentFlagValues IECondCommentMode
        {
            get { return GetIECondCommentMode(); }
            set { SetIECondCommentMode(value); }
        }
        /// <summary>
        /// Validated with IsValidEnum before caching.
        /// </summary>
        public OptionsCache SetIECondCommentMode (Options.IECondCommentFlagValues IECondCommentMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.IECondCommentFlagValues), IECondCommentMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.IECondCommentFlagValues");
            AddOptionToCache(Options.IECondCommentMode, IECondCommentMode);
            return (this);
        }
        /// <summary>
        /// Unboxes to IECondCommentFlagValues or returns the declared default.
        /// </summary>
        public Options.IECondCommentFlagValues GetIECondCommentMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IECondCommentMode)) 
                return (Options.IECondCommentFlagValues)m_cumulativeInfo.m_optionsCache[Options.IECondCommentMode];
            else
                return (Options.IECondCommentFlagValues)Options.IECondCommentMode.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetShowArchiveFullPath
        /// Get the flag that indicates whether the full path or name should be set on exported 
        /// archived files.
        /// </summary>
        public bool ShowArchiveFullPath
        {
            get { return GetShowArchiveFullPath(); }
            set { SetShowArchiveFullPath(value); }
        }
        /// <summary>
        /// Stores whether archived entries carry their full path.
        /// </summary>
        public OptionsCache SetShowArchiveFullPath (bool ShowArchiveFullPath)
        {
            AddOptionToCache(Options.ShowArchiveFullPath, ShowArchiveFullPath);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetShowArchiveFullPath()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ShowArchiveFullPath)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ShowArchiveFullPath];
            else
                return (bool)Options.ShowArchiveFullPath.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGenerateExcelRevisions
        /// Get the flag indicating that the converter should generate tracked change
        /// information for Excel files.
        /// </summary>
        public bool GenerateExcelRevisions
        {
            get { return GetGenerateExcelRevisions(); }
            set { SetGenerateExcelRevisions(value); }
        }
        /// <summary>
        /// Caches the Excel revisions flag in both records.
        /// </summary>
        public OptionsCache SetGenerateExcelRevisions (bool GenerateExcelRevisions)
        {
            AddOptionToCache(Options.GenerateExcelRevisions, GenerateExcelRevisions);
            return (this);
        }
        /// <summary>
        /// Returns the flag from the cumulative record or the default.
        /// </summary>
        public bool GetGenerateExcelRevisions()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GenerateExcelRevisions)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.GenerateExcelRevisions];
            else
                return (bool)Options.GenerateExcelRevisions.GetDefault();
        }

        /// <summary>
        /// IDRGetProcessOLEEmbeddingMode
        /// A flag that determines how RTF and OOXML processing handles OLE embedded objects.
        /// </summary>
        public Options.ProcessOLEEmbeddingModeValue ProcessOLEEmbeddingMode
        {
            get { return GetProcessOLEEmbeddingMode(); }
            set { SetProcessOLEEmbeddingMode(value); }
        }
        /// <summary>
        /// Validated against ProcessOLEEmbeddingModeValue before caching.
        /// </summary>
        public OptionsCache SetProcessOLEEmbeddingMode (Options.ProcessOLEEmbeddingModeValue ProcessOLEEmbeddingMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.ProcessOLEEmbeddingModeValue), ProcessOLEEmbeddingMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.ProcessOLEEmbeddingModeValue");
            AddOptionToCache(Options.ProcessOLEEmbeddingMode, ProcessOLEEmbeddingMode);
            return (this);
        }
        /// <summary>
        /// Unboxes the mode or falls back to the default.
        /// </summary>
        public Options.ProcessOLEEmbeddingModeValue GetProcessOLEEmbeddingMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ProcessOLEEmbeddingMode)) 
                return (Options.ProcessOLEEmbeddingModeValue)m_cumulativeInfo.m_optionsCache[Options.ProcessOLEEmbeddingMode];
            else
                return (Options.ProcessOLEEmbeddingModeValue)Options.ProcessOLEEmbeddingMode.GetDefault();
        }
        
        /// <summary>
        /// IDRUnit::IDRGetDropPDFHyphens
        /// Retrieve PDF Hyphen Processing mode
        /// If Drop Hyphens is turned off then PDF hyphens will be preserved on output.
        /// </summary>
        public bool DropPDFHyphens
        {
            get { return GetDropPDFHyphens(); }
            set { SetDropPDFHyphens(value); }
        }
        /// <summary>
        /// Caches the hyphen flag; false is stored explicitly rather than removing the entry.
        /// </summary>
        public OptionsCache SetDropPDFHyphens (bool DropPDFHyphens)
        {
            AddOptionToCache(Options.DropPDFHyphens, DropPDFHyphens);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its declared default.
        /// </summary>
        public bool GetDropPDFHyphens()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DropPDFHyphens)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.DropPDFHyphens];
            else
                return (bool)Options.DropPDFHyphens.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTreatHtmlDisplayNoneAsVisible
        /// This property controls whether the html importer treats DisplayNone styles as visible.
        /// </summary>
        public bool TreatHtmlDisplayNoneAsVisible
        {
            get { return GetTreatHtmlDisplayNoneAsVisible(); }
            set { SetTreatHtmlDisplayNoneAsVisible(value); }
        }
        /// <summary>
        /// Stores the display-none treatment flag.
        /// </summary>
        public OptionsCache SetTreatHtmlDisplayNoneAsVisible (bool TreatHtmlDisplayNoneAsVisible)
        {
            AddOptionToCache(Options.TreatHtmlDisplayNoneAsVisible, TreatHtmlDisplayNoneAsVisible);
            return (this);
        }
        /// <summary>
        /// Cumulative value or default.
        /// </summary>
        public bool GetTreatHtmlDisplayNoneAsVisible()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TreatHtmlDisplayNoneAsVisible)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.TreatHtmlDisplayNoneAsVisible];
            else
                return (bool)Options.TreatHtmlDisplayNoneAsVisible.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetApplyZLIBCompression
        /// Retrieve the graphics compression mode. Tells renderer to apply zlib compression to any output PNG format.
        /// </summary>
        public bool ApplyZLIBCompression
        {
            get { return GetApplyZLIBCompression(); }
            set { SetApplyZLIBCompression(value); }
        }
        /// <summary>
        /// Caches the compression flag used for PNG output.
        /// </summary>
        public OptionsCache SetApplyZLIBCompression (bool ApplyZLIBCompression)
        {
            AddOptionToCache(Options.ApplyZLIBCompression, ApplyZLIBCompression);
            return (this);
        }
        /// <summary>
        /// Returns the cached flag or the default.
        /// </summary>
        public bool GetApplyZLIBCompression()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ApplyZLIBCompression)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ApplyZLIBCompression];
            else
                return (bool)Options.ApplyZLIBCompression.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetInterlacedGIFs
        /// Get the output gif interlaced mode. Tells renderer to output interlaced gif images. 
        /// In this mode output images are drawn progressively top down as data is received.
        /// </summary>
        public bool InterlacedGIFs
        {
            get { return GetInterlacedGIFs(); }
            set { SetInterlacedGIFs(value); }
        }
        /// <summary>
        /// Stores the interlaced GIF flag.
        /// </summary>
        public OptionsCache SetInterlacedGIFs (bool InterlacedGIFs)
        {
            AddOptionToCache(Options.InterlacedGIFs, InterlacedGIFs);
            return (this);
        }
        /// <summary>
        /// Unboxes the flag or returns the default.
        /// </summary>
        public bool GetInterlacedGIFs()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.InterlacedGIFs)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.InterlacedGIFs];
            else
                return (bool)Options.InterlacedGIFs.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetCropToContent
        /// Get the output graphic scaling mode. Tells renderer to crop the image to the content bounding box 
        /// after rendering and prior to scaling to output pixels size.
        /// </summary>
        public bool CropToContent
        {
            get { return GetCropToContent(); }
            set { SetCropToContent(value); }
        }
        /// <summary>
        /// Caches the crop flag.
        /// </summary>
        public OptionsCache SetCropToContent (bool CropToContent)
        {
            AddOptionToCache(Options.CropToContent, CropToContent);
            return (this);
        }
        /// <summary>
        /// Returns the cached crop flag or its default.
        /// </summary>
        public bool GetCropToContent()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.CropToContent)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.CropToContent];
            else
                return (bool)Options.CropToContent.GetDefault();
        }
        
        /// <summary>
        /// IDRUnit::IDRGetGraphicsHeight
        /// Retrieve the output graphics height setting.
        /// 
        /// Will stretch or scale output based on the graphics size mode. This is an integer value and limited to dimensions
        /// less than the GraphicsHeightLimit value, otherwise the image sizing mode is ignored.
        /// </summary>
        public uint GraphicHeight
        {
            get { return GetGraphicHeight(); }
            set { SetGraphicHeight(value); }
        }
        /// <summary>
        /// Caches the height with no comparison against GraphicHeightLimit; any relation between
        /// the two is left to the consumer of the options.
        /// </summary>
        public OptionsCache SetGraphicHeight (uint GraphicHeight)
        {
            AddOptionToCache(Options.GraphicHeight, GraphicHeight);
            return (this);
        }
        /// <summary>
        /// Unboxes the height as uint or returns the default.
        /// </summary>
        public uint GetGraphicHeight()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicHeight)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicHeight];
            else
                return (uint)Options.GraphicHeight.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicHeightLimit
        /// Retrieve The Graphic Height Limit.
        /// </summary>
        public uint GraphicHeightLimit
        {
            get { return GetGraphicHeightLimit(); }
            set { SetGraphicHeightLimit(value); }
        }
        /// <summary>
        /// Stores the height limit as a uint with no bounds check.
        /// </summary>
        public OptionsCache SetGraphicHeightLimit (uint GraphicHeightLimit)
        {
            AddOptionToCache(Options.GraphicHeightLimit, GraphicHeightLimit);
            return (this);
        }
        /// <summary>
        /// Cached height limit or default.
        /// </summary>
        public uint GetGraphicHeightLimit()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicHeightLimit)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicHeightLimit];
            else
                return (uint)Options.GraphicHeightLimit.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicOutputDPI
        /// Retrieve the output image DPI setting.
        /// </summary>
        public uint GraphicOutputDPI
        {
            get { return GetGraphicOutputDPI(); }
            set { SetGraphicOutputDPI(value); }
        }
        /// <summary>
        /// Caches the output DPI. Zero is accepted and stored.
        /// </summary>
        public OptionsCache SetGraphicOutputDPI (uint GraphicOutputDPI)
        {
            AddOptionToCache(Options.GraphicOutputDPI, GraphicOutputDPI);
            return (this);
        }
        /// <summary>
        /// Returns the DPI from the cumulative record or the default.
        /// </summary>
        public uint GetGraphicOutputDPI()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicOutputDPI)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicOutputDPI];
            else
                return (uint)Options.GraphicOutputDPI.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicXDPI
        /// Retrieve the output image DPI setting.
        /// </summary>
        public uint GraphicXDPI
        {
            get { return GetGraphicXDPI(); }
            set { SetGraphicXDPI(value); }
        }
        /// <summary>
        /// Stores the horizontal DPI independently of GraphicOutputDPI and GraphicYDPI; each has
        /// its own cache key.
        /// </summary>
        public OptionsCache SetGraphicXDPI (uint GraphicXDPI)
        {
            AddOptionToCache(Options.GraphicXDPI, GraphicXDPI);
            return (this);
        }
        /// <summary>
        /// Cached horizontal DPI or default.
        /// </summary>
        public uint GetGraphicXDPI()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicXDPI)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicXDPI];
            else
                return (uint)Options.GraphicXDPI.GetDefault();
        }
        
        /// <summary>
        /// IDRUnit::IDRGetGraphicYDPI
        /// Retrieve the output image DPI setting.
        /// </summary>
        public uint GraphicYDPI
        {
            get { return GetGraphicYDPI(); }
            set { SetGraphicYDPI(value); }
        }
        /// <summary>
        /// Stores the vertical DPI under its own key.
        /// </summary>
        public OptionsCache SetGraphicYDPI (uint GraphicYDPI)
        {
            AddOptionToCache(Options.GraphicYDPI, GraphicYDPI);
            return (this);
        }
        /// <summary>
        /// Cached vertical DPI or default.
        /// </summary>
        public uint GetGraphicYDPI()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicYDPI)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicYDPI];
            else
                return (uint)Options.GraphicYDPI.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicSizeLimit
        /// Retrieve the maximum total surface area of an image
        /// </summary>
        public uint GraphicSizeLimit
        {
            get { return GetGraphicSizeLimit(); }
            set { SetGraphicSizeLimit(value); }
        }
        /// <summary>
        /// Caches the surface-area limit without overflow or range checks.
        /// </summary>
        public OptionsCache SetGraphicSizeLimit (uint GraphicSizeLimit)
        {
            AddOptionToCache(Options.GraphicSizeLimit, GraphicSizeLimit);
            return (this);
        }
        /// <summary>
        /// Returns the area limit or its default.
        /// </summary>
        public uint GetGraphicSizeLimit()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicSizeLimit)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicSizeLimit];
            else
                return (uint)Options.GraphicSizeLimit.GetDefault();
        }

        /// <summary>
        /// IDRUnit::GetTransparencyColor
        /// Retrieve the transparency color for image output export
        ///
        /// This color will be used for generating any background transparencies in the Image.
        /// </summary>
        public ColorInfo TransparencyColor
        {
            get { return GetTransparencyColor(); }
            set { SetTransparencyColor(value); }
        }
        /// <summary>
        /// Stores the ColorInfo object exactly as passed. A null color is cached as an entry, and
        /// the getter then returns null.
        /// </summary>
        public OptionsCache SetTransparencyColor (ColorInfo TransparencyColor)
        {
            AddOptionToCache(Options.TransparencyColor, TransparencyColor);
            return (this);
        }
        /// <summary>
        /// Casts the cached object to ColorInfo, or returns the declared default when no color was
        /// set.
        /// </summary>
        public ColorInfo GetTransparencyColor()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TransparencyColor)) 
                return (ColorInfo)m_cumulativeInfo.m_optionsCache[Options.TransparencyColor];
            else
                return (ColorInfo)Options.TransparencyColor.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicWidth
        /// Retrieve The Graphic Width.
        /// </summary>
        public uint GraphicWidth
        {
            get { return GetGraphicWidth(); }
            set { SetGraphicWidth(value); }
        }
        /// <summary>
        /// Caches the width with no check against GraphicWidthLimit.
        /// </summary>
        public OptionsCache SetGraphicWidth (uint GraphicWidth)
        {
            AddOptionToCache(Options.GraphicWidth, GraphicWidth);
            return (this);
        }
        /// <summary>
        /// Returns the width or its default.
        /// </summary>
        public uint GetGraphicWidth()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicWidth)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicWidth];
            else
                return (uint)Options.GraphicWidth.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicWidthLimit
        /// Retrieve the output graphics width limit
        /// 
        /// This value is an integer value and limits the dimensions so that the graphic sizing mode is ignored when
        /// these limits are exceeded.
        /// </summary>
        public uint GraphicWidthLimit
        {
            get { return GetGraphicWidthLimit(); }
            set { SetGraphicWidthLimit(value); }
        }
        /// <summary>
        /// Stores the width limit as a uint.
        /// </summary>
        public OptionsCache SetGraphicWidthLimit (uint GraphicWidthLimit)
        {
            AddOptionToCache(Options.GraphicWidthLimit, GraphicWidthLimit);
            return (this);
        }
        /// <summary>
        /// Cached width limit or default.
        /// </summary>
        public uint GetGraphicWidthLimit()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicWidthLimit)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GraphicWidthLimit];
            else
                return (uint)Options.GraphicWidthLimit.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicRenderAsPage
        /// Get the output graphic mode for animated images. Tells renderer to draw the image frames 
        /// in sequence as output pages.
        /// 
        /// If this value is false the renderer will only output page 1 (first frame) of an animated image.
        /// </summary>
        public bool GraphicRenderAsPage
        {
            get { return GetGraphicRenderAsPage(); }
            set { SetGraphicRenderAsPage(value); }
        }
        /// <summary>
        /// Caches whether animated frames become separate pages.
        /// </summary>
        public OptionsCache SetGraphicRenderAsPage (bool GraphicRenderAsPage)
        {
            AddOptionToCache(Options.GraphicRenderAsPage, GraphicRenderAsPage);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetGraphicRenderAsPage()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicRenderAsPage)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.GraphicRenderAsPage];
            else
                return (bool)Options.GraphicRenderAsPage.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGraphicSizeMethod
        /// Retrieve the output graphic sizing mode. Tells renderer to stretch or scale 
        /// image to match resolution based output or custom size settings.
        /// </summary>
        public Options.GraphicSizeMethodValue GraphicSizeMethod
        {
            get { return GetGraphicSizeMethod(); }
            set { SetGraphicSizeMethod(value); }
        }
        /// <summary>
        /// Enum check before caching, so an undefined sizing mode is never stored through this
        /// setter.
        /// </summary>
        public OptionsCache SetGraphicSizeMethod (Options.GraphicSizeMethodValue GraphicSizeMethod)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.GraphicSizeMethodValue), GraphicSizeMethod))
                throw new OutsideInException("Invalid Enumeration value for type Options.GraphicSizeMethodValue");
            AddOptionToCache(Options.GraphicSizeMethod, GraphicSizeMethod);
            return (this);
        }
        /// <summary>
        /// Unboxes the sizing method or returns the default.
        /// </summary>
        public Options.GraphicSizeMethodValue GetGraphicSizeMethod()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GraphicSizeMethod)) 
                return (Options.GraphicSizeMethodValue)m_cumulativeInfo.m_optionsCache[Options.GraphicSizeMethod];
            else
                return (Options.GraphicSizeMethodValue)Options.GraphicSizeMethod.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTIFFColorSpace
        /// Retrieve the TIFF file Color Space mode.
        /// </summary>
        public Options.TIFFColorSpaceValue TIFFColorSpace
        {
            get { return GetTIFFColorSpace(); }
            set { SetTIFFColorSpace(value); }
        }
        /// <summary>
        /// Validated, then cached. SetSpecialOptions sends it as an int inside a TiffOptions block
        /// with the other four TIFF settings, but only when the TiffOptions bit is set in the
        /// cumulative flags.
        /// </summary>
        public OptionsCache SetTIFFColorSpace (Options.TIFFColorSpaceValue TIFFColorSpace)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.TIFFColorSpaceValue), TIFFColorSpace))
                throw new OutsideInException("Invalid Enumeration value for type Options.TIFFColorSpaceValue");
            AddOptionToCache(Options.TIFFColorSpace, TIFFColorSpace);
            return (this);
        }
        /// <summary>
        /// Read by SetSpecialOptions through the property, so an unset color space contributes its
        /// default to the TIFF block.
        /// </summary>
        public Options.TIFFColorSpaceValue GetTIFFColorSpace()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TIFFColorSpace)) 
                return (Options.TIFFColorSpaceValue)m_cumulativeInfo.m_optionsCache[Options.TIFFColorSpace];
            else
                return (Options.TIFFColorSpaceValue)Options.TIFFColorSpace.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTIFFCompression
        /// Retrieve the TIFF file compression format. Tells the renderer to set the TIFF file image encoding 
        /// to a known format.
        /// </summary>
        public Options.TIFFCompressionValue TIFFCompression
        {
            get { return GetTIFFCompression(); }
            set { SetTIFFCompression(value); }
        }
        /// <summary>
        /// Enum check, then cache. The value becomes the Compression field of the TiffOptions block
        /// built at Output scope.
        /// </summary>
        public OptionsCache SetTIFFCompression (Options.TIFFCompressionValue TIFFCompression)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.TIFFCompressionValue), TIFFCompression))
                throw new OutsideInException("Invalid Enumeration value for type Options.TIFFCompressionValue");
            AddOptionToCache(Options.TIFFCompression, TIFFCompression);
            return (this);
        }
        /// <summary>
        /// Returns the compression mode or the default; SetSpecialOptions casts it to int.
        /// </summary>
        public Options.TIFFCompressionValue GetTIFFCompression()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TIFFCompression)) 
                return (Options.TIFFCompressionValue)m_cumulativeInfo.m_optionsCache[Options.TIFFCompression];
            else
                return (Options.TIFFCompressionValue)Options.TIFFCompression.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTIFFMultiPage
        /// Get the Enable Multi Page Tiff renderer flag. Tells the renderer to output MultiPage format TIFF documents.
        /// </summary>
        public bool TIFFMultiPage
        {
            get { return GetTIFFMultiPage(); }
            set { SetTIFFMultiPage(value); }
        }
        /// <summary>
        /// Caches the multipage flag. It is the one bool in the TiffOptions block; the other four
        /// fields are enum values cast to int.
        /// </summary>
        public OptionsCache SetTIFFMultiPage (bool TIFFMultiPage)
        {
            AddOptionToCache(Options.TIFFMultiPage, TIFFMultiPage);
            return (this);
        }
        /// <summary>
        /// Returns the multipage flag or its default for the TIFF block.
        /// </summary>
        public bool GetTIFFMultiPage()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TIFFMultiPage)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.TIFFMultiPage];
            else
                return (bool)Options.TIFFMultiPage.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTIFFByteOrder
        /// Retrieve the TIFF file byte order mode. Tells renderer to set the TIFF file byte order to either little or big endian.
        /// </summary>
        public Options.TIFFByteOrderValue TIFFByteOrder
        {
            get { return GetTIFFByteOrder(); }
            set { SetTIFFByteOrder(value); }
        }
        /// <summary>
        /// Validated against TIFFByteOrderValue and cached. It becomes the ByteOrder field of the
        /// TIFF block.
        /// </summary>
        public OptionsCache SetTIFFByteOrder (Options.TIFFByteOrderValue TIFFByteOrder)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.TIFFByteOrderValue), TIFFByteOrder))
                throw new OutsideInException("Invalid Enumeration value for type Options.TIFFByteOrderValue");
            AddOptionToCache(Options.TIFFByteOrder, TIFFByteOrder);
            return (this);
        }
        /// <summary>
        /// Cumulative byte order or default.
        /// </summary>
        public Options.TIFFByteOrderValue GetTIFFByteOrder()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TIFFByteOrder)) 
                return (Options.TIFFByteOrderValue)m_cumulativeInfo.m_optionsCache[Options.TIFFByteOrder];
            else
                return (Options.TIFFByteOrderValue)Options.TIFFByteOrder.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTIFFFillOrder
        /// Retrieve the TIFF file bit sample encoding order.
        /// </summary>
        public Options.TIFFFillOrderValue TIFFFillOrder
        {
            get { return GetTIFFFillOrder(); }
            set { SetTIFFFillOrder(value); }
        }
        /// <summary>
        /// Enum check, then cache. This sets the FillOrder field of the TIFF block.
        /// </summary>
        public OptionsCache SetTIFFFillOrder (Options.TIFFFillOrderValue TIFFFillOrder)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.TIFFFillOrderValue), TIFFFillOrder))
                throw new OutsideInException("Invalid Enumeration value for type Options.TIFFFillOrderValue");
            AddOptionToCache(Options.TIFFFillOrder, TIFFFillOrder);
            return (this);
        }
        /// <summary>
        /// Returns the fill order or the default.
        /// </summary>
        public Options.TIFFFillOrderValue GetTIFFFillOrder()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TIFFFillOrder)) 
                return (Options.TIFFFillOrderValue)m_cumulativeInfo.m_optionsCache[Options.TIFFFillOrder];
            else
                return (Options.TIFFFillOrderValue)Options.TIFFFillOrder.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetJPEGQuality
        /// Retrieve the JPEG file encoding quality level.
        /// 
        /// Values are between 1 and 100, where 1 is the lowest quality level and higher numbers define higher quality levels.
        /// </summary>
        public uint JPEGQuality
        {
            get { return GetJPEGQuality(); }
            set { SetJPEGQuality(value); }
        }
        /// <summary>
        /// The bounds are inclusive: 1 and 100 pass, while 0 and 101 throw OutsideInException
        /// before anything is cached. Because the parameter is a uint, the lower check can only
        /// catch 0.
        /// </summary>
        public OptionsCache SetJPEGQuality (uint JPEGQuality)
        {
            if ((JPEGQuality < 1)) 
                throw new OutsideInException("JPEGQuality Option value out of bounds");
            if ((JPEGQuality > 100)) 
                throw new OutsideInException("JPEGQuality Option value out of bounds");
            AddOptionToCache(Options.JPEGQuality, JPEGQuality);
            return (this);
        }
        /// <summary>
        /// Returns the cached quality or the default. The bounds check is not repeated here, so a
        /// default outside 1 to 100 would be returned as it is.
        /// </summary>
        public uint GetJPEGQuality()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.JPEGQuality)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.JPEGQuality];
            else
                return (uint)Options.JPEGQuality.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetQuickThumbnail
        /// Retrieve the Fast Mode Thumbnail Render flag.
        /// 
        /// The fast mode render may skip rendering certain objects and should only be used for
        /// thumbnail rendering.  In this mode however clipping and transparency processing is
        /// bypassed.
        /// </summary>
        public bool QuickThumbnail
        {
            get { return GetQuickThumbnail(); }
            set { SetQuickThumbnail(value); }
        }
        /// <summary>
        /// Caches the fast thumbnail flag.
        /// </summary>
        public OptionsCache SetQuickThumbnail (bool QuickThumbnail)
        {
            AddOptionToCache(Options.QuickThumbnail, QuickThumbnail);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetQuickThumbnail()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.QuickThumbnail)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.QuickThumbnail];
            else
                return (bool)Options.QuickThumbnail.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetImagePassthrough
        /// Retrieve the Image PassThrough Flag
        /// 
        /// If this flag is set and an image is encountered the returned image data may be
        /// sent through without resizing / rendering in particular file types.
        /// </summary>
        public bool ImagePassthrough
        {
            get { return GetImagePassthrough(); }
            set { SetImagePassthrough(value); }
        }
        /// <summary>
        /// Stores the pass-through flag.
        /// </summary>
        public OptionsCache SetImagePassthrough (bool ImagePassthrough)
        {
            AddOptionToCache(Options.ImagePassthrough, ImagePassthrough);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetImagePassthrough()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ImagePassthrough)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ImagePassthrough];
            else
                return (bool)Options.ImagePassthrough.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetAcceptAlternateGraphics
        /// Get the Accept Alternate Graphics renderer flag.
        ///
        /// Tells the renderer to accept an image format that's a secondary image format.
        /// </summary>
        public bool AcceptAlternateGraphics
        {
            get { return GetAcceptAlternateGraphics(); }
            set { SetAcceptAlternateGraphics(value); }
        }
        /// <summary>
        /// Caches the alternate graphics flag.
        /// </summary>
        public OptionsCache SetAcceptAlternateGraphics (bool AcceptAlternateGraphics)
        {
            AddOptionToCache(Options.AcceptAlternateGraphics, AcceptAlternateGraphics);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetAcceptAlternateGraphics()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.AcceptAlternateGraphics)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.AcceptAlternateGraphics];
            else
                return (bool)Options.AcceptAlternateGraphics.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetOutputGraphicType
        /// Retrieve the output graphic encoding format. Tells renderer to set the output 
        /// image encoding to a known format.
        /// </summary>
        public Options.OutputGraphicTypeValue OutputGraphicType
        {
            get { return GetOutputGraphicType(); }
            set { SetOutputGraphicType(value); }
        }
        /// <summary>
        /// Validated against OutputGraphicTypeValue before caching.
        /// </summary>
        public OptionsCache SetOutputGraphicType (Options.OutputGraphicTypeValue OutputGraphicType)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.OutputGraphicTypeValue), OutputGraphicType))
                throw new OutsideInException("Invalid Enumeration value for type Options.OutputGraphicTypeValue");
            AddOptionToCache(Options.OutputGraphicType, OutputGraphicType);
            return (this);
        }
        /// <summary>
        /// Unboxes the graphic type or returns the default.
        /// </summary>
        public Options.OutputGraphicTypeValue GetOutputGraphicType()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.OutputGraphicType)) 
                return (Options.OutputGraphicTypeValue)m_cumulativeInfo.m_optionsCache[Options.OutputGraphicType];
            else
                return (Options.OutputGraphicTypeValue)Options.OutputGraphicType.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDetectGrayScaleAsColor
        /// Retrieve Gray scale Colorspace Treatment setting
        /// 
        /// If this is set to true any gray scale output formats produced may ignore the gray scale
        /// mode and be output in the RGB color space.
        /// </summary>
        public bool DetectGrayScaleAsColor
        {
            get { return GetDetectGrayScaleAsColor(); }
            set { SetDetectGrayScaleAsColor(value); }
        }
        /// <summary>
        /// Caches the grayscale treatment flag.
        /// </summary>
        public OptionsCache SetDetectGrayScaleAsColor (bool DetectGrayScaleAsColor)
        {
            AddOptionToCache(Options.DetectGrayScaleAsColor, DetectGrayScaleAsColor);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetDetectGrayScaleAsColor()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DetectGrayScaleAsColor)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.DetectGrayScaleAsColor];
            else
                return (bool)Options.DetectGrayScaleAsColor.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageFitMode
        /// Retrieve the Page Fit Mode
        /// </summary>
        public Options.PageFitModeValue PageFitMode
        {
            get { return GetPageFitMode(); }
            set { SetPageFitMode(value); }
        }
        /// <summary>
        /// Validated and cached. SetSpecialOptions sends it as an int to two engine options, print
        /// and thumbnail, when the PrintFitModeOption bit is set.
        /// </summary>
        public OptionsCache SetPageFitMode (Options.PageFitModeValue PageFitMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.PageFitModeValue), PageFitMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.PageFitModeValue");
            AddOptionToCache(Options.PageFitMode, PageFitMode);
            return (this);
        }
        /// <summary>
        /// Read by SetSpecialOptions through the property and cast to int.
        /// </summary>
        public Options.PageFitModeValue GetPageFitMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageFitMode)) 
                return (Options.PageFitModeValue)m_cumulativeInfo.m_optionsCache[Options.PageFitMode];
            else
                return (Options.PageFitModeValue)Options.PageFitMode.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetRenderGridlines
        /// Border Becomes a Gridline flag for spreadsheet printouts.
        /// </summary>
        public bool RenderGridlines
        {
            get { return GetRenderGridlines(); }
            set { SetRenderGridlines(value); }
        }
        /// <summary>
        /// Cached here and, when the RenderGridlineOption bit is set, sent by SetSpecialOptions as
        /// the same bool to two engine options.
        /// </summary>
        public OptionsCache SetRenderGridlines (bool RenderGridlines)
        {
            AddOptionToCache(Options.RenderGridlines, RenderGridlines);
            return (this);
        }
        /// <summary>
        /// Returns the gridline flag or its default.
        /// </summary>
        public bool GetRenderGridlines()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RenderGridlines)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.RenderGridlines];
            else
                return (bool)Options.RenderGridlines.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetRenderHeadings
        /// Retrieve the Heading Rows and Columns flag for spreadsheet printouts.
        /// </summary>
        public bool RenderHeadings
        {
            get { return GetRenderHeadings(); }
            set { SetRenderHeadings(value); }
        }
        /// <summary>
        /// When the RenderHeadingsOption bit is set, SetSpecialOptions sends this flag to two
        /// engine options.
        /// </summary>
        public OptionsCache SetRenderHeadings (bool RenderHeadings)
        {
            AddOptionToCache(Options.RenderHeadings, RenderHeadings);
            return (this);
        }
        /// <summary>
        /// Returns the headings flag or its default.
        /// </summary>
        public bool GetRenderHeadings()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RenderHeadings)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.RenderHeadings];
            else
                return (bool)Options.RenderHeadings.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGridMaxPageHeight
        /// Retrieve the grid max height before wrapping.
        /// </summary>
        public uint GridMaxPageHeight
        {
            get { return GetGridMaxPageHeight(); }
            set { SetGridMaxPageHeight(value); }
        }
        /// <summary>
        /// Caches the grid height before wrapping without bounds checks.
        /// </summary>
        public OptionsCache SetGridMaxPageHeight (uint GridMaxPageHeight)
        {
            AddOptionToCache(Options.GridMaxPageHeight, GridMaxPageHeight);
            return (this);
        }
        /// <summary>
        /// Returns the height or its default.
        /// </summary>
        public uint GetGridMaxPageHeight()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GridMaxPageHeight)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GridMaxPageHeight];
            else
                return (uint)Options.GridMaxPageHeight.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGridMaxPageWidth
        /// Retrieve the grid max width before wrapping.
        /// </summary>
        public uint GridMaxPageWidth
        {
            get { return GetGridMaxPageWidth(); }
            set { SetGridMaxPageWidth(value); }
        }
        /// <summary>
        /// Stores the grid width before wrapping.
        /// </summary>
        public OptionsCache SetGridMaxPageWidth (uint GridMaxPageWidth)
        {
            AddOptionToCache(Options.GridMaxPageWidth, GridMaxPageWidth);
            return (this);
        }
        /// <summary>
        /// Cached width or default.
        /// </summary>
        public uint GetGridMaxPageWidth()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GridMaxPageWidth)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.GridMaxPageWidth];
            else
                return (uint)Options.GridMaxPageWidth.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageDirection
        /// Retrieve the print direction which defines how pages are ordered, across then
        /// down or vice versa.
        /// </summary>
        public Options.PageDirectionValue PageDirection
        {
            get { return GetPageDirection(); }
            set { SetPageDirection(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetPageDirection (Options.PageDirectionValue PageDirection)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.PageDirectionValue), PageDirection))
                throw new OutsideInException("Invalid Enumeration value for type Options.PageDirectionValue");
            AddOptionToCache(Options.PageDirection, PageDirection);
            return (this);
        }
        /// <summary>
        /// Unboxes the page direction or returns the default.
        /// </summary>
        public Options.PageDirectionValue GetPageDirection()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageDirection)) 
                return (Options.PageDirectionValue)m_cumulativeInfo.m_optionsCache[Options.PageDirection];
            else
                return (Options.PageDirectionValue)Options.PageDirection.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageScalePercent
        /// Retrieve the output image Scale Mode Percentage (iScaleMode == UNIT_OUTPUT_IMAGE_SIZE_PERCENT;).
        /// </summary>
        public uint PageScalePercent
        {
            get { return GetPageScalePercent(); }
            set { SetPageScalePercent(value); }
        }
        /// <summary>
        /// Inclusive range of 1 to 100 percent: 1 and 100 are cached, while 0 and 150 throw
        /// OutsideInException and leave the earlier value in place.
        /// </summary>
        public OptionsCache SetPageScalePercent (uint PageScalePercent)
        {
            if ((PageScalePercent < 1)) 
                throw new OutsideInException("PageScalePercent Option value out of bounds");
            if ((PageScalePercent > 100)) 
                throw new OutsideInException("PageScalePercent Option value out of bounds");
            AddOptionToCache(Options.PageScalePercent, PageScalePercent);
            return (this);
        }
        /// <summary>
        /// Returns the cached percentage or the default, without re-checking the range.
        /// </summary>
        public uint GetPageScalePercent()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageScalePercent)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.PageScalePercent];
            else
                return (uint)Options.PageScalePercent.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFitHeightToPages
        /// Retrieve the fit number of pages to fit into vertical height of the output 
        /// document when calculating scaling factors.
        /// </summary>
        public uint FitHeightToPages
        {
            get { return GetFitHeightToPages(); }
            set { SetFitHeightToPages(value); }
        }
        /// <summary>
        /// Caches the vertical page count with no range check, so zero is accepted.
        /// </summary>
        public OptionsCache SetFitHeightToPages (uint FitHeightToPages)
        {
            AddOptionToCache(Options.FitHeightToPages, FitHeightToPages);
            return (this);
        }
        /// <summary>
        /// Returns the count or its default.
        /// </summary>
        public uint GetFitHeightToPages()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FitHeightToPages)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.FitHeightToPages];
            else
                return (uint)Options.FitHeightToPages.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFitWidthToPages
        /// Retrieve the fit number of pages to fit into horizontal width of the output 
        /// document when calculating scaling factors.
        /// </summary>
        public uint FitWidthToPages
        {
            get { return GetFitWidthToPages(); }
            set { SetFitWidthToPages(value); }
        }
        /// <summary>
        /// Stores the horizontal page count.
        /// </summary>
        public OptionsCache SetFitWidthToPages (uint FitWidthToPages)
        {
            AddOptionToCache(Options.FitWidthToPages, FitWidthToPages);
            return (this);
        }
        /// <summary>
        /// Cached count or default.
        /// </summary>
        public uint GetFitWidthToPages()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FitWidthToPages)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.FitWidthToPages];
            else
                return (uint)Options.FitWidthToPages.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetShowHiddenCells
        /// Get the hidden cells printing / rendering flag
        ///
        /// If this flag is true hidden cells are printed / rendered. Note that hidden cells
        /// are different from cell formats that have a hidden color.
        /// </summary>
        public bool ShowHiddenCells
        {
            get { return GetShowHiddenCells(); }
            set { SetShowHiddenCells(value); }
        }
        /// <summary>
        /// Caches the hidden-cells flag under its own key, separate from ShowHiddenSpreadSheetData.
        /// </summary>
        public OptionsCache SetShowHiddenCells (bool ShowHiddenCells)
        {
            AddOptionToCache(Options.ShowHiddenCells, ShowHiddenCells);
            return (this);
        }
        /// <summary>
        /// Returns the flag or the default.
        /// </summary>
        public bool GetShowHiddenCells()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ShowHiddenCells)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ShowHiddenCells];
            else
                return (bool)Options.ShowHiddenCells.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetShowColumnHeadings
        /// Get the column headings printing / rendering flag
        ///
        /// If this flag is TRUE headings are printed or rendered in the header area of spreadsheets.
        /// </summary>
        public bool ShowColumnHeadings
        {
            get { return GetShowColumnHeadings(); }
            set { SetShowColumnHeadings(value); }
        }
        /// <summary>
        /// Stores the column headings flag. This is a separate key from RenderHeadings, which
        /// SetSpecialOptions handles.
        /// </summary>
        public OptionsCache SetShowColumnHeadings (bool ShowColumnHeadings)
        {
            AddOptionToCache(Options.ShowColumnHeadings, ShowColumnHeadings);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetShowColumnHeadings()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ShowColumnHeadings)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.ShowColumnHeadings];
            else
                return (bool)Options.ShowColumnHeadings.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetBorderMode
        /// Retreive the border print / render mode.
        /// This flag tells the renderer how the output borders should be created.
        /// </summary>
        public Options.BorderModeValue BorderMode
        {
            get { return GetBorderMode(); }
            set { SetBorderMode(value); }
        }
        /// <summary>
        /// Validated against BorderModeValue before caching.
        /// </summary>
        public OptionsCache SetBorderMode (Options.BorderModeValue BorderMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.BorderModeValue), BorderMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.BorderModeValue");
            AddOptionToCache(Options.BorderMode, BorderMode);
            return (this);
        }
        /// <summary>
        /// Unboxes the border mode or returns the default.
        /// </summary>
        public Options.BorderModeValue GetBorderMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.BorderMode)) 
                return (Options.BorderModeValue)m_cumulativeInfo.m_optionsCache[Options.BorderMode];
            else
                return (Options.BorderModeValue)Options.BorderMode.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetSuppressEmptyCells
        /// Retrieve the value that determines if empty spreadsheet cells are to be rendered or not.
        /// </summary>
        public bool SuppressEmptyCells
        {
            get { return GetSuppressEmptyCells(); }
            set { SetSuppressEmptyCells(value); }
        }
        /// <summary>
        /// Caches the empty-cell suppression flag.
        /// </summary>
        public OptionsCache SetSuppressEmptyCells (bool SuppressEmptyCells)
        {
            AddOptionToCache(Options.SuppressEmptyCells, SuppressEmptyCells);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetSuppressEmptyCells()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.SuppressEmptyCells)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.SuppressEmptyCells];
            else
                return (bool)Options.SuppressEmptyCells.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetIncludeRSMFSummary
        /// Retreive the include summary information flag.
        /// </summary>
        public bool IncludeRSMFSummary
        {
            get { return GetIncludeRSMFSummary(); }
            set { SetIncludeRSMFSummary(value); }
        }
        /// <summary>
        /// Stores the summary flag.
        /// </summary>
        public OptionsCache SetIncludeRSMFSummary (bool IncludeRSMFSummary)
        {
            AddOptionToCache(Options.IncludeRSMFSummary, IncludeRSMFSummary);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetIncludeRSMFSummary()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IncludeRSMFSummary)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.IncludeRSMFSummary];
            else
                return (bool)Options.IncludeRSMFSummary.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetIncludeParticipantDetails
        /// Retreive the include participant information flag.
        /// </summary>
        public bool IncludeParticipantDetails
        {
            get { return GetIncludeParticipantDetails(); }
            set { SetIncludeParticipantDetails(value); }
        }
        /// <summary>
        /// Caches the participant details flag.
        /// </summary>
        public OptionsCache SetIncludeParticipantDetails (bool IncludeParticipantDetails)
        {
            AddOptionToCache(Options.IncludeParticipantDetails, IncludeParticipantDetails);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetIncludeParticipantDetails()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IncludeParticipantDetails)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.IncludeParticipantDetails];
            else
                return (bool)Options.IncludeParticipantDetails.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDefaultPageSize
        /// Retrieve the default page size for output formats that do not have Print Specifications.
        /// </summary>
        public PageInfo DefaultPageSize
        {
            get { return GetDefaultPageSize(); }
            set { SetDefaultPageSize(value); }
        }
        /// <summary>
        /// Stored unchecked. SetSpecialOptions sends the PageInfo at Output scope when the getter
        /// is non-null and the DefaultPageSizeOption bit is set.
        /// </summary>
        public OptionsCache SetDefaultPageSize (PageInfo DefaultPageSize)
        {
            AddOptionToCache(Options.DefaultPageSize, DefaultPageSize);
            return (this);
        }
        /// <summary>
        /// The null test in SetSpecialOptions goes through this getter, so a null set explicitly,
        /// or a null default, suppresses sending.
        /// </summary>
        public PageInfo GetDefaultPageSize()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DefaultPageSize)) 
                return (PageInfo)m_cumulativeInfo.m_optionsCache[Options.DefaultPageSize];
            else
                return (PageInfo)Options.DefaultPageSize.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDefaultPageMargins
        /// Retrieve the default page margins for certain output formats that do not have Print Specifications
        /// </summary>
        public Margins DefaultPageMargins
        {
            get { return GetDefaultPageMargins(); }
            set { SetDefaultPageMargins(value); }
        }
        /// <summary>
        /// Caches the Margins object. SetSpecialOptions sends it only if it is non-null and the
        /// DefaultPrintMarginOption bit is set.
        /// </summary>
        public OptionsCache SetDefaultPageMargins (Margins DefaultPageMargins)
        {
            AddOptionToCache(Options.DefaultPageMargins, DefaultPageMargins);
            return (this);
        }
        /// <summary>
        /// Returns the margins or the default; SetSpecialOptions calls this getter twice, once for
        /// the null test and once for the value.
        /// </summary>
        public Margins GetDefaultPageMargins()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DefaultPageMargins)) 
                return (Margins)m_cumulativeInfo.m_optionsCache[Options.DefaultPageMargins];
            else
                return (Margins)Options.DefaultPageMargins.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetUseDocumentPageSettings
        /// Retrieve the Use Document Page Settings property.
        /// </summary>
        public bool UseDocumentPageSettings
        {
            get { return GetUseDocumentPageSettings(); }
            set { SetUseDocumentPageSettings(value); }
        }
        /// <summary>
        /// Caches the document page settings flag.
        /// </summary>
        public OptionsCache SetUseDocumentPageSettings (bool UseDocumentPageSettings)
        {
            AddOptionToCache(Options.UseDocumentPageSettings, UseDocumentPageSettings);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetUseDocumentPageSettings()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.UseDocumentPageSettings)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.UseDocumentPageSettings];
            else
                return (bool)Options.UseDocumentPageSettings.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageRange
        /// Retrieve the Page Range to be used for imaging and printing, starts at page 1.
        /// </summary>
        public PageRange PageRange
        {
            get { return GetPageRange(); }
            set { SetPageRange(value); }
        }
        /// <summary>
        /// Cached as given. With PrintAll set, SetSpecialOptions sends only the all-pages mode;
        /// otherwise it sends the range mode, then StopPage, then StartPage. The PrintRangeOption
        /// bit must be set for any of this to happen.
        /// </summary>
        public OptionsCache SetPageRange (PageRange PageRange)
        {
            AddOptionToCache(Options.PageRange, PageRange);
            return (this);
        }
        /// <summary>
        /// Returns the range object or the default; SetSpecialOptions reads it once into a local
        /// before branching.
        /// </summary>
        public PageRange GetPageRange()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageRange)) 
                return (PageRange)m_cumulativeInfo.m_optionsCache[Options.PageRange];
            else
                return (PageRange)Options.PageRange.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetLinearizePDFOutput
        /// Retrieve the PDF Linearization property.
        /// </summary>
        public bool LinearizePDFOutput
        {
            get { return GetLinearizePDFOutput(); }
            set { SetLinearizePDFOutput(value); }
        }
        /// <summary>
        /// Caches the linearization flag.
        /// </summary>
        public OptionsCache SetLinearizePDFOutput (bool LinearizePDFOutput)
        {
            AddOptionToCache(Options.LinearizePDFOutput, LinearizePDFOutput);
            return (this);
        }
        /// <summary>
        /// Returns the flag or the default.
        /// </summary>
        public bool GetLinearizePDFOutput()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.LinearizePDFOutput)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.LinearizePDFOutput];
            else
                return (bool)Options.LinearizePDFOutput.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetEmailHeaders
        /// Retrieve information about MS Outlook EMail Headers
        /// </summary>
        public MailHeaders EmailHeaders
        {
            get { return GetEmailHeaders(); }
            set { SetEmailHeaders(value); }
        }
        /// <summary>
        /// Stored as given. SetSpecialOptions sends it through the DASetOption overload that takes
        /// no option number, when it is non-null and the MailHeadersOption bit is set.
        /// </summary>
        public OptionsCache SetEmailHeaders (MailHeaders EmailHeaders)
        {
            AddOptionToCache(Options.EmailHeaders, EmailHeaders);
            return (this);
        }
        /// <summary>
        /// Returns the header set or the default.
        /// </summary>
        public MailHeaders GetEmailHeaders()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.EmailHeaders)) 
                return (MailHeaders)m_cumulativeInfo.m_optionsCache[Options.EmailHeaders];
            else
                return (MailHeaders)Options.EmailHeaders.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetAppendEmailAttachments
        /// Property that determines if email message attachments are exported serially or inline.
        /// </summary>
        public bool AppendEmailAttachments
        {
            get { return GetAppendEmailAttachments(); }
            set { SetAppendEmailAttachments(value); }
        }
        /// <summary>
        /// Caches the attachment placement flag.
        /// </summary>
        public OptionsCache SetAppendEmailAttachments (bool AppendEmailAttachments)
        {
            AddOptionToCache(Options.AppendEmailAttachments, AppendEmailAttachments);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetAppendEmailAttachments()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.AppendEmailAttachments)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.AppendEmailAttachments];
            else
                return (bool)Options.AppendEmailAttachments.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetExportPresentationInformation
        /// Retrieve the presentation information format option setting.
        /// </summary>
        public Options.ExportPresentationInformationValue ExportPresentationInformation
        {
            get { return GetExportPresentationInformation(); }
            set { SetExportPresentationInformation(value); }
        }
        /// <summary>
        /// Validated against ExportPresentationInformationValue before caching.
        /// </summary>
        public OptionsCache SetExportPresentationInformation (Options.ExportPresentationInformationValue ExportPresentationInformation)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.ExportPresentationInformationValue), ExportPresentationInformation))
                throw new OutsideInException("Invalid Enumeration value for type Options.ExportPresentationInformationValue");
            AddOptionToCache(Options.ExportPresentationInformation, ExportPresentationInformation);
            return (this);
        }
        /// <summary>
        /// Unboxes the value or returns the default.
        /// </summary>
        public Options.ExportPresentationInformationValue GetExportPresentationInformation()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ExportPresentationInformation)) 
                return (Options.ExportPresentationInformationValue)m_cumulativeInfo.m_optionsCache[Options.ExportPresentationInformation];
            else
                return (Options.ExportPresentationInformationValue)Options.ExportPresentationInformation.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDocumentIntelligenceFlags
        /// Get the flags to determine how to reconstruct presentation information in the source file.
        /// </summary>
        public Options.DocumentIntelligenceFlagValues DocumentIntelligenceFlags
        {
            get { return GetDocumentIntelligenceFlags(); }
            set { SetDocumentIntelligenceFlags(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetDocumentIntelligenceFlags (Options.DocumentIntelligenceFlagValues DocumentIntelligenceFlags)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.DocumentIntelligenceFlagValues), DocumentIntelligenceFlags))
                throw new OutsideInException("Invalid Enumeration value for type Options.DocumentIntelligenceFlagValues");
            AddOptionToCache(Options.DocumentIntelligenceFlags, DocumentIntelligenceFlags);
            return (this);
        }
        /// <summary>
        /// Returns the flags or their default.
        /// </summary>
        public Options.DocumentIntelligenceFlagValues GetDocumentIntelligenceFlags()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DocumentIntelligenceFlags)) 
                return (Options.DocumentIntelligenceFlagValues)m_cumulativeInfo.m_optionsCache[Options.DocumentIntelligenceFlags];
            else
                return (Options.DocumentIntelligenceFlagValues)Options.DocumentIntelligenceFlags.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetStrokeOutText
        /// Strike through strokes on text.
        /// </summary>
        public bool StrokeOutText
        {
            get { return GetStrokeOutText(); }
            set { SetStrokeOutText(value); }
        }
        /// <summary>
        /// Caches the strike-through flag.
        /// </summary>
        public OptionsCache SetStrokeOutText (bool StrokeOutText)
        {
            AddOptionToCache(Options.StrokeOutText, StrokeOutText);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetStrokeOutText()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.StrokeOutText)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.StrokeOutText];
            else
                return (bool)Options.StrokeOutText.GetDefault();
        }
        
        /// <summary>
        /// IDRUnit::IDRGetRenderEmbeddedFonts
        /// Retrieve the embedded font rendering flag
        /// 
        /// If this flag is set to true any embedded font data present on the file (mostly common in MS Word and RTF files)
        /// will be output.
        /// </summary>
        public bool RenderEmbeddedFonts
        {
            get { return GetRenderEmbeddedFonts(); }
            set { SetRenderEmbeddedFonts(value); }
        }
        /// <summary>
        /// Stores the embedded-font rendering flag. This is separate from EmbedFonts, which
        /// controls embedding fonts in the output.
        /// </summary>
        public OptionsCache SetRenderEmbeddedFonts (bool RenderEmbeddedFonts)
        {
            AddOptionToCache(Options.RenderEmbeddedFonts, RenderEmbeddedFonts);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetRenderEmbeddedFonts()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RenderEmbeddedFonts)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.RenderEmbeddedFonts];
            else
                return (bool)Options.RenderEmbeddedFonts.GetDefault();
        }

        /// <summary>
        /// IDRGetDefaultRenderFont
        /// Retrieve the default rendering font
        /// </summary>
        public FontInfo DefaultRenderFont
        {
            get { return GetDefaultRenderFont(); }
            set { SetDefaultRenderFont(value); }
        }
        /// <summary>
        /// Stored unchecked. SetSpecialOptions sends the FontInfo when it is non-null and the
        /// DefaultPrintFontOption bit is set.
        /// </summary>
        public OptionsCache SetDefaultRenderFont (FontInfo DefaultRenderFont)
        {
            AddOptionToCache(Options.DefaultRenderFont, DefaultRenderFont);
            return (this);
        }
        /// <summary>
        /// Returns the font or the default.
        /// </summary>
        public FontInfo GetDefaultRenderFont()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DefaultRenderFont)) 
                return (FontInfo)m_cumulativeInfo.m_optionsCache[Options.DefaultRenderFont];
            else
                return (FontInfo)Options.DefaultRenderFont.GetDefault();
        }

        /// <summary>
        /// IDRGetFontAliasList
        /// Retrieve a list of font aliases for output formats.
        /// </summary>
        public FontAliases FontAliasList
        {
            get { return GetFontAliasList(); }
            set { SetFontAliasList(value); }
        }
        /// <summary>
        /// Caches the alias list object as given. SetSpecialOptions sends it when it is non-null
        /// and the FontAliasOption bit is set.
        /// </summary>
        public OptionsCache SetFontAliasList (FontAliases FontAliasList)
        {
            AddOptionToCache(Options.FontAliasList, FontAliasList);
            return (this);
        }
        /// <summary>
        /// Returns the cached aliases or the default.
        /// </summary>
        public FontAliases GetFontAliasList()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FontAliasList)) 
                return (FontAliases)m_cumulativeInfo.m_optionsCache[Options.FontAliasList];
            else
                return (FontAliases)Options.FontAliasList.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetEmbedFonts
        /// Retrieve the property that decides whether font related resources are embedded in the output.
        /// </summary>
        public Options.EmbedFontsValue EmbedFonts
        {
            get { return GetEmbedFonts(); }
            set { SetEmbedFonts(value); }
        }
        /// <summary>
        /// Validated and cached. SetSpecialOptions maps None to a single false value; any other
        /// member sends true plus the member cast to int. This happens only when the
        /// EmbedFontsOption bit is set.
        /// </summary>
        public OptionsCache SetEmbedFonts (Options.EmbedFontsValue EmbedFonts)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.EmbedFontsValue), EmbedFonts))
                throw new OutsideInException("Invalid Enumeration value for type Options.EmbedFontsValue");
            AddOptionToCache(Options.EmbedFonts, EmbedFonts);
            return (this);
        }
        /// <summary>
        /// Read once by SetSpecialOptions into a local before the None comparison.
        /// </summary>
        public Options.EmbedFontsValue GetEmbedFonts()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.EmbedFonts)) 
                return (Options.EmbedFontsValue)m_cumulativeInfo.m_optionsCache[Options.EmbedFonts];
            else
                return (Options.EmbedFontsValue)Options.EmbedFonts.GetDefault();
        }

        /// <summary>
        /// IDRGetFontDirectories
        /// Retrieve a list of directories where fonts should be found on the system
        /// </summary>
        public List<DirectoryInfo> FontDirectories
        {
            get { return GetFontDirectories(); }
            set { SetFontDirectories(value); }
        }
        /// <summary>
        /// Stores the caller's list object itself, not a copy, so later changes to that list are
        /// seen through the cache. The string-list options further down copy their input instead.
        /// </summary>
        public OptionsCache SetFontDirectories (List<DirectoryInfo> FontDirectories)
        {
            AddOptionToCache(Options.FontDirectories, FontDirectories);
            return (this);
        }
        /// <summary>
        /// Returns the cached list object itself. SetSpecialOptions joins the directories that
        /// currently exist with ';' and sends the result only if it is non-empty.
        /// </summary>
        public List<DirectoryInfo> GetFontDirectories()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FontDirectories)) 
                return (List<DirectoryInfo>)m_cumulativeInfo.m_optionsCache[Options.FontDirectories];
            else
                return (List<DirectoryInfo>)Options.FontDirectories.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFontFilter
        /// Retrieve a list of fonts to be filtered out of the output
        /// </summary>
        public FontList FontFilter
        {
            get { return GetFontFilter(); }
            set { SetFontFilter(value); }
        }
        /// <summary>
        /// Caches the font list as given. SetSpecialOptions sends it when it is non-null and the
        /// FontFilterOption bit is set.
        /// </summary>
        public OptionsCache SetFontFilter (FontList FontFilter)
        {
            AddOptionToCache(Options.FontFilter, FontFilter);
            return (this);
        }
        /// <summary>
        /// Returns the filter or the default.
        /// </summary>
        public FontList GetFontFilter()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FontFilter)) 
                return (FontList)m_cumulativeInfo.m_optionsCache[Options.FontFilter];
            else
                return (FontList)Options.FontFilter.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetCJKUnifiedPreference
        /// Retrieve a cjk unified base 2 or 3 character country code to prefer when resolving cjk unified characters
        /// </summary>
        public string CJKUnifiedPreference
        {
            get { return GetCJKUnifiedPreference(); }
            set { SetCJKUnifiedPreference(value); }
        }
        /// <summary>
        /// Caches the country code string without checking its length or content.
        /// </summary>
        public OptionsCache SetCJKUnifiedPreference (string CJKUnifiedPreference)
        {
            AddOptionToCache(Options.CJKUnifiedPreference, CJKUnifiedPreference);
            return (this);
        }
        /// <summary>
        /// Returns the cached code, null if null was set, or the default.
        /// </summary>
        public string GetCJKUnifiedPreference()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.CJKUnifiedPreference)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.CJKUnifiedPreference];
            else
                return (string)Options.CJKUnifiedPreference.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetWatermark
        /// Retrieve the watermark information
        /// 
        /// The watermark consists of a watermark data stream, a scale mode, an opacity value, 
        /// horizontal and vertical positions and an anchor for those positions.
        /// </summary>
        public Watermark Watermark
        {
            get { return GetWatermark(); }
            set { SetWatermark(value); }
        }
        /// <summary>
        /// Stored unchecked. SetSpecialOptions sends the full set of watermark settings when the
        /// watermark is enabled, or only zero opacity when it is not. The watermark must be
        /// non-null and the WatermarkOption bit set.
        /// </summary>
        public OptionsCache SetWatermark (Watermark Watermark)
        {
            AddOptionToCache(Options.Watermark, Watermark);
            return (this);
        }
        /// <summary>
        /// Returns the watermark or the default; SetSpecialOptions copies it into a local before
        /// reading its fields.
        /// </summary>
        public Watermark GetWatermark()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.Watermark)) 
                return (Watermark)m_cumulativeInfo.m_optionsCache[Options.Watermark];
            else
                return (Watermark)Options.Watermark.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetTempDirectory
        /// Retrieve the Temp Directory used when loading files and processing them.
        /// </summary>
        public string TempDirectory
        {
            get { return GetTempDirectory(); }
            set { SetTempDirectory(value); }
        }
        /// <summary>
        /// Caches the temp directory path as a string; nothing checks that it exists.
        /// </summary>
        public OptionsCache SetTempDirectory (string TempDirectory)
        {
            AddOptionToCache(Options.TempDirectory, TempDirectory);
            return (this);
        }
        /// <summary>
        /// Returns the path or its default.
        /// </summary>
        public string GetTempDirectory()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.TempDirectory)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.TempDirectory];
            else
                return (string)Options.TempDirectory.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetDocumentMemoryMode
        /// This option controls the behavior for different formats and their memory consumption rates.
        /// </summary>
        public Options.DocumentMemoryModeValue DocumentMemoryMode
        {
            get { return GetDocumentMemoryMode(); }
            set { SetDocumentMemoryMode(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetDocumentMemoryMode (Options.DocumentMemoryModeValue DocumentMemoryMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.DocumentMemoryModeValue), DocumentMemoryMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.DocumentMemoryModeValue");
            AddOptionToCache(Options.DocumentMemoryMode, DocumentMemoryMode);
            return (this);
        }
        /// <summary>
        /// Unboxes the memory mode or returns the default.
        /// </summary>
        public Options.DocumentMemoryModeValue GetDocumentMemoryMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.DocumentMemoryMode)) 
                return (Options.DocumentMemoryModeValue)m_cumulativeInfo.m_optionsCache[Options.DocumentMemoryMode];
            else
                return (Options.DocumentMemoryModeValue)Options.DocumentMemoryMode.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetExportPerformanceMode
        /// This option controls the behavior for different formats and their consumption rates.
        /// </summary>
        public Options.ExportPerformanceModeValue ExportPerformanceMode
        {
            get { return GetExportPerformanceMode(); }
            set { SetExportPerformanceMode(value); }
        }
        /// <summary>
        /// Validated against ExportPerformanceModeValue before caching.
        /// </summary>
        public OptionsCache SetExportPerformanceMode (Options.ExportPerformanceModeValue ExportPerformanceMode)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.ExportPerformanceModeValue), ExportPerformanceMode))
                throw new OutsideInException("Invalid Enumeration value for type Options.ExportPerformanceModeValue");
            AddOptionToCache(Options.ExportPerformanceMode, ExportPerformanceMode);
            return (this);
        }
        /// <summary>
        /// Returns the performance mode or the default.
        /// </summary>
        public Options.ExportPerformanceModeValue GetExportPerformanceMode()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ExportPerformanceMode)) 
                return (Options.ExportPerformanceModeValue)m_cumulativeInfo.m_optionsCache[Options.ExportPerformanceMode];
            else
                return (Options.ExportPerformanceModeValue)Options.ExportPerformanceMode.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetEnableAllSubObjects
        /// Determines whether all objects are converted or a limited set is.
        /// </summary>
        public bool EnableAllSubObjects
        {
            get { return GetEnableAllSubObjects(); }
            set { SetEnableAllSubObjects(value); }
        }
        /// <summary>
        /// Caches the sub-object flag.
        /// </summary>
        public OptionsCache SetEnableAllSubObjects (bool EnableAllSubObjects)
        {
            AddOptionToCache(Options.EnableAllSubObjects, EnableAllSubObjects);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetEnableAllSubObjects()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.EnableAllSubObjects)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.EnableAllSubObjects];
            else
                return (bool)Options.EnableAllSubObjects.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetXXFormatOptions
        /// Retrieve XML Export format options.
        /// </summary>
        public Options.XXFormatOptionValues XXFormatOptions
        {
            get { return GetXXFormatOptions(); }
            set { SetXXFormatOptions(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetXXFormatOptions (Options.XXFormatOptionValues XXFormatOptions)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.XXFormatOptionValues), XXFormatOptions))
                throw new OutsideInException("Invalid Enumeration value for type Options.XXFormatOptionValues");
            AddOptionToCache(Options.XXFormatOptions, XXFormatOptions);
            return (this);
        }
        /// <summary>
        /// Unboxes the format options or returns the default.
        /// </summary>
        public Options.XXFormatOptionValues GetXXFormatOptions()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.XXFormatOptions)) 
                return (Options.XXFormatOptionValues)m_cumulativeInfo.m_optionsCache[Options.XXFormatOptions];
            else
                return (Options.XXFormatOptionValues)Options.XXFormatOptions.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetXMLDefinitionReference
        /// Retrieve the way to reference the XML definition in the output.
        /// </summary>
        public XMLReference XMLDefinitionReference
        {
            get { return GetXMLDefinitionReference(); }
            set { SetXMLDefinitionReference(value); }
        }
        /// <summary>
        /// Cached as given. SetSpecialOptions always sends the reference method to two engine
        /// options, and adds the definition reference to two more unless the method is NONE. The
        /// XMLReferenceOption bit must be set.
        /// </summary>
        public OptionsCache SetXMLDefinitionReference (XMLReference XMLDefinitionReference)
        {
            AddOptionToCache(Options.XMLDefinitionReference, XMLDefinitionReference);
            return (this);
        }
        /// <summary>
        /// Returns the reference object or the default.
        /// </summary>
        public XMLReference GetXMLDefinitionReference()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.XMLDefinitionReference)) 
                return (XMLReference)m_cumulativeInfo.m_optionsCache[Options.XMLDefinitionReference];
            else
                return (XMLReference)Options.XMLDefinitionReference.GetDefault();
        }

        /// <summary>
        /// IDRGetNullReplacementCharacter
        /// null Character Replacement on Input stream
        /// </summary>
        public ushort NullReplacementCharacter
        {
            get { return GetNullReplacementCharacter(); }
            set { SetNullReplacementCharacter(value); }
        }
        /// <summary>
        /// Stored as a boxed ushort without a range check, matching the getter's unboxing.
        /// </summary>
        public OptionsCache SetNullReplacementCharacter (ushort NullReplacementCharacter)
        {
            AddOptionToCache(Options.NullReplacementCharacter, NullReplacementCharacter);
            return (this);
        }
        /// <summary>
        /// Returns the replacement code unit or its default.
        /// </summary>
        public ushort GetNullReplacementCharacter()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.NullReplacementCharacter)) 
                return (ushort)m_cumulativeInfo.m_optionsCache[Options.NullReplacementCharacter];
            else
                return (ushort)Options.NullReplacementCharacter.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageMLFlags
        /// Retrieve the PageML processing flags.
        /// </summary>
        public Options.PageMLFlagValues PageMLFlags
        {
            get { return GetPageMLFlags(); }
            set { SetPageMLFlags(value); }
        }
        /// <summary>
        /// Validated against PageMLFlagValues before caching.
        /// </summary>
        public OptionsCache SetPageMLFlags (Options.PageMLFlagValues PageMLFlags)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.PageMLFlagValues), PageMLFlags))
                throw new OutsideInException("Invalid Enumeration value for type Options.PageMLFlagValues");
            AddOptionToCache(Options.PageMLFlags, PageMLFlags);
            return (this);
        }
        /// <summary>
        /// Returns the flags or their default.
        /// </summary>
        public Options.PageMLFlagValues GetPageMLFlags()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageMLFlags)) 
                return (Options.PageMLFlagValues)m_cumulativeInfo.m_optionsCache[Options.PageMLFlags];
            else
                return (Options.PageMLFlagValues)Options.PageMLFlags.GetDefault();
        }
 
        /// <summary>
        /// IDDRUnit::IDRGetPrinterName
        /// Retrieve the preferred printer name.
        /// </summary> 
        public string PrinterName
        {
            get { return GetPrinterName(); }
            set { SetPrinterName(value); }
        }
        /// <summary>
        /// Caches the printer name as given; nothing checks that the printer exists.
        /// </summary>
        public OptionsCache SetPrinterName (string PrinterName)
        {
            AddOptionToCache(Options.PrinterName, PrinterName);
            return (this);
        }
        /// <summary>
        /// Returns the name or the default.
        /// </summary>
        public string GetPrinterName()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PrinterName)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.PrinterName];
            else
                return (string)Options.PrinterName.GetDefault();
        }

        /// <summary>
        /// IDDRUnit::IDRGetIncludeCharacterAttributes
        /// Retrieve Options for Character Attribute data in SearchML.
        /// </summary>
        public Options.IncludeCharacterAttributeValues IncludeCharacterAttributes
        {
            get { return GetIncludeCharacterAttributes(); }
            set { SetIncludeCharacterAttributes(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetIncludeCharacterAttributes (Options.IncludeCharacterAttributeValues IncludeCharacterAttributes)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.IncludeCharacterAttributeValues), IncludeCharacterAttributes))
                throw new OutsideInException("Invalid Enumeration value for type Options.IncludeCharacterAttributeValues");
            AddOptionToCache(Options.IncludeCharacterAttributes, IncludeCharacterAttributes);
            return (this);
        }
        /// <summary>
        /// Unboxes the attribute selection or returns the default.
        /// </summary>
        public Options.IncludeCharacterAttributeValues GetIncludeCharacterAttributes()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IncludeCharacterAttributes)) 
                return (Options.IncludeCharacterAttributeValues)m_cumulativeInfo.m_optionsCache[Options.IncludeCharacterAttributes];
            else
                return (Options.IncludeCharacterAttributeValues)Options.IncludeCharacterAttributes.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetSearchMLFlags
        /// Retrieve SearchML processing flags.
        /// </summary>
        public Options.SearchMLFlagValues SearchMLFlags
        {
            get { return GetSearchMLFlags(); }
            set { SetSearchMLFlags(value); }
        }
        /// <summary>
        /// Validated against SearchMLFlagValues before caching.
        /// </summary>
        public OptionsCache SetSearchMLFlags (Options.SearchMLFlagValues SearchMLFlags)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.SearchMLFlagValues), SearchMLFlags))
                throw new OutsideInException("Invalid Enumeration value for type Options.SearchMLFlagValues");
            AddOptionToCache(Options.SearchMLFlags, SearchMLFlags);
            return (this);
        }
        /// <summary>
        /// Returns the flags or their default.
        /// </summary>
        public Options.SearchMLFlagValues GetSearchMLFlags()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.SearchMLFlags)) 
                return (Options.SearchMLFlagValues)m_cumulativeInfo.m_optionsCache[Options.SearchMLFlags];
            else
                return (Options.SearchMLFlagValues)Options.SearchMLFlags.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetIncludeSearchMLOffset
        /// Retrieve SearchML Offset Data Flag
        /// </summary>
        public bool IncludeSearchMLOffset
        {
            get { return GetIncludeSearchMLOffset(); }
            set { SetIncludeSearchMLOffset(value); }
        }
        /// <summary>
        /// Caches the offset flag.
        /// </summary>
        public OptionsCache SetIncludeSearchMLOffset (bool IncludeSearchMLOffset)
        {
            AddOptionToCache(Options.IncludeSearchMLOffset, IncludeSearchMLOffset);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetIncludeSearchMLOffset()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.IncludeSearchMLOffset)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.IncludeSearchMLOffset];
            else
                return (bool)Options.IncludeSearchMLOffset.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetSearchMLParaAttributes
        /// Retrieve the SearchML Paragraph attributes flags.
        /// </summary>
        public Options.SearchMLParaAttributeValues SearchMLParaAttributes
        {
            get { return GetSearchMLParaAttributes(); }
            set { SetSearchMLParaAttributes(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetSearchMLParaAttributes (Options.SearchMLParaAttributeValues SearchMLParaAttributes)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.SearchMLParaAttributeValues), SearchMLParaAttributes))
                throw new OutsideInException("Invalid Enumeration value for type Options.SearchMLParaAttributeValues");
            AddOptionToCache(Options.SearchMLParaAttributes, SearchMLParaAttributes);
            return (this);
        }
        /// <summary>
        /// Returns the paragraph attribute flags or their default.
        /// </summary>
        public Options.SearchMLParaAttributeValues GetSearchMLParaAttributes()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.SearchMLParaAttributes)) 
                return (Options.SearchMLParaAttributeValues)m_cumulativeInfo.m_optionsCache[Options.SearchMLParaAttributes];
            else
                return (Options.SearchMLParaAttributeValues)Options.SearchMLParaAttributes.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetUnmappedText
        /// Retrieve SearchML unmapped text settings
        /// </summary>
        public Options.UnmappedTextValue UnmappedText
        {
            get { return GetUnmappedText(); }
            set { SetUnmappedText(value); }
        }
        /// <summary>
        /// Validated against UnmappedTextValue before caching.
        /// </summary>
        public OptionsCache SetUnmappedText (Options.UnmappedTextValue UnmappedText)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.UnmappedTextValue), UnmappedText))
                throw new OutsideInException("Invalid Enumeration value for type Options.UnmappedTextValue");
            AddOptionToCache(Options.UnmappedText, UnmappedText);
            return (this);
        }
        /// <summary>
        /// Unboxes the setting or returns the default.
        /// </summary>
        public Options.UnmappedTextValue GetUnmappedText()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.UnmappedText)) 
                return (Options.UnmappedTextValue)m_cumulativeInfo.m_optionsCache[Options.UnmappedText];
            else
                return (Options.UnmappedTextValue)Options.UnmappedText.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetSuppressFontAttributes
        /// Retrieve settings that control dropping fonts related setting
        /// </summary>
        public Options.SuppressFontAttributeValues SuppressFontAttributes
        {
            get { return GetSuppressFontAttributes(); }
            set { SetSuppressFontAttributes(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetSuppressFontAttributes (Options.SuppressFontAttributeValues SuppressFontAttributes)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.SuppressFontAttributeValues), SuppressFontAttributes))
                throw new OutsideInException("Invalid Enumeration value for type Options.SuppressFontAttributeValues");
            AddOptionToCache(Options.SuppressFontAttributes, SuppressFontAttributes);
            return (this);
        }
        /// <summary>
        /// Returns the suppression flags or their default.
        /// </summary>
        public Options.SuppressFontAttributeValues GetSuppressFontAttributes()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.SuppressFontAttributes)) 
                return (Options.SuppressFontAttributeValues)m_cumulativeInfo.m_optionsCache[Options.SuppressFontAttributes];
            else
                return (Options.SuppressFontAttributeValues)Options.SuppressFontAttributes.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGenerateBulletsAndNumbering
        /// Retrieve the bullets and numbering renderer flag
        /// </summary>
        public bool GenerateBulletsAndNumbering
        {
            get { return GetGenerateBulletsAndNumbering(); }
            set { SetGenerateBulletsAndNumbering(value); }
        }
        /// <summary>
        /// Caches the bullets and numbering flag.
        /// </summary>
        public OptionsCache SetGenerateBulletsAndNumbering (bool GenerateBulletsAndNumbering)
        {
            AddOptionToCache(Options.GenerateBulletsAndNumbering, GenerateBulletsAndNumbering);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetGenerateBulletsAndNumbering()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GenerateBulletsAndNumbering)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.GenerateBulletsAndNumbering];
            else
                return (bool)Options.GenerateBulletsAndNumbering.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGridWrap
        /// Get Grid Wrap conditions / rules.
        /// </summary>
        public GridWrapInfo GridWrap
        {
            get { return GetGridWrap(); }
            set { SetGridWrap(value); }
        }
        /// <summary>
        /// Stored as given. SetSpecialOptions sends only the parts whose own set-flags are true, so
        /// a GridWrapInfo with just MaxRows set sends only the row limit.
        /// </summary>
        public OptionsCache SetGridWrap (GridWrapInfo GridWrap)
        {
            AddOptionToCache(Options.GridWrap, GridWrap);
            return (this);
        }
        /// <summary>
        /// Returns the wrap info or the default.
        /// </summary>
        public GridWrapInfo GetGridWrap()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GridWrap)) 
                return (GridWrapInfo)m_cumulativeInfo.m_optionsCache[Options.GridWrap];
            else
                return (GridWrapInfo)Options.GridWrap.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetGenerateJavascriptTabs
        /// Retrieve rsmf generateJavascript field
        /// </summary>
        public bool GenerateJavascriptTabs
        {
            get { return GetGenerateJavascriptTabs(); }
            set { SetGenerateJavascriptTabs(value); }
        }
        /// <summary>
        /// Caches the JavaScript tabs flag.
        /// </summary>
        public OptionsCache SetGenerateJavascriptTabs (bool GenerateJavascriptTabs)
        {
            AddOptionToCache(Options.GenerateJavascriptTabs, GenerateJavascriptTabs);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetGenerateJavascriptTabs()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.GenerateJavascriptTabs)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.GenerateJavascriptTabs];
            else
                return (bool)Options.GenerateJavascriptTabs.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPreventGraphicOverlap
        /// returns the prevent graphic overlap mode.
        /// </summary>
        public bool PreventGraphicOverlap
        {
            get { return GetPreventGraphicOverlap(); }
            set { SetPreventGraphicOverlap(value); }
        }
        /// <summary>
        /// Stores the overlap prevention flag.
        /// </summary>
        public OptionsCache SetPreventGraphicOverlap (bool PreventGraphicOverlap)
        {
            AddOptionToCache(Options.PreventGraphicOverlap, PreventGraphicOverlap);
            return (this);
        }
        /// <summary>
        /// Cached flag or default.
        /// </summary>
        public bool GetPreventGraphicOverlap()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PreventGraphicOverlap)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.PreventGraphicOverlap];
            else
                return (bool)Options.PreventGraphicOverlap.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetPageBreakLimit
        /// Retrieve the page break limit.
        /// </summary>
        public uint PageBreakLimit
        {
            get { return GetPageBreakLimit(); }
            set { SetPageBreakLimit(value); }
        }
        /// <summary>
        /// Caches the limit as a uint with no range check.
        /// </summary>
        public OptionsCache SetPageBreakLimit (uint PageBreakLimit)
        {
            AddOptionToCache(Options.PageBreakLimit, PageBreakLimit);
            return (this);
        }
        /// <summary>
        /// Returns the limit or its default.
        /// </summary>
        public uint GetPageBreakLimit()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PageBreakLimit)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.PageBreakLimit];
            else
                return (uint)Options.PageBreakLimit.GetDefault();
        }

        /// <summary>
        /// Retrieve WebView Structure mode for HTML rendering outputs.
        /// </summary>
        public Options.WebViewStructureValue WebViewStructure
        {
            get { return GetWebViewStructure(); }
            set { SetWebViewStructure(value); }
        }
        /// <summary>
        /// Validated against WebViewStructureValue before caching.
        /// </summary>
        public OptionsCache SetWebViewStructure (Options.WebViewStructureValue WebViewStructure)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.WebViewStructureValue), WebViewStructure))
                throw new OutsideInException("Invalid Enumeration value for type Options.WebViewStructureValue");
            AddOptionToCache(Options.WebViewStructure, WebViewStructure);
            return (this);
        }
        /// <summary>
        /// Unboxes the structure mode or returns the default.
        /// </summary>
        public Options.WebViewStructureValue GetWebViewStructure()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.WebViewStructure)) 
                return (Options.WebViewStructureValue)m_cumulativeInfo.m_optionsCache[Options.WebViewStructure];
            else
                return (Options.WebViewStructureValue)Options.WebViewStructure.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetURLPathResources
        /// Retrieve the URL path to any non document based resources used by the WebViewer.
        /// </summary>
        public string URLPathResources
        {
            get { return GetURLPathResources(); }
            set { SetURLPathResources(value); }
        }
        /// <summary>
        /// Caches the URL text unchanged; nothing checks its format.
        /// </summary>
        public OptionsCache SetURLPathResources (string URLPathResources)
        {
            AddOptionToCache(Options.URLPathResources, URLPathResources);
            return (this);
        }
        /// <summary>
        /// Returns the path, null if null was set, or the default.
        /// </summary>
        public string GetURLPathResources()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.URLPathResources)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.URLPathResources];
            else
                return (string)Options.URLPathResources.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetURLPathOutput
        /// Retrieve the URL path to any non document based output files.
        /// </summary>
        public string URLPathOutput
        {
            get { return GetURLPathOutput(); }
            set { SetURLPathOutput(value); }
        }
        /// <summary>
        /// Stores the output URL path as given.
        /// </summary>
        public OptionsCache SetURLPathOutput (string URLPathOutput)
        {
            AddOptionToCache(Options.URLPathOutput, URLPathOutput);
            return (this);
        }
        /// <summary>
        /// Cached path or default.
        /// </summary>
        public string GetURLPathOutput()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.URLPathOutput)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.URLPathOutput];
            else
                return (string)Options.URLPathOutput.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetExternalStylesheets
        /// Retrieve one or more external stylesheets to include in the HTML HEAD section. Full paths are required.
        /// </summary>
        public List<string> ExternalStylesheets
        {
            get { return GetExternalStylesheets(); }
            set { SetExternalStylesheets(value); }
        }
        /// <summary>
        /// Caches a copy of the list, so later changes to the caller's list do not reach the cache.
        /// A null argument caches nothing and leaves any earlier list in place.
        /// </summary>
        public OptionsCache SetExternalStylesheets (List<string> ExternalStylesheets)
        {
            if (ExternalStylesheets != null) 
            {
                List<string> optVal = new List<string>();
                foreach (string ext in ExternalStylesheets)
                    optVal.Add(ext);
                AddOptionToCache(Options.ExternalStylesheets, optVal);
            }

            return (this);
        }
        /// <summary>
        /// Returns a fresh copy each time, so callers cannot change the cached list through the
        /// result. When nothing is cached it returns null rather than the option's declared
        /// default.
        /// </summary>
        public List<string> GetExternalStylesheets()
        {      
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.ExternalStylesheets)) 
            {    
                List<string> optVal = (List<string>)m_cumulativeInfo.m_optionsCache[Options.ExternalStylesheets];
                List<string> retval = new List<string>();
                foreach (string ext in optVal)
                    retval.Add(ext);

                return retval;
            }
            else
                return null;
        }

        /// <summary>
        /// IDRUnit::IDRGetPostLibraryScripts
        /// Retrieve JavaScript library files to reference from the output.
        /// </summary>
        public List<string> PostLibraryScripts
        {
            get { return GetPostLibraryScripts(); }
            set { SetPostLibraryScripts(value); }
        }
        /// <summary>
        /// Copies the script list into the cache. Passing null skips the call to AddOptionToCache
        /// entirely.
        /// </summary>
        public OptionsCache SetPostLibraryScripts (List<string> PostLibraryScripts)
        {
            if (PostLibraryScripts != null) 
            {
                List<string> optVal = new List<string>();
                foreach (string js in PostLibraryScripts)
                    optVal.Add(js);
                AddOptionToCache(Options.PostLibraryScripts, optVal);
            }
            
            return (this);
        }
        /// <summary>
        /// Returns a new list built from the cached one, or null when unset;
        /// Options.PostLibraryScripts.GetDefault() is not consulted.
        /// </summary>
        public List<string> GetPostLibraryScripts()
        {      
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PostLibraryScripts)) 
            {  
                List<string> optVal = (List<string>)m_cumulativeInfo.m_optionsCache[Options.PostLibraryScripts];

                List<string> retval = new List<string>();
                foreach (string js in optVal)
                    retval.Add(js);

                return retval;
            }
            else
                return null;
        }

        /// <summary>
        /// IDRUnit::IDRGetPreLibraryScripts
        /// Retrieve JavaScript library files to include in the output.
        /// </summary>
        public List<string> PreLibraryScripts
        {
            get { return GetPreLibraryScripts(); }
            set { SetPreLibraryScripts(value); }
        }
        /// <summary>
        /// Caches a copy of the pre-library list; null leaves the cache unchanged.
        /// </summary>
        public OptionsCache SetPreLibraryScripts (List<string> PreLibraryScripts)
        {
            if (PreLibraryScripts != null) 
            {
                List<string> optVal = new List<string>();
                foreach (string js in PreLibraryScripts)
                    optVal.Add(js);
                AddOptionToCache(Options.PreLibraryScripts, optVal);
            }
            
            return (this);
        }
        /// <summary>
        /// Returns a copy of the cached list, or null if none has been set.
        /// </summary>
        public List<string> GetPreLibraryScripts()
        {      
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.PreLibraryScripts)) 
            {  
                List<string> optVal = (List<string>)m_cumulativeInfo.m_optionsCache[Options.PreLibraryScripts];

                List<string> retval = new List<string>();
                foreach (string js in optVal)
                    retval.Add(js);

                return retval;
            }
            else
                return null;
        }



        /// <summary>
        /// IDRUnit::IDRGetOutputRawtext
        /// Retrieve value for whether text in hidden webfont.
        /// </summary>
        public bool OutputRawtext
        {
            get { return GetOutputRawtext(); }
            set { SetOutputRawtext(value); }
        }
        /// <summary>
        /// Caches the raw text flag.
        /// </summary>
        public OptionsCache SetOutputRawtext(bool OutputRawtext)
        {
            AddOptionToCache(Options.OutputRawtext, OutputRawtext);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetOutputRawtext()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.OutputRawtext)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.OutputRawtext];
            else
                return (bool)Options.OutputRawtext.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFontBaseURL
        /// Retrieve the URL to where the generated fonts for the web can be located in HTTP.
        /// </summary>
        public string FontBaseURL
        {
            get { return GetFontBaseURL(); }
            set { SetFontBaseURL(value); }
        }
        /// <summary>
        /// Caches the base URL as given.
        /// </summary>
        public OptionsCache SetFontBaseURL(string FontBaseURL)
        {
            AddOptionToCache(Options.FontBaseURL, FontBaseURL);
            return (this);
        }
        /// <summary>
        /// Returns the URL or the default.
        /// </summary>
        public string GetFontBaseURL()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FontBaseURL)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.FontBaseURL];
            else
                return (string)Options.FontBaseURL.GetDefault();
        }


        /// <summary>
        /// IDRUnit::IDRGetWebFontPermissions
        /// Retrieve Unit's web font generation permissions flags
        /// </summary>
        public Options.WebFontPermissionValues WebFontPermissions
        {
            get { return GetWebFontPermissions(); }
            set { SetWebFontPermissions(value); }
        }
        /// <summary>
        /// Validated against WebFontPermissionValues before caching.
        /// </summary>
        public OptionsCache SetWebFontPermissions (Options.WebFontPermissionValues WebFontPermissions)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.WebFontPermissionValues), WebFontPermissions))
                throw new OutsideInException("Invalid Enumeration value for type Options.WebFontPermissionValues");
            AddOptionToCache(Options.WebFontPermissions, WebFontPermissions);
            return (this);
        }
        /// <summary>
        /// Returns the permissions or their default.
        /// </summary>
        public Options.WebFontPermissionValues GetWebFontPermissions()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.WebFontPermissions)) 
                return (Options.WebFontPermissionValues)m_cumulativeInfo.m_optionsCache[Options.WebFontPermissions];
            else
                return (Options.WebFontPermissionValues)Options.WebFontPermissions.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetFontReferenceMethod
        /// Retrieve the method by which the output refers to fonts.
        /// </summary>
        public Options.FontReferenceMethodValue FontReferenceMethod
        {
            get { return GetFontReferenceMethod(); }
            set { SetFontReferenceMethod(value); }
        }
        /// <summary>
        /// Enum check, then cache.
        /// </summary>
        public OptionsCache SetFontReferenceMethod (Options.FontReferenceMethodValue FontReferenceMethod)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.FontReferenceMethodValue), FontReferenceMethod))
                throw new OutsideInException("Invalid Enumeration value for type Options.FontReferenceMethodValue");
            AddOptionToCache(Options.FontReferenceMethod, FontReferenceMethod);
            return (this);
        }
        /// <summary>
        /// Unboxes the reference method or returns the default.
        /// </summary>
        public Options.FontReferenceMethodValue GetFontReferenceMethod()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.FontReferenceMethod)) 
                return (Options.FontReferenceMethodValue)m_cumulativeInfo.m_optionsCache[Options.FontReferenceMethod];
            else
                return (Options.FontReferenceMethodValue)Options.FontReferenceMethod.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetEmailAttachmentHandling
        /// Retrieve how email message attachments should be handled.
        /// </summary>
        public Options.EmailAttachmentHandlingValue EmailAttachmentHandling
        {
            get { return GetEmailAttachmentHandling(); }
            set { SetEmailAttachmentHandling(value); }
        }
        /// <summary>
        /// Validated against EmailAttachmentHandlingValue before caching. This is a separate key
        /// from AppendEmailAttachments.
        /// </summary>
        public OptionsCache SetEmailAttachmentHandling (Options.EmailAttachmentHandlingValue EmailAttachmentHandling)
        {
            if (!OILibUtilities.IsValidEnum(typeof(Options.EmailAttachmentHandlingValue), EmailAttachmentHandling))
                throw new OutsideInException("Invalid Enumeration value for type Options.EmailAttachmentHandlingValue");
            AddOptionToCache(Options.EmailAttachmentHandling, EmailAttachmentHandling);
            return (this);
        }
        /// <summary>
        /// Returns the handling mode or the default.
        /// </summary>
        public Options.EmailAttachmentHandlingValue GetEmailAttachmentHandling()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.EmailAttachmentHandling)) 
                return (Options.EmailAttachmentHandlingValue)m_cumulativeInfo.m_optionsCache[Options.EmailAttachmentHandling];
            else
                return (Options.EmailAttachmentHandlingValue)Options.EmailAttachmentHandling.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetWebViewStylesheetName
        /// Retrieve the stylesheet name style parameter used in HTML rendering outputs
        /// </summary>
        public string WebViewStylesheetName
        {
            get { return GetWebViewStylesheetName(); }
            set { SetWebViewStylesheetName(value); }
        }
        /// <summary>
        /// Caches the stylesheet name string.
        /// </summary>
        public OptionsCache SetWebViewStylesheetName (string WebViewStylesheetName)
        {
            AddOptionToCache(Options.WebViewStylesheetName, WebViewStylesheetName);
            return (this);
        }
        /// <summary>
        /// Returns the name or its default.
        /// </summary>
        public string GetWebViewStylesheetName()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.WebViewStylesheetName)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.WebViewStylesheetName];
            else
                return (string)Options.WebViewStylesheetName.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetWebViewLibraryName
        /// Retrieve the JavaScript library name parameter used in HTML rendering outputs
        /// </summary>
        public string WebViewLibraryName
        {
            get { return GetWebViewLibraryName(); }
            set { SetWebViewLibraryName(value); }
        }
        /// <summary>
        /// Stores the library name string.
        /// </summary>
        public OptionsCache SetWebViewLibraryName (string WebViewLibraryName)
        {
            AddOptionToCache(Options.WebViewLibraryName, WebViewLibraryName);
            return (this);
        }
        /// <summary>
        /// Cached name or default.
        /// </summary>
        public string GetWebViewLibraryName()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.WebViewLibraryName)) 
                return (string)m_cumulativeInfo.m_optionsCache[Options.WebViewLibraryName];
            else
                return (string)Options.WebViewLibraryName.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetRawTextBufferSize
        /// Retrieve the raw text buffer size.
        /// </summary>
        public uint RawTextBufferSize
        {
            get { return GetRawTextBufferSize(); }
            set { SetRawTextBufferSize(value); }
        }
        /// <summary>
        /// Caches the buffer size as a uint; zero is accepted.
        /// </summary>
        public OptionsCache SetRawTextBufferSize (uint RawTextBufferSize)
        {
            AddOptionToCache(Options.RawTextBufferSize, RawTextBufferSize);
            return (this);
        }
        /// <summary>
        /// Returns the size or its default.
        /// </summary>
        public uint GetRawTextBufferSize()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RawTextBufferSize)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.RawTextBufferSize];
            else
                return (uint)Options.RawTextBufferSize.GetDefault();
        }

        /// <summary>
        /// IDRUnit::IDRGetVectorObjectLimit
        /// Maximum Number of Vector paths processed from input stream.
        /// 
        /// A vector path is a series of vector graphics objects that form a single drawing and are grouped together as 
        /// a single unit. For example, a software company art department may use a graphics programme to design a logo 
        /// which would be a vector path.
        /// </summary>
        public uint VectorObjectLimit
        {
            get { return GetVectorObjectLimit(); }
            set { SetVectorObjectLimit(value); }
        }
        /// <summary>
        /// Stores the object limit under its own key, separate from PDFInputMaxVectorPaths.
        /// </summary>
        public OptionsCache SetVectorObjectLimit (uint VectorObjectLimit)
        {
            AddOptionToCache(Options.VectorObjectLimit, VectorObjectLimit);
            return (this);
        }
        /// <summary>
        /// Returns the limit or its default.
        /// </summary>
        public uint GetVectorObjectLimit()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.VectorObjectLimit)) 
                return (uint)m_cumulativeInfo.m_optionsCache[Options.VectorObjectLimit];
            else
                return (uint)Options.VectorObjectLimit.GetDefault();
        }

        /// <summary>
        /// Retrieve the redaction color
        /// </summary>
        public ColorInfo RedactionColor
        {
            get { return GetRedactionColor(); }
            set { SetRedactionColor(value); }
        }
        /// <summary>
        /// Caches the color object exactly as given.
        /// </summary>
        public OptionsCache SetRedactionColor (ColorInfo RedactionColor)
        {
            AddOptionToCache(Options.RedactionColor, RedactionColor);
            return (this);
        }
        /// <summary>
        /// Returns the redaction color or the default.
        /// </summary>
        public ColorInfo GetRedactionColor()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RedactionColor)) 
                return (ColorInfo)m_cumulativeInfo.m_optionsCache[Options.RedactionColor];
            else
                return (ColorInfo)Options.RedactionColor.GetDefault();
        }

        /// <summary>
        /// Retrieve label visibility
        /// Controls whether the redaction label is displayed when the redaction is visible.
        /// </summary>
        public bool RedactionLabelsVisible
        {
            get { return GetRedactionLabelsVisible(); }
            set { SetRedactionLabelsVisible(value); }
        }
        /// <summary>
        /// Caches the label visibility flag.
        /// </summary>
        public OptionsCache SetRedactionLabelsVisible (bool RedactionLabelsVisible)
        {
            AddOptionToCache(Options.RedactionLabelsVisible, RedactionLabelsVisible);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetRedactionLabelsVisible()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RedactionLabelsVisible)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.RedactionLabelsVisible];
            else
                return (bool)Options.RedactionLabelsVisible.GetDefault();
        }

        /// <summary>
        /// Retrieve the redaction label font
        /// </summary>
        public FontInfo RedactionLabelFont
        {
            get { return GetRedactionLabelFont(); }
            set { SetRedactionLabelFont(value); }
        }
        /// <summary>
        /// Cached unchecked. SetSpecialOptions sends the face and the height cast to int when the
        /// font is non-null and the RedactionLabelFontOption bit is set.
        /// </summary>
        public OptionsCache SetRedactionLabelFont (FontInfo RedactionLabelFont)
        {
            AddOptionToCache(Options.RedactionLabelFont, RedactionLabelFont);
            return (this);
        }
        /// <summary>
        /// Returns the label font or the default; SetSpecialOptions reads it three times, once for
        /// the null test and once for each field.
        /// </summary>
        public FontInfo GetRedactionLabelFont()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RedactionLabelFont)) 
                return (FontInfo)m_cumulativeInfo.m_optionsCache[Options.RedactionLabelFont];
            else
                return (FontInfo)Options.RedactionLabelFont.GetDefault();
        }

        /// <summary>
        /// Retrieve enabled
        /// Controls whether redactions are enabled.
        /// </summary>
        public bool RedactionsEnabled
        {
            get { return GetRedactionsEnabled(); }
            set { SetRedactionsEnabled(value); }
        }
        /// <summary>
        /// Caches the redactions-enabled flag.
        /// </summary>
        public OptionsCache SetRedactionsEnabled (bool RedactionsEnabled)
        {
            AddOptionToCache(Options.RedactionsEnabled, RedactionsEnabled);
            return (this);
        }
        /// <summary>
        /// Returns the flag or its default.
        /// </summary>
        public bool GetRedactionsEnabled()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.RedactionsEnabled)) 
                return (bool)m_cumulativeInfo.m_optionsCache[Options.RedactionsEnabled];
            else
                return (bool)Options.RedactionsEnabled.GetDefault();
        }

        /// <summary>
        /// Retrieve the margin text font
        /// </summary>
        public FontInfo MarginTextFont
        {
            get { return GetMarginTextFont(); }
            set { SetMarginTextFont(value); }
        }
        /// <summary>
        /// Stored as given. SetSpecialOptions sends the face and the height cast to int when the
        /// font is non-null and the MargintextFontOption bit is set.
        /// </summary>
        public OptionsCache SetMarginTextFont (FontInfo MarginTextFont)
        {
            AddOptionToCache(Options.MarginTextFont, MarginTextFont);
            return (this);
        }
        /// <summary>
        /// Returns the margin font or the default.
        /// </summary>
        public FontInfo GetMarginTextFont()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.MarginTextFont)) 
                return (FontInfo)m_cumulativeInfo.m_optionsCache[Options.MarginTextFont];
            else
                return (FontInfo)Options.MarginTextFont.GetDefault();
        }

        /// <summary>
        /// Margin text object; its setter and getter follow the same cache pattern as the other
        /// options.
        /// </summary>
        public MarginText MarginText
        {
            get { return GetMarginText(); }
            set { SetMarginText(value); }
        }
        /// <summary>
        /// Cached unchecked. SetSpecialOptions sends the whole MarginText object when it is
        /// non-null and the MargintextOption bit is set.
        /// </summary>
        public OptionsCache SetMarginText (MarginText MarginText)
        {
            AddOptionToCache(Options.MarginText, MarginText);
            return (this);
        }
        /// <summary>
        /// Returns the margin text or its default.
        /// </summary>
        public MarginText GetMarginText()
        {
            if (m_cumulativeInfo.m_optionsCache.ContainsKey(Options.MarginText)) 
                return (MarginText)m_cumulativeInfo.m_optionsCache[Options.MarginText];
            else
                return (MarginText)Options.MarginText.GetDefault();
        }

        /// <summary>
        /// Parses the payload into a JObject, selects the member at the path tagOptionsName, and
        /// binds it to OILibraryOptions. A present exporter block replaces the exporter options of
        /// both records; the technology dictionary is then applied option by option. Text that is
        /// not a JSON object makes JObject.Parse throw, and a path with no match raises
        /// ArgumentException.
        /// </summary>
        public OptionsCache SetOptions(string jsonPayload, string tagOptionsName)
        {
            try
            {
                if(jsonPayload == null)
                {
                    throw new ArgumentNullException("jsonPayload");
                }
                if(tagOptionsName == null)
                {
                    throw new ArgumentNullException("tagOptionsName");
                }

                var options = JObject.Parse(jsonPayload);
                // SelectToken takes a JSON path, so a dotted tag such as outer.inner reaches a
                // nested member.
                JToken optionsToken = options.SelectToken(tagOptionsName);
                if(optionsToken == null)
                {
                    throw new ArgumentException("Did not find child element " + tagOptionsName);
                }

                OILibraryOptions libs = optionsToken.ToObject<OILibraryOptions>();

                if(libs.exporter != null)
                {
                    // Both records end up pointing to the same ExporterOptions instance from the
                    // payload. A change made through either record shows in the other until a
                    // source-file call gives m_srcInfo a new record.
                    m_cumulativeInfo.exporterOpts = m_srcInfo.exporterOpts = libs.exporter;
                }

                // A payload without a technology member passes null to the dictionary overload,
                // which then throws ArgumentNullException, after the exporter options have already
                // been replaced.
                return SetOptions(libs.technology);
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Used when the exporter and technology members sit at the top level: with an empty path,
        /// SelectToken returns the parsed root itself.
        /// </summary>
        public OptionsCache SetOptions(string jsonOptionsString)
        {
            try
            {
                return SetOptions(jsonOptionsString, "");
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Walks every option listed by Options.EnumerateOptions and looks each one up by its Name.
        /// Dictionary keys that match no option are ignored. Matching uses the dictionary's own
        /// comparer, which is case-sensitive unless the caller supplied another one.
        /// </summary>
        public OptionsCache SetOptions(Dictionary<string, object> optionsList)
        {
            if(optionsList == null)
            {
                throw new ArgumentNullException("optionsList");
            }

            try
            {
                var enumerateOptions = Options.EnumerateOptions();
                foreach(Options option in enumerateOptions)
                {
                    if(optionsList.ContainsKey(option.Name))
                    {
                        try
                        {
                            // If conversion fails or Set throws, the empty catch drops that value
                            // and the loop continues. For example, "Huge" for an enum with no such
                            // member is skipped, and the remaining options still apply.
                            object val = GetObjectFromStringAndDataType(optionsList[option.Name], option.DataType);
                            option.Set(this, val);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }

                return this;
            }
            catch(Exception)
            {
                throw;
            }
        }

        /* start uses of serialize json*/


        private object GetObjectFromStringAndDataType(object dataObj, Type type)
        {
            // A null value converts to null for every target type, including value types; what
            // happens next is up to option.Set.
            if(dataObj == null)
            {
                return null;
            }
            
            // The conversion is chosen by target type, in order: enums; types whose full name
            // starts with OutsideIn, which are deserialized from the value's string form as JSON;
            // generic lists; and Convert.ChangeType for everything else.
            if(type.IsEnum)
            {
                object objEnumValue;
                if(dataObj is string)
                {
                    string strEnumValue = (string)dataObj;
                    // The literal "None" has a fallback: if the enum has no member of that name,
                    // numeric zero is used, so "None" means zero for any enum type.
                    if(strEnumValue == "None")
                    {
                        try
                        {
                            objEnumValue = Enum.Parse(type, strEnumValue);
                        }
                        catch(Exception)
                        {
                            objEnumValue = Enum.ToObject(type, 0);
                        }
                    }
                    else
                    {
                        try
                        {
                            // Any other string must parse. Enum.Parse accepts a member name, a
                            // comma-separated list of names, or a number written as a string, and
                            // matches names case-sensitively. A failure is rethrown to SetOptions,
                            // which drops the value.
                            objEnumValue = Enum.Parse(type, strEnumValue);
                        }
                        catch(Exception)
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    // JSON numbers arrive as non-string objects. Convert.ToInt32 narrows them, and
                    // Enum.ToObject accepts any int even if no member has that value, so 2 becomes
                    // the enum value 2. A number outside Int32 range throws OverflowException.
                    Int32 intEnumValue = Convert.ToInt32(dataObj);
                    objEnumValue = Enum.ToObject(type, intEnumValue);
                }

                return objEnumValue;
            }
            else if(type.FullName.StartsWith("OutsideIn"))
            {
                // These are expected to be strings.
                return JsonConvert.DeserializeObject(dataObj.ToString(), type, new JsonSerializerSettings { });
            }
            else if(type.FullName.StartsWith("System.Collections.Generic.List"))
            {
                // The element type is recognised by a substring of the full type name, so
                // List<string> maps to a string sequence deserialized from the value's JSON text.
                if(type.FullName.Contains("System.String"))
                {
                    return JsonConvert.DeserializeObject<IEnumerable<string>>(dataObj.ToString());
                }
                else if(type.FullName.Contains("DirectoryInfo"))
                {
                    // Directory lists are read with the same converter pair that
                    // GetOptionsJsonString uses for writing, so the directory JSON it produces can
                    // be parsed here.
                    var settings = new JsonSerializerSettings
                    {
                        Converters = new List<JsonConverter> { new FileSystemInfoConverter(), new StringEnumConverter() }
                    };
                    return JsonConvert.DeserializeObject<IEnumerable<DirectoryInfo>>(dataObj.ToString(), settings);
                }
                else
                {
                    // Other list element types come back as untyped object sequences.
                    return JsonConvert.DeserializeObject<IEnumerable<object>>(dataObj.ToString());
                }
            }

            // Remaining types, mostly primitives, go through Convert.ChangeType. A JSON integer
            // 300 becomes uint 300 for a uint option and the string "true" becomes bool true,
            // while -1 for a uint throws OverflowException, which SetOptions then absorbs.
            return Convert.ChangeType(dataObj, type);
        }

        /// <summary>
        /// Gets the json string of all the options with values set 
        /// </summary>
        /// <returns></returns>
        public string GetOptionsAsJsonValueString()
        {
            // Only entries present in the cumulative cache are included, keyed by option Name.
            // Options left at their defaults are therefore absent, and this is the string
            // SetOptions(hdoc, scope) sends in the cumulative JSON push.
            Dictionary<string, object> allOptions = new Dictionary<string, object>();
            foreach(Options key in m_cumulativeInfo.m_optionsCache.Keys)
            {
                allOptions[key.Name] = m_cumulativeInfo.m_optionsCache[key];
            }

            return GetOptionsJsonString(allOptions);
        }

        /// <summary>
        /// Unlike GetOptionsAsJsonValueString, this includes every option listed by
        /// Options.EnumerateOptions, not just the cached ones.
        /// </summary>
        public string GetAllOptionsAsJson()
        {
            return GetOptionsJsonString(GetAllOptions());
        }

        private Dictionary<string, object> GetAllOptions()
        {
            try
            {
                var allOptions = Options.EnumerateOptions();
                Dictionary<string, object> optionsList = new Dictionary<string, object>();
                foreach(Options option in allOptions)
                {
                    // Each option reads its value through this cache object; a later duplicate
                    // Name would overwrite an earlier entry in the dictionary.
                    optionsList[option.Name] = option.Get(this);
                }

                return optionsList;
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Wraps the technology dictionary with the cumulative exporter options in an
        /// OILibraryOptions, the same shape that SetOptions(jsonPayload, tag) reads.
        /// StringEnumConverter writes enums as member names, which GetObjectFromStringAndDataType
        /// parses back with Enum.Parse.
        /// </summary>
        public string GetOptionsJsonString(Dictionary<string, object> techOptions)
        {
            OILibraryOptions libs = new OILibraryOptions();
            libs.exporter = m_cumulativeInfo.exporterOpts;
            libs.technology = techOptions;

            var settings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new FileSystemInfoConverter(), new StringEnumConverter() }
            };

            return JsonConvert.SerializeObject(libs, settings);
        }

        /// <summary>
        /// Its lower-case property names are the JSON member names exporter and technology, used
        /// both by ToObject when parsing and by SerializeObject when writing.
        /// </summary>
        internal class OILibraryOptions
        {
            public ExporterOptions exporter { get; set; }

            public Dictionary<string, object> technology { get; set; }            
        }

        /* end uses of serialize json*/


        #region IExporterOptionsV2

        public string ApplicationName
        {
            // Reads from the per-file record, while the setter writes both records, so the two
            // agree until a source-file call replaces m_srcInfo.
            get
            { return m_srcInfo.exporterOpts.ApplicationName; }
            // The chained assignment stores one value in both exporter option sets.
            set
            { m_srcInfo.exporterOpts.ApplicationName = m_cumulativeInfo.exporterOpts.ApplicationName = value; }
        }

        public bool GenerateOutputHashMetric
        {
            // Read from the per-file exporter options.
            get
            { return m_srcInfo.exporterOpts.GenerateOutputHashMetric; }
            // Written to both records in one chained assignment.
            set
            { m_srcInfo.exporterOpts.GenerateOutputHashMetric = m_cumulativeInfo.exporterOpts.GenerateOutputHashMetric = value; }
        }

        #endregion

        // our specific implementation

        private bool m_bProcessingFirstFile = true;

        // constructors
        public OptionsCacheImpl()
        {
            // Starts with empty per-file and cumulative records, so every getter returns declared
            // defaults until a setter runs.
            m_srcInfoList = new List<SourceFileInfo>();
            m_srcInfo = new SourceFileInfo();
            m_cumulativeInfo = new SourceFileInfo();
        }

        /// <summary>
        /// Begins from empty records, then copies the original's cumulative options into both the
        /// per-file and cumulative records, so the copy starts from the original's current option
        /// state. The destination format, export template and link configuration are shared by
        /// reference. The source list, destination file and stream, link, handle and first-file
        /// state are not copied.
        /// </summary>
        public OptionsCacheImpl(OptionsCacheImpl orig)
            : this()
        {
            m_dstFileId = orig.m_dstFileId;
            m_templateio = orig.m_templateio;
            _OILinkConfig = orig._OILinkConfig;
            m_srcInfo.InheritSourceFileInfo(orig.m_cumulativeInfo);
            m_cumulativeInfo.InheritSourceFileInfo(orig.m_cumulativeInfo);
        }

        /// <summary>
        /// Bits are only ORed in here, so a flag set once stays set in these records. For example,
        /// setting a watermark and then a TIFF option leaves both bits set.
        /// </summary>
        protected void SetSpecialOptionFlag(SpecialOptionsValue flag)
        {
            m_srcInfo.m_SpecialOptionsSetFlag |= flag;
            m_cumulativeInfo.m_SpecialOptionsSetFlag |= flag;
        }
        /// <summary>
        /// Pushes cached options to the engine for one scope. A link that accepts a cumulative set
        /// gets one JSON string at scope zero and nothing at other scopes. Otherwise each cached
        /// option whose scope matches is sent individually, followed by the composite special
        /// options for that scope.
        /// </summary>
        protected void SetOptions(IOIHandle hdoc, OptionScopeValue scope)
        {
            if (m_lnk.CanHandleCumulativeSet)
            {
                // The whole cached set goes as one JSON string at scope zero. Per-option sends and
                // SetSpecialOptions are skipped on this path.
                if (scope == 0)
                {
                    // Only cached options are serialised, so options never set are not sent at
                    // all.
                    string opts = GetOptionsAsJsonValueString();

                    m_lnk.SetCumulativeOptions(opts);
                }
                return;
            }

            try
            {
                // Iterates the cumulative cache, which holds options set both before and after the
                // current source file was chosen.
                foreach (Options opt in m_cumulativeInfo.m_optionsCache.Keys)
                {
                    // Each option sends itself through the link against m_hdoc, while
                    // SetSpecialOptions below uses the hdoc argument.
                    if (opt.GetOptionScope() == scope)
                        opt.SetOption(m_lnk, m_hdoc, m_cumulativeInfo.m_optionsCache[opt]);
                }

                // Runs after the individual options, so the composite values it builds are sent
                // after any plain option of the same scope.
                SetSpecialOptions(hdoc, scope);
            }
            catch (Exception ex)
            {
                // Any failure in the loop or in the special options is rethrown as
                // OutsideInException, with the original as the inner exception and its message
                // kept.
                throw new OutsideInException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Removing before adding makes the newest value win; Dictionary.Add alone would throw
        /// ArgumentException on a key already present. A non-zero special flag on the option is
        /// then ORed into both records, which later lets SetSpecialOptions build that composite
        /// value.
        /// </summary>
        internal void AddOptionToCache(Options opt, object val)
        {
            if (m_srcInfo.m_optionsCache.ContainsKey(opt))
                m_srcInfo.m_optionsCache.Remove(opt);
            m_srcInfo.m_optionsCache.Add(opt, val);

            if (m_cumulativeInfo.m_optionsCache.ContainsKey(opt))
                m_cumulativeInfo.m_optionsCache.Remove(opt);
            m_cumulativeInfo.m_optionsCache.Add(opt, val);

            if (opt.m_SpecialOptionFlag != 0)
                SetSpecialOptionFlag(opt.m_SpecialOptionFlag);
        }
        /// <summary>
        /// Untyped version of the typed getters: the cumulative value, or the option's default when
        /// no entry exists.
        /// </summary>
        internal object GetOptionFromCache(Options opt)
        {
            object val;

            if (m_cumulativeInfo.m_optionsCache.ContainsKey(opt))
                val = m_cumulativeInfo.m_optionsCache[opt];
            else
                val = opt.GetDefault();

            return val;
        }

        /// <summary>
        /// Prepares m_srcInfo for a new source. Trace: the first SetSourceFile call keeps the
        /// existing record, with any options already set, and clears m_bProcessingFirstFile. A
        /// later SetSourceFile clears the list, starts a fresh record and fills it from the
        /// cumulative set. AddSourceFile after that starts a fresh record filled from the
        /// cumulative set without clearing the list.
        /// </summary>
        private void SetupSourceFile(bool FirstFile)
        {
            m_bDirtyFlag = true;    // make sure we flag this cache for new options
            if (FirstFile)           // clear out the source list
                m_srcInfoList.Clear();
            // The record that was in use before any source call is kept, so options set beforehand
            // stay on it for the first file.
            if (!m_bProcessingFirstFile) // first file cleared prior to being filled.
                m_srcInfo = new SourceFileInfo();

            if (FirstFile)
            {
                if (m_bProcessingFirstFile)
                {
                    m_bProcessingFirstFile = false;
                }
                else                                   // Copy the cumulative set that has been curried to this point
                {
                    // A second or later SetSourceFile starts its fresh record from everything set
                    // so far, so the new batch keeps earlier options.
                    m_srcInfo.InheritSourceFileInfo(m_cumulativeInfo);
                }
            }
            else
            {
                // An added file inherits the cumulative options, so options set after a previous
                // AddSourceFile also apply to this file.
                m_srcInfo.InheritSourceFileInfo(m_cumulativeInfo);
            }
        }

        /// <summary>
        /// Records a path-based source. The list stores a reference to m_srcInfo, so options set
        /// later, until the next source call, land on this file's record.
        /// </summary>
        private void SetSourceFileHelper(bool FirstFile, FileInfo file)
        {
            SetupSourceFile(FirstFile);

            m_srcInfo.m_srcFile = file;
            m_srcInfo.m_srcFileType = IO_FILETYPE.Name;
            m_srcInfoList.Add(m_srcInfo);
        }

        /// <summary>
        /// Wraps a caller-owned stream. It must be readable and seekable, and either failed check
        /// raises OutsideInException.
        /// </summary>
        private void SetSourceFileHelper(bool FirstFile, Stream strm, string Filename)
        {
            SetupSourceFile(FirstFile);

            if (strm == null)
                throw new OutsideInException("Input stream should not be null");
            if (!strm.CanRead || !strm.CanSeek)
                throw new OutsideInException("Input stream should be readable and seekable");

            // The file name may be null; it is passed to StreamToBasicIO along with the stream.
            m_srcInfo.m_srcStream = new StreamToBasicIO(strm, Filename, false);
            m_srcInfo.m_srcFileType = IO_FILETYPE.Stream;
            m_srcInfoList.Add(m_srcInfo);
        }

        /// <summary>
        /// Records a memory-mapped source built by the string overloads below and marks the record
        /// as MemMapFile.
        /// </summary>
        private void SetSourceFileHelper(bool FirstFile, IOIMemMapFile memMapFile)
        {
            SetupSourceFile(FirstFile);

            m_srcInfo.m_srcMemMapFile = memMapFile;
            m_srcInfo.m_srcFileType = IO_FILETYPE.MemMapFile;
            m_srcInfoList.Add(m_srcInfo);
        }

        /// <summary>
        /// Starts a new batch with this file as its first member.
        /// </summary>
        public virtual OptionsCache SetSourceFile(FileInfo file)
        {
            SetSourceFileHelper(true, file);
            return this;
        }

        /// <summary>
        /// Starts a new batch from a stream, without a file name.
        /// </summary>
        public virtual OptionsCache SetSourceFile(Stream file)
        {
            SetSourceFileHelper(true, file, null);
            return this;
        }

        /// <summary>
        /// Starts a new batch from a stream and records the given name with it.
        /// </summary>
        public virtual OptionsCache SetSourceFile(Stream file, string Filename)
        {
            SetSourceFileHelper(true, file, Filename);
            return this;
        }

        /// <summary>
        /// Appends a file to the current batch; it inherits the cumulative options.
        /// </summary>
        public virtual OptionsCache AddSourceFile(FileInfo file)
        {
            SetSourceFileHelper(false, file);
            return this;
        }

        /// <summary>
        /// Appends a stream with no name to the current batch.
        /// </summary>
        public virtual OptionsCache AddSourceFile(Stream file)
        {
            SetSourceFileHelper(false, file, null);
            return this;
        }

        /// <summary>
        /// Appends a named stream. Unlike the other AddSourceFile overloads, it also sets
        /// m_bNextFile.
        /// </summary>
        public virtual OptionsCache AddSourceFile(Stream file, string Filename)
        {
            SetSourceFileHelper(false, file, Filename);
            m_bNextFile = true;
            return this;
        }

        /// <summary>
        /// Builds an OIMemMapFile from the handle name, file name and size, then appends it to the
        /// current batch.
        /// </summary>
        public virtual OptionsCache AddSourceFile(String MemMapFileHandleName, String Filename, Int64 FileSize)
        {
            SetSourceFileHelper(false, 
                new OIMemMapFile(MemMapFileHandleName, Filename, FileSize));
            return this;
        }

        /// <summary>
        /// Starts a new batch whose first source is a memory-mapped file.
        /// </summary>
        public virtual OptionsCache SetSourceFile(String MemMapFileHandleName, String Filename, Int64 FileSize)
        {
            SetSourceFileHelper(true,
                new OIMemMapFile(MemMapFileHandleName, Filename, FileSize));
            return this;
        }

        /// <summary>
        /// Stores the id in both exporter option sets. It is forwarded to the link immediately only
        /// if a link is attached; otherwise it stays in the options.
        /// </summary>
        public OptionsCache SetConversionId(String convId)
        {
            m_cumulativeInfo.exporterOpts.ConversionId =
                m_srcInfo.exporterOpts.ConversionId =
                convId;

            if (m_lnk != null)
            {
                m_lnk.ConversionId = convId;
            }

            return this;
        }

        /// <summary>
        /// Stores the format in both exporter option sets and sets the dirty flag, so the cache is
        /// marked for an options refresh.
        /// </summary>
        public OptionsCache SetSourceFormat(IFileFormat fileId)
        {
            m_cumulativeInfo.exporterOpts.SourceFormat =
                m_srcInfo.exporterOpts.SourceFormat =
                fileId;
            m_bDirtyFlag = true;
            return this;
        }

        /// <summary>
        /// Records a path target. Any stream set earlier stays in m_dstStream, and the type field
        /// decides which target applies.
        /// </summary>
        public OptionsCache SetDestinationFile(FileInfo file)
        {
            m_dstFile = file;
            m_dstFileType = IO_FILETYPE.Name;
            return this;
        }

        /// <summary>
        /// A stream without a file name; the checks run in the two-argument overload.
        /// </summary>
        public OptionsCache SetDestinationFile(Stream file)
        {
            return SetDestinationFile(file, null);
        }

        /// <summary>
        /// The destination stream must support reading, writing and seeking; a stream lacking any
        /// of these is rejected before any field changes.
        /// </summary>
        public OptionsCache SetDestinationFile(Stream file, string Filename)
        {
            if (file == null)
                throw new OutsideInException("Output stream should not be null");
            if (!file.CanWrite || !file.CanSeek || !file.CanRead)
                throw new OutsideInException("Input stream should be readable, writeable and seekable");

            m_dstFileType = IO_FILETYPE.Stream;
            m_dstStream = new StreamToBasicIO(file, Filename, true);
            return this;
        }

        /// <summary>
        /// Stores the output format; unlike SetSourceFormat it does not set the dirty flag.
        /// </summary>
        public OptionsCache SetDestinationFormat(IFileFormat fileId)
        {
            m_dstFileId = fileId;
            return this;
        }

        /// <summary>
        /// Accepts the concrete FileFormat type and stores it in the same IFileFormat field.
        /// </summary>
        public OptionsCache SetDestinationFormat(FileFormat fileId)
        {
            m_dstFileId = fileId;
            return this;
        }

        /// <summary>
        /// Returns whatever format was last set, or null on a fresh cache.
        /// </summary>
        public IFileFormat GetDestinationFormat()
        {
            return (m_dstFileId);
        }

        /// <summary>
        /// Wraps the callback once and gives both records the same handler object, then marks the
        /// CallbackOption bit for later pushes.
        /// </summary>
        public OptionsCache SetCallbackHandler(Callback callback)
        {
            m_cumulativeInfo.m_callback = new OILinkCallbackHandler(callback);
            m_srcInfo.m_callback = m_cumulativeInfo.m_callback;
            SetSpecialOptionFlag(SpecialOptionsValue.CallbackOption);
            return this;
        }

        /// <summary>
        /// Each record gets its own copy of the list, so changes to the caller's list after the
        /// call reach neither record. Null clears the passwords in both records.
        /// </summary>
        public OptionsCache SetPasswordsList(List<string> Passwords)
        {
            if (Passwords != null)
            {
                m_srcInfo.exporterOpts.Passwords = new List<string>(Passwords);
                m_cumulativeInfo.exporterOpts.Passwords = new List<string>(Passwords);
            }
            else
            {
                m_srcInfo.exporterOpts.Passwords = null;
                m_cumulativeInfo.exporterOpts.Passwords = null;
            }

            return this;
        }

        /// <summary>
        /// Copies the URL list into each record separately, or clears both when given null.
        /// </summary>
        public OptionsCache SetAllowedURLs(List<string> Urls)
        {
            if (Urls != null)
            {
                m_srcInfo.exporterOpts.AllowedUrls = new List<string>(Urls);
                m_cumulativeInfo.exporterOpts.AllowedUrls = new List<string>(Urls);
            }
            else
            {
                m_srcInfo.exporterOpts.AllowedUrls = null;
                m_cumulativeInfo.exporterOpts.AllowedUrls = null;
            }

            return this;
        }

        /// <summary>
        /// Sets the LotusNotesIdOption bit and stores the path in both records. SetCustomOptions
        /// sends it only when it is non-null.
        /// </summary>
        public OptionsCache SetLotusNotesId(string NotesIdFile)
        {
            SetSpecialOptionFlag(SpecialOptionsValue.LotusNotesIdOption);
            m_cumulativeInfo.m_notesidfile = NotesIdFile;
            m_srcInfo.m_notesidfile = NotesIdFile;
            return this;
        }

        /// <summary>
        /// Stores the access mode in both records and marks its special flag bit.
        /// </summary>
        public virtual OptionsCache SetOpenForNonSequentialAccess(bool bOpenForNonSequentialAccess)
        {
            m_srcInfo.m_bOpenForNonSequentialAccess = bOpenForNonSequentialAccess;
            m_cumulativeInfo.m_bOpenForNonSequentialAccess = bOpenForNonSequentialAccess;
            SetSpecialOptionFlag(SpecialOptionsValue.OpenForNonSequentialAccessOption);
            return this;
        }

        /// <summary>
        /// Builds composite engine values that do not map to a single cached option. Scope zero
        /// handles the pulse timeout, file identification bits, feature toggles and the job
        /// timeout. Output scope handles the format flags, TIFF block, page, font, watermark, grid
        /// and redaction settings, and then sends its final value with a null handle.
        /// </summary>
        private void SetSpecialOptions(IOIHandle hdoc, OptionScopeValue scope)
        {
            if (scope == 0)
            {
                // A PulseTimeout of 0 is always forwarded. A positive value is forwarded only when
                // it is at least SourceFileInfo.MIN_PULSE_TIMEOUT, so a smaller non-zero value is
                // not sent.
                if (m_cumulativeInfo.exporterOpts.PulseTimeout == 0 || m_cumulativeInfo.exporterOpts.PulseTimeout >= SourceFileInfo.MIN_PULSE_TIMEOUT) //don't override lower value on tests
                {
                    m_lnk.DASetOption(hdoc, 501, m_cumulativeInfo.exporterOpts.PulseTimeout);
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.FIFlagsOption))
                {
                    // Bit packing: extended identification sets bit 1 and CSV identification sets
                    // bit 2, so both on gives 3 and neither gives 0.
                    int optValue = PerformExtendedFI ? 1 : 0;
                    optValue |= PerformCSVIdentfication ? 2 : 0;

                    m_lnk.DASetOption(hdoc, 338486, optValue);
                }

                // Test toggles from the exporter options create a provider only if none is
                // attached. The assignment persists, so later calls reuse this provider even if
                // the toggles change.
                if (OIToggleProvider == null && m_cumulativeInfo.exporterOpts.Toggles != null)
                {
                    OIToggleProvider = new TestToggleProvider(m_cumulativeInfo.exporterOpts.Toggles);
                }

                if (OIToggleProvider != null)
                {
                    var toggleSendValues = new List<string>();
                    // Reset to false only on this path. Without a provider, the flag keeps the
                    // value an earlier call left.
                    ShouldSendTimeoutValue = false;
                    var toggleList = m_lnk.UTGetTogglesList();

                    if (toggleList != null)
                    {
                        // The link returns toggle names joined by ':'. Each name the provider
                        // answers for adds a name and value pair, and a name whose lookup throws
                        // is skipped.
                        foreach (var toggleName in toggleList.Split(':'))
                        {
                            try
                            {
                                // Names starting with OI.Test. are queried only when
                                // EnableTestToggleQueries is true.
                                if (EnableTestToggleQueries || !toggleName.StartsWith("OI.Test."))
                                {
                                    bool enabled = OIToggleProvider.IsEnabledByName(toggleName);
                                    string sval = enabled ? "1" : "0";
                                    toggleSendValues.Add(toggleName);
                                    toggleSendValues.Add(sval);

                                    if ((toggleName == JOBOBJECTTIMEOUT_TOGGLENAME) && enabled)
                                    {
                                        ShouldSendTimeoutValue = true;
                                    }
                                }
                            }
                            catch (Exception) { }
                        }

                        // Pairs are joined with commas. For example, toggles A enabled and B
                        // disabled give A,1,B,0.
                        string toggleValues = String.Join(",", toggleSendValues.ToArray());

                        // Strings longer than MAX_STRLEN_PER_ITERATION are sent in fixed-size
                        // pieces under a separate id, and the remainder goes last under the
                        // feature-toggle id. A string 2.5 pieces long sends two full pieces and
                        // then a half piece. The cuts ignore comma boundaries, so the receiver
                        // must join the pieces in order.
                        while(toggleValues.Length > OILinkConstants.MAX_STRLEN_PER_ITERATION)
                        {
                            string piece = toggleValues.Substring(0, OILinkConstants.MAX_STRLEN_PER_ITERATION);
                            toggleValues = toggleValues.Substring(OILinkConstants.MAX_STRLEN_PER_ITERATION);

                            m_lnk.DASetOption(hdoc, 268713987, piece);
                        }

                        m_lnk.DASetOption(hdoc, OILINK_FEATURETOGGLES_OPTIONID, toggleValues);
                    }
                    else
                    {
                        // When the link reports no toggles, an empty string is still sent under
                        // the toggle id.
                        m_lnk.DASetOption(hdoc, OILINK_FEATURETOGGLES_OPTIONID, "");
                    }
                }

                // The job timeout goes only when the job-timeout toggle was found enabled during
                // this push, or was left true by an earlier one.
                if (ShouldSendTimeoutValue)
                {
                    m_lnk.DASetOption(hdoc, 502, m_cumulativeInfo.exporterOpts.ExportTimeout);
                }

            }

            // Output scope settings follow. The scope-zero block above and this block are
            // independent checks, not an if/else.
            if (scope == OptionScopeValue.Output)
            {
                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.FormatFlagsOption))
                {
                    // Example: ISODateTimes true and StrictFile false give 1; both true give 3.
                    int optValue = 0;
                    if (ISODateTimes)
                        optValue = 1;
                    if (StrictFile)
                        optValue |= 2;
                    m_lnk.DASetOption(hdoc, 273264, optValue);
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.TiffOptions))
                {
                    // All five TIFF fields are read from the getters, so settings never cached
                    // contribute their defaults.
                    TiffOptions opt = new TiffOptions();
                    opt.ColorSpace = (int)TIFFColorSpace;
                    opt.Compression = (int)TIFFCompression;
                    opt.ByteOrder = (int)TIFFByteOrder;
                    opt.FillOrder = (int)TIFFFillOrder;
                    opt.MultiPage = TIFFMultiPage;

                    m_lnk.DASetOption(hdoc, 84, opt);
                }

                // Each composite setting needs a non-null getter result and its flag bit. The bit
                // shows the option was cached through AddOptionToCache, and the null test covers
                // an explicit null or a null default.
                if (DefaultPageMargins != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.DefaultPrintMarginOption))
                {
                    m_lnk.DASetOption(hdoc, 337782, DefaultPageMargins);
                }

                if (DefaultPageSize != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.DefaultPageSizeOption))
                {
                    m_lnk.DASetOption(hdoc, 87539, DefaultPageSize);
                }

                if (DefaultRenderFont != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.DefaultPrintFontOption))
                {
                    m_lnk.DASetOption(hdoc, 337783, DefaultRenderFont);
                }

                if (FontAliasList != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.FontAliasOption))
                {
                    m_lnk.DASetOption(hdoc, 337797, FontAliasList);
                }

                if (EmailHeaders != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.MailHeadersOption))
                {
                    // Mail headers use a DASetOption overload that takes no option number.
                    m_lnk.DASetOption(hdoc, EmailHeaders);
                }

                if (Watermark != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.WatermarkOption))
                {
                    var wm = Watermark;
                    // A disabled watermark is sent only as zero opacity; the file, scale and
                    // position settings are then not sent.
                    if (wm.m_bEnabled)
                    {
                        m_lnk.DASetOption(hdoc, 121, wm.WMBasicIO);                    // Watermark WMFILE option
                        m_lnk.DASetOption(hdoc, 113, wm.Opacity);                      // Watermark OPACITY option
                        m_lnk.DASetOption(hdoc, 115, (int)wm.Scalemode);               // Watermark SCALEMODE option
                        // The scale percent is sent only in Percent scale mode.
                        if (wm.Scalemode == Watermark.ScaleModeValue.Percent)
                            m_lnk.DASetOption(hdoc, 116, wm.Percent); // Watermark SCALEPERCENT option
                        m_lnk.DASetOption(hdoc, 125, wm.GetHorzAnchorPosition());      // Watermark HORZANCHOR option
                        m_lnk.DASetOption(hdoc, 126, wm.GetVertAnchorPosition());      // Watermark VERTANCHOR option
                        m_lnk.DASetOption(hdoc, 123, wm.HorzOffset);                   // Watermark HORZOFFSET option
                        m_lnk.DASetOption(hdoc, 124, wm.VertOffset);                   // Watermark VERTOFFSET option
                    }
                    else
                    {
                        m_lnk.DASetOption(hdoc, 113, 0);                           // Watermark OPACITY option (make it transparent)
                    }

                }

                if (FontFilter != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.FontFilterOption))
                {
                    m_lnk.DASetOption(hdoc, 337799, FontFilter);       // FontFilter
                }

                if (PageRange != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.PrintRangeOption))
                {
                    PageRange opt = PageRange;
                    // PrintAll sends the all-pages mode only. Otherwise the range mode is sent,
                    // then the stop page, then the start page.
                    if (opt.PrintAll)
                    {
                        m_lnk.DASetOption(hdoc, 337788, 0x01);  // Print Range Use all pages
                    }
                    else
                    {
                        m_lnk.DASetOption(hdoc, 337788, 0x03);  // Print Range Use range of pages
                        m_lnk.DASetOption(hdoc, 337790, opt.StopPage);  // Print Range finish printing at page
                        m_lnk.DASetOption(hdoc, 337789, opt.StartPage); // Print Range start printing at page
                    }
                }

                // Directories that do not exist at push time are left out of the string.
                if (FontDirectories != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.FontDirectoriesOption))
                {
                    List<DirectoryInfo> dirs = FontDirectories;
                    if (dirs != null)
                    {
                        String outVal = "";
                        // Example: A exists, B is missing and C exists, so the sent value is A;C.
                        // If none exist, nothing is sent.
                        foreach (DirectoryInfo d in dirs)
                        {
                            if (d.Exists)
                            {
                                if (outVal == "")
                                    outVal = d.FullName;
                                else
                                    outVal += ';' + d.FullName;
                            }
                        }

                        if (outVal != "")
                            m_lnk.DASetOption(hdoc, 87540, outVal); // Render Font Directories
                    }
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.PrintFitModeOption))
                {
                    // The same fit mode value is sent to both the print and the thumbnail option.
                    int fitPageValue = (int)PageFitMode;
                    m_lnk.DASetOption(hdoc, 338287, fitPageValue);    // Print Fit Mode 
                    m_lnk.DASetOption(hdoc, 338188, fitPageValue);    // Thumbnail Export Fit Mode
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.RenderGridlineOption))
                {
                    // One bool goes to both the print and the thumbnail gridline options.
                    bool renderGridValue = RenderGridlines;
                    m_lnk.DASetOption(hdoc, 338282, renderGridValue);    // Border Becomes Gridlines
                    m_lnk.DASetOption(hdoc, 338182, renderGridValue);    // Thumbnail Border Becomes Gridlines
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.RenderHeadingsOption))
                {
                    // One bool goes to both headings options.
                    bool renderHeadingsValue = RenderHeadings;
                    m_lnk.DASetOption(hdoc, 338283, renderHeadingsValue);   // headings are gridlines on output border becomes gridlines
                    m_lnk.DASetOption(hdoc, 338183, renderHeadingsValue);   // headings are gridlines on output border becomes gridlines
                }

                if (XMLDefinitionReference != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.XMLReferenceOption))
                {
                    XMLReference refMethod = XMLDefinitionReference;
                    m_lnk.DASetOption(hdoc, 61, (int)refMethod.ReferenceMethod);         // XML Reference Method
                    m_lnk.DASetOption(hdoc, 91, (int)refMethod.ReferenceMethod);         // Thumbnail XML Reference Method
                    // With method NONE, only the method is sent; the definition reference string
                    // goes only with other methods.
                    if (refMethod.ReferenceMethod != XMLReference.ReferenceMethodValue.NONE)
                    {
                        m_lnk.DASetOption(hdoc, 62, refMethod.DefinitionReference);      // XML Definition Reference
                        m_lnk.DASetOption(hdoc, 92, refMethod.DefinitionReference);      // Thumbnail XML Definition Reference
                    }
                }

                if (GridWrap != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.GridWrapOption))
                {
                    GridWrapInfo wrapInfo = GridWrap;
                    // Each GridWrap part is sent only when its own set-flag is true, so unset
                    // parts are left alone.
                    if (wrapInfo.m_MaxRowsSet)
                        m_lnk.DASetOption(hdoc, 55, wrapInfo.MaxRows);            // Max rows per page
                    if (wrapInfo.m_MaxColumnsSet)
                        m_lnk.DASetOption(hdoc, 56, wrapInfo.MaxColumns);         // Max columns per page
                    if (wrapInfo.m_AdvanceModeSet)
                        m_lnk.DASetOption(hdoc, 57, (int)wrapInfo.AdvanceMode);         // Grid/Wrap advance mode
                    if (wrapInfo.m_EnabledSet)
                        m_lnk.DASetOption(hdoc, 58, wrapInfo.WrappingEnabled ? 0x01 : 0x00);  // Is wrapping Enabled
                }

                if (m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.EmbedFontsOption))
                {
                    var embedType = EmbedFonts;
                    // None sends the subset flag as false and skips the mode. Any other member
                    // sends true followed by the member as an int.
                    if (embedType == Options.EmbedFontsValue.None)
                    {
                        m_lnk.DASetOption(hdoc, 87542, false);     // Retrieve Render Font Embed Subset
                    }
                    else
                    {
                        m_lnk.DASetOption(hdoc, 87542, true);      // Retrieve Render Font Embed Subset
                        m_lnk.DASetOption(hdoc, 87548, (int)embedType);   // Retrieve Render Font Embed Mode
                    }
                }

                if (RedactionLabelFont != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.RedactionLabelFontOption))
                {
                    // The font height is cast to int before sending, and the face goes as it is.
                    m_lnk.DASetOption(hdoc, 286160, RedactionLabelFont.FontFace); // Retrieve Render Redactions Label Font face
                    m_lnk.DASetOption(hdoc, 286161, (int)RedactionLabelFont.Height);    // Retrieve Render Redactions Label Font Height
                }


                if (MarginTextFont != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.MargintextFontOption))
                {
                    // Same two-part send as the redaction label font, under separate ids.
                    m_lnk.DASetOption(hdoc, 286164, MarginTextFont.FontFace); // Retrieve Render Margin text Font face
                    m_lnk.DASetOption(hdoc, 286165, (int) MarginTextFont.Height);    // Retrieve Render Margin text Font Height
                }

                if (MarginText != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.MargintextOption))
                {
                    // The whole MarginText object goes in one call.
                    m_lnk.DASetOption(hdoc, 286166, MarginText); // Retrieve Render Margin text
                }

                if (DateFormat != null && m_cumulativeInfo.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.DateOrderFormat))
                {
                    // DateFormat reaches the link as the object itself, not cast to an int.
                    m_lnk.DASetOption(hdoc, 338681, DateFormat); // Retrieve Date Display Order
                }

                // Remain last since this option need all the corresponding attributes are enabled in output options.
                m_lnk.DASetOption(null, 1001, (int)_EndPageInfoRequirements);
            }
        }

        /// <summary>
        /// Sends the password list and the allowed URLs on every call, even when they are null. The
        /// Lotus Notes ID path is sent only when one has been set. All three use m_hdoc.
        /// </summary>
        protected void SetCustomOptions()
        {
            m_lnk.DASetOption(m_hdoc, OILINK_PASSWORD_OPTIONID, m_cumulativeInfo.exporterOpts.Passwords);
            if (m_cumulativeInfo.m_notesidfile != null)
                m_lnk.DASetOption(m_hdoc, OILINK_NOTESID_OPTIONID, m_cumulativeInfo.m_notesidfile);
            m_lnk.DASetOption(m_hdoc, OILINK_ALLOWED_URLS_OPTIONID, m_cumulativeInfo.exporterOpts.AllowedUrls);
        }

        /// <summary>
        /// Wraps the template file for I/O; the copy constructor shares the resulting object.
        /// </summary>
        public OptionsCache SetExportTemplate(FileInfo template)
        {
            m_templateio = new FileToBasicIO(template, false);
            return this;
        }

        /// <summary>
        /// new FileInfo throws for a null or empty name, so a bad path fails here, before any
        /// destination field changes.
        /// </summary>
        public OptionsCache SetDestinationFile (string filename)
        {
            FileInfo inFile = new FileInfo(filename);
            return SetDestinationFile(inFile);
        }

        /// <summary>
        /// Builds a FileInfo from the name, which throws for null or empty text, then appends that
        /// file to the current batch.
        /// </summary>
        public virtual OptionsCache AddSourceFile(string filename)
        {
            FileInfo inFile = new FileInfo(filename);
            return AddSourceFile(inFile);
        }

        /// <summary>
        /// Converts the name to a FileInfo and starts a new batch with it.
        /// </summary>
        public virtual OptionsCache SetSourceFile (string filename)
        {
            FileInfo inFile = new FileInfo(filename);
            return SetSourceFile(inFile);
        }


        /// <summary>
        /// Writes the flag into both exporter option sets.
        /// </summary>
        public OptionsCache SetCreateMetricsFile(bool createMetricsFile)
        {
            m_cumulativeInfo.exporterOpts.CreateMetricFiles =
                m_srcInfo.exporterOpts.CreateMetricFiles =
                createMetricsFile;
            return this;
        }

        /// <summary>
        /// Reads from the per-file record; this matches the setter until a source-file call
        /// replaces m_srcInfo.
        /// </summary>
        public bool GetCreateMetricsFile()
        {
            return (m_srcInfo.exporterOpts.CreateMetricFiles);
        }

        public bool CreateMetricsFile
        { 
            // Same per-file read as GetCreateMetricsFile.
            get    { return (m_srcInfo.exporterOpts.CreateMetricFiles); } 
            set     { SetCreateMetricsFile(value);}
        }

        /// <summary>
        /// One chained assignment sets both records.
        /// </summary>
        public OptionsCache SetCreatePasswordFile(bool createPasswordFile)
        {
            m_cumulativeInfo.exporterOpts.CreatePasswordFile =
                m_srcInfo.exporterOpts.CreatePasswordFile =
                createPasswordFile;
            return this;
        }

        /// <summary>
        /// Per-file value of the password-file flag.
        /// </summary>
        public bool GetCreatePasswordFile()
        {
            return (m_srcInfo.exporterOpts.CreatePasswordFile);
        }

        public bool CreatePasswordFile
        {
            // Reads the per-file record; the setter routes through SetCreatePasswordFile.
            get { return (m_srcInfo.exporterOpts.CreatePasswordFile); }
            set     { SetCreatePasswordFile(value);}
        }

        
        /// <summary>
        /// Answers feature-toggle queries in SetSpecialOptions. When it is still null there, it is
        /// filled with a TestToggleProvider built from the exporter toggles, if any are set.
        /// </summary>
        public IOIToggleProvider OIToggleProvider { get; set; }
        /// <summary>
        /// Lets SetSpecialOptions query names starting with OI.Test.; when false those names are
        /// skipped and not sent.
        /// </summary>
        public bool EnableTestToggleQueries { get; set; }


        public bool LimitOutput
        {
            // The getter reads the per-file record; the setter writes both records.
            get { return (m_srcInfo.exporterOpts.LimitOutput); }
            set { m_cumulativeInfo.exporterOpts.LimitOutput = m_srcInfo.exporterOpts.LimitOutput = value; }
        }


        /// <summary>
        /// Allowed only when ApplicationName starts with OITesting.; any other name raises
        /// OutsideInTestOnlyFeatureException before anything is stored. Both records receive the
        /// same copied dictionary, which SetSpecialOptions later uses to build a
        /// TestToggleProvider.
        /// </summary>
        public OptionsCache SetTestToggles(Dictionary<string, bool> Toggles)
        {
            if (!(ApplicationName.StartsWith("OITesting.")))
                throw new OutsideInTestOnlyFeatureException("SetTestToggles");
            
            m_cumulativeInfo.exporterOpts.Toggles =
                m_srcInfo.exporterOpts.Toggles =
                new Dictionary<string, bool>(Toggles);

            return (this);
        }

        /// <summary>
        /// Backed by the link configuration. Without a configuration, reads return
        /// DEFAULT_PROCESS_MEM_LIMIT.
        /// </summary>
        public int ProcessMemoryLimit
        {
            get
            {
                if (_OILinkConfig != null)
                {
                    return _OILinkConfig.ProcessMemoryLimit;
                }
                else
                {
                    return OILinkConfigurationConstants.DEFAULT_PROCESS_MEM_LIMIT;
                }
            }
            set
            {
                // Values below MINIMUM_PROCESS_MEM_LIMIT are ignored, as are all writes while no
                // configuration exists, so the read value can differ from what was assigned.
                if (value >= OILinkConfigurationConstants.MINIMUM_PROCESS_MEM_LIMIT && _OILinkConfig != null)
                {
                    _OILinkConfig.ProcessMemoryLimit = value;
                }
            }
        }

        /// <summary>
        /// Passes the metrics file name to the link for the given handle; no cached option is
        /// involved.
        /// </summary>
        protected void SetMetricsFilename (IOIHandle hdoc, string Filename)
        {
            m_lnk.DASetOption(hdoc, 286172, Filename);
        }

    }//class OptionsCacheImpl

}
