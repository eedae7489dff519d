/*
 * Provides the data and option types that sit around a document conversion API. FileFormat
 * resolves numeric format ids and MIME types through the static idMap, and ObjectInfo uses that
 * lookup to attach a FileFormat to a raw format id. ArchiveNode and OutsideInVersion turn packed
 * or dotted input into typed values. The option holders (grid wrap, font aliases, font lists,
 * margins, stamp images and TIFF settings) carry values. OptionImpl.Set coerces each value to the
 * option's declared type, checks enum values, and stores the result in an OptionsCacheImpl, which
 * OptionImpl.Get reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Relativity.Logging;
using Microsoft.Win32;
using System.Reflection;
using System.Xml.Linq;
using System.Numerics;
using OutsideIn.Options;
using System.Data;
using OutsideIn.Common.Interface;
namespace OutsideIn
{
    /**
     * File Format Definition
     */
    public partial class FileFormat : IFileFormat
    {
        /// <summary>
        /// Extension and MIME type are optional; when omitted they stay null, and
        /// GetRecommendedExtension and GetMimeType return null.
        /// </summary>
        public FileFormat(int id, string description, string extension = null, string mimetype = null)
        {
            _Id = id;
            _Description = description;
            _MimeType = mimetype;
            _RecommendedExtension = extension;
        }

        public string GetDescription()
        {
            return _Description;
        }
        public int GetId()
        {
            return _Id;
        }

        /// <summary>
        /// An id that is missing from idMap does not throw; it falls back to the UNMAPPEDSCCFI
        /// entry, so unknown ids still produce a format object for display.
        /// </summary>
        public static FileFormat ForId(int id)
        {
            if (idMap.ContainsKey(id))
            {
                return (FileFormat)idMap[id];
            }
            return UNMAPPEDSCCFI;
        }

        /// <summary>
        /// Scans every idMap value and returns the first one whose MIME type equals the argument by
        /// ordinal string comparison. First throws when nothing matches, and the catch turns that
        /// into null. A null argument matches the first format that has no MIME type. When several
        /// formats share a type, the one returned depends on the map's enumeration order.
        /// </summary>
        public static IFileFormat GetFileFormatFromMimeType(string mimetype)
        {
            try {
               return idMap.Select(x => x.Value).Where(y => y.GetMimeType() == mimetype).First();
            } catch (Exception) {
               return null;
            }
        }

        /// <summary>
        /// For a description "Text" and id 7, this returns "Text(7)".
        /// </summary>
        public override string ToString()
        {
            return this._Description + "(" + this._Id.ToString() + ")";
        }

        public string GetMimeType()
        {
            return _MimeType;
        }

        public string GetRecommendedExtension()
        {
            return _RecommendedExtension;
        }
    }

    /**
     * Archive contents stream element class.
     * An archive content stream is comprised of a number of elements each with their own properties.
     */
    public class ArchiveNode
    {
        private int m_nNodeNum;
        private String m_strNodeName;
        private int m_dwFileSize;
        private DateTime m_NodeTime;
        private Boolean m_bIsDirectory;

        public int NodeNum { get { return m_nNodeNum; } }
        public String NodeName { get { return m_strNodeName; } }
        /**
         * Gets the file size of a node contained in the archive.
         * @return the file size
         */
        public int FileSize { get { return m_dwFileSize; } }
        /**
         * Gets the file time of a node contained in the archive.
         * @return the date object representing the file time
         */
        public DateTime NodeTime { get { return m_NodeTime; } }
        /**
         * Determines whether the node represents a directory or a direcotry structure in the archive?
         * @return true if the node represents a directory in the archive, false otherwise
         */
        public Boolean IsDirectory { get { return m_bIsDirectory; } }

        /**
         * Constructor to instantiate a new ArchiveNode object
         * @param nNodeNum OI supplied archive node number
         */
        internal ArchiveNode(int nNodeNum)
        {
            // Only the node number is set here; the name stays null, the size 0, the time
            // DateTime.MinValue and IsDirectory false.
            this.m_nNodeNum = nNodeNum;
        }

        /**
         * Constructor to instantiate a new ArchiveNode object
         * @param nodeNum OI supplied archive node number
         * @param nodeName name of the node
         * @param nodefileSize size of the node
         * @param nodetime OI-supplied date and time this node was recorded
         * @param nodeIsDirectory a boolean indicating whether or not this node represents a directory
         */
        internal ArchiveNode(int nodeNum, string nodeName, int nodefileSize, int nodetime, bool nodeIsDirectory)
        {
            m_nNodeNum = nodeNum;
            m_strNodeName = nodeName;
            m_dwFileSize = nodefileSize;
            // The archive supplies the time as a packed DOS date-time integer, which
            // DosTimeToDateTime unpacks.
            m_NodeTime = DosTimeToDateTime(nodetime);
            m_bIsDirectory = nodeIsDirectory;
        }

        private DateTime DosTimeToDateTime(int DOSTime)
        {
            // DOS packed time: bits 25-31 hold years since 1980, bits 21-24 the month, 16-20 the
            // day, 11-15 the hour, 5-10 the minute, 0-4 the seconds halved. Example: 0x5A2B6C3E
            // gives 2025-01-11 13:33:60? No: low five bits 30 double to 60 seconds, which carry
            // into the next minute.
            int year = (DOSTime >> 25 & 127) + 1980;
            int month = (DOSTime >> 21) & 15;
            int day = (DOSTime >> 16) & 31;
            int hour = (DOSTime >> 11) & 31;
            int minute = (DOSTime >> 5) & 63;
            int second = (DOSTime & 31) << 1;
            // A zero month or day is read as 1, and fields past their range carry into the next
            // unit, so a zero packed time converts to the start of 1980.
            return new DateTime(year, 1, 1).AddMonths(Math.Max(month, 1) - 1).AddDays(Math.Max(day, 1) - 1)
                .AddHours(hour).AddMinutes(minute).AddSeconds(second);
        }

    }

    public class OutsideInVersion
    {
        private string m_VersionString;
        private DateTime m_BuildDateTime;
        private string[] m_VersionComponents;
        /// <summary>
        /// The ordinals 0 to 4 are used directly as indexes into m_VersionComponents, so the member
        /// order must match the order of components in the version string.
        /// </summary>
        private enum VERSIONID
        {
            MajorVersion, MinorVersion,
            DotVersion, PatchVersion, BuildVersion
        }

        public OutsideInVersion(IOITVersion verinfo)
        {
            m_VersionString = verinfo.VersionString;
            m_BuildDateTime = verinfo.BuildDateTime;
            // Splitting on '.' gives one string per component, for example "8.5.3.1.200" gives
            // five, indexed by the VERSIONID ordinals.
            m_VersionComponents = m_VersionString.Split('.');
        }

        public override string ToString()
        {
            // Like GetVersion, this shows only the first three components; the patch and build
            // numbers are omitted.
            return "Version: " + MajorVersion + "." + MinorVersion + "." + DotVersion + ", BuildDateTime: " + m_BuildDateTime;
        }

        public String GetVersion() { return MajorVersion + "." + MinorVersion + "." + DotVersion; }
        public String GetExtendedVersion() { return MajorVersion + "." + MinorVersion + "." + DotVersion + "." + PatchVersion; }
        public int MajorVersion { get { return GetVersionComponent(VERSIONID.MajorVersion); } }
        public int MinorVersion { get { return GetVersionComponent(VERSIONID.MinorVersion); } }
        public int DotVersion { get { return GetVersionComponent(VERSIONID.DotVersion); } }
        internal int PatchVersion { get { return GetVersionComponent(VERSIONID.PatchVersion); } }
        internal int BuildVersion { get { return GetVersionComponent(VERSIONID.BuildVersion); } }

        public DateTime BuildDateTime { get { return m_BuildDateTime; } }
        /// <summary>
        /// A component beyond the end of the split array reads as 0, so "8.5" gives DotVersion 0
        /// and GetVersion "8.5.0". A non-numeric component such as "8.x" makes Int32.Parse throw
        /// FormatException when that property is read, not at construction.
        /// </summary>
        private int GetVersionComponent(VERSIONID id)
        {
            if (m_VersionComponents == null)
            {
                return 0;
            }
            if ((int)id >= m_VersionComponents.Length)
            {
                return 0;
            }
            return Int32.Parse(m_VersionComponents[(int)id]);
        }

    }

    internal class TestToggleProvider : IOIToggleProvider
    {
        private Dictionary<string, bool> _Toggles;
        internal TestToggleProvider(Dictionary<string, bool> toggles)
        {
            _Toggles = toggles;
        }
        /// <summary>
        /// The toggle value is returned only when it was supplied. A null dictionary or an unknown
        /// name throws instead of defaulting to false, so every toggle a caller queries must be
        /// present.
        /// </summary>
        public bool IsEnabledByName(string name)
        {
            if (_Toggles != null && _Toggles.ContainsKey(name))
            {
                return _Toggles[name];
            }
            else
            {
                throw new Exception("Toggle not set");
            }
        }
    }
}
namespace OutsideIn.Options
{
    public class GridWrapInfo {

        /// <summary>
        /// Each flag records whether its property was assigned. This separates an explicit value
        /// from the field's default, for example MaxRows set to 0 versus never set.
        /// </summary>
        internal Boolean m_AdvanceModeSet;
        internal Boolean m_MaxRowsSet;
        internal Boolean m_MaxColumnsSet;
        internal Boolean m_EnabledSet;

        public enum AdvanceModeValue
        {
            /// <summary>
            /// Across is 0, so it is also the value m_AdvanceMode has when AdvanceMode was never
            /// assigned.
            /// </summary>
            Down = 1,	/** Advance in a down grid pattern */
            Across = 0	/** Advance in an across grid pattern */
        }

        public AdvanceModeValue AdvanceMode
        {
            set
            {
                m_AdvanceModeSet = true;
                m_AdvanceMode = value;
            }
            get
            {
                return m_AdvanceMode;
            }
        }

        public Boolean WrappingEnabled
        {
            set
            {
                m_EnabledSet = true;
                m_Enabled = value;
            }
            get
            {
                return m_Enabled;
            }
        }

        public int MaxRows
        {
            set
            {
                m_MaxRowsSet = true;
                m_MaxRows = value;
            }
            get
            {
                return m_MaxRows;
            }
        }

        public int MaxColumns
        {
            set
            {
                m_MaxColumnsSet = true;
                m_MaxColumns = value;
            }
            get
            {
                return m_MaxColumns;
            }
        }
        AdvanceModeValue m_AdvanceMode;
        Boolean m_Enabled;
        int m_MaxRows;
        int m_MaxColumns;

        public GridWrapInfo() { }

        public GridWrapInfo(Boolean Enable)
        {
            // Only the enabled flag is marked as set; rows, columns and advance mode remain unset.
            m_EnabledSet = true;
            m_Enabled = Enable;
        }

        public GridWrapInfo(Boolean Enable, int Rows, int Columns, AdvanceModeValue Advance)
        {
            // All four flags are marked as set, even when the values passed match the defaults.
            m_AdvanceModeSet = m_MaxRowsSet = m_MaxColumnsSet = m_EnabledSet = true;
            m_Enabled = Enable;
            m_MaxColumns = Columns;
            m_MaxRows = Rows;
            m_AdvanceMode = Advance;
        }
    }

    public class FontAliases : OILink.API.IFontAliases
    {
        /// <summary>
        /// readonly fixes only the reference. Entries can still be added or removed, and the
        /// instance constructor copies whatever the dictionary holds at that moment.
        /// </summary>
        static public readonly Dictionary<string, string> defaultAliases =
                    new Dictionary<string, string>();

        /// <summary>
        /// Keys are compared case-sensitively by the default comparer, which is why "times" and
        /// "Times" are listed separately.
        /// </summary>
        static FontAliases()
        {
            defaultAliases.Add("Chicago", "Arial");
            defaultAliases.Add("Geneva", "Arial");
            defaultAliases.Add("New York", "Times New Roman");
            defaultAliases.Add("Helvetica", "Arial");
            defaultAliases.Add("Helv", "Arial");
            defaultAliases.Add("times", "Times New Roman");
            defaultAliases.Add("Times", "Times New Roman");
            defaultAliases.Add("Tms Roman", "Times New Roman");
            defaultAliases.Add("itc zapfdingbats", "Zapfdingbats");
            defaultAliases.Add("itc zapf dingbats", "Zapfdingbats");
        }
        private Dictionary<string, string> m_AliasList;

        /// <summary>
        /// The getter hands out a copy, so edits to the returned dictionary do not reach
        /// m_AliasList. The setter stores the given reference as is. When no list was built, the
        /// getter returns null.
        /// </summary>
        public Dictionary<string, string> AliasList
        {
            set
            {
                m_AliasList = value;
            }
            get
            {
                if (m_AliasList != null)
                    return new Dictionary<string, string>(m_AliasList);
                return null;
            }
        }

        public FontAliases()
        {

        }

        /// <summary>
        /// Caller entries are layered over a copy of the defaults. With UseDefaults true and
        /// {"Helv": "Verdana"}, Helv maps to Verdana and the other nine defaults remain. With
        /// UseDefaults false and a null list, m_AliasList stays null.
        /// </summary>
        public FontAliases(Boolean UseDefaults, Dictionary<string, string> aliasList)
        {
            m_AliasList = null;

            if (UseDefaults)
                m_AliasList = new Dictionary<string, string>(defaultAliases);

            if (aliasList != null)
            {
                if (m_AliasList == null)
                    m_AliasList = new Dictionary<string, string>(aliasList);
                else
                {
                    // Removing and then adding lets a caller entry replace a default with the same
                    // key; a plain Add would throw ArgumentException on the duplicate.
                    foreach (String key in aliasList.Keys)
                    {
                        if (m_AliasList.ContainsKey(key))
                            m_AliasList.Remove(key);
                        m_AliasList.Add(key, aliasList[key]);
                    }
                }
            }
        }
    }

    public class FontList : OILink.API.IFontList
    {
        public bool IsExcludeList { get; set; }
        public String[] FontsList { get; set; }

        public FontList()
        {

        }

        /// <summary>
        /// The flag decides how FontsList is read; the array is stored by reference without being
        /// copied.
        /// </summary>
        public FontList(bool IsExclusion, String[] fonts)
        {
            IsExcludeList = IsExclusion;
            FontsList = fonts;
        }
    }

    public class Margins : OILink.API.IMargins {
        /// <summary>
        /// There are 1440 twips to an inch, so the parameterless constructor gives one-inch margins
        /// on all four sides.
        /// </summary>
        private const int ONE_INCH_IN_TWIPS = 1440;      // 1 inch

        private long m_Top;
        private long m_Bottom;
        private long m_Left;
        private long m_Right;

        public long Top
        {
            get
            {
                return m_Top;
            }
            set
            {
                m_Top = value;
            }
        }

        public long Bottom
        {
            get
            {
                return m_Bottom;
            }
            set
            {
                m_Bottom = value;
            }
        }

        public long Left
        {
            get
            {
                return m_Left;
            }
            set
            {
                m_Left = value;
            }
        }

        public long Right
        {
            get
            {
                return m_Right;
            }
            set
            {
                m_Right = value;
            }
        }

        public Margins() 
        {
            m_Top = m_Bottom = m_Left = m_Right = ONE_INCH_IN_TWIPS;
        }

        /// <summary>
        /// The parameter order is top, bottom, left, right, not the clockwise order, so callers
        /// must pass the values accordingly.
        /// </summary>
        public Margins(long top, long bottom, long left, long right)
        {
            m_Top = top;
            m_Bottom = bottom;
            m_Left = left;
            m_Right = right;
        }
    }

    public class ObjectInfo: IObjectInfo {
        public String Name { get; private set; }

        public FileFormat FormatId { get; private set; }
        public ObjectInfoFlagsValue Flags { get; private set; }
        public CompressionValue Compression { get; private set; }
        public Int32 OIFormatId { get; }
        /// <summary>
        /// Copies the fields of another IObjectInfo. FormatId is resolved through FileFormat.ForId,
        /// so an unknown id becomes the unmapped format while OIFormatId keeps the raw number.
        /// </summary>
        internal ObjectInfo(IObjectInfo objinfo) {
            Name = objinfo.Name;
            OIFormatId = objinfo.OIFormatId;
            FormatId = global::OutsideIn.FileFormat.ForId(objinfo.OIFormatId);
            Flags = objinfo.Flags;
            Compression = objinfo.Compression;
        }
    }

    public abstract class OptionImpl : Option
    {
        private readonly String m_strOptionName;
        private readonly String m_strOptionDesc;
        private readonly Object m_objDefaultValue;
        private readonly OptionScopeValue m_scope;
        private readonly Type m_OptionDataType;
        private readonly OutsideInProducts m_Products;
        /// <summary>
        /// This flag is assigned only by the seven-argument constructor; otherwise it holds the
        /// enum's zero value.
        /// </summary>
        internal SpecialOptionsValue m_SpecialOptionFlag;
        
        // per api
        abstract internal void SetOption(OILink.API.IOILink lnk, OILink.API.IOIHandle hdl, Object optval);

        internal OptionImpl(String strOptionName, String strOptDesc, Object objDefault, OptionScopeValue scope, Type datatype, OutsideInProducts products)
        {
            m_strOptionName = strOptionName;
            m_strOptionDesc = strOptDesc;
            m_objDefaultValue = objDefault;
            m_scope = scope;
            m_OptionDataType = datatype;
            m_Products = products;
        }
        internal OptionImpl(String strOptionName, String strOptDesc, Object objDefault, OptionScopeValue scope, Type datatype, OutsideInProducts products, SpecialOptionsValue specialflag)
        {
            m_strOptionName = strOptionName;
            m_strOptionDesc = strOptDesc;
            m_objDefaultValue = objDefault;
            m_scope = scope;
            m_OptionDataType = datatype;
            m_Products = products;
            m_SpecialOptionFlag = specialflag;
        }
        public String Name { get { return m_strOptionName; } }
        public String Description { get { return m_strOptionDesc; } }

        public Type DataType { get { return m_OptionDataType; } }

        public OutsideInProducts SupportingProducts { get { return m_Products; } }

        internal Object GetDefault()
        {
            return m_objDefaultValue;
        }

        internal OptionScopeValue GetOptionScope()
        {
            return m_scope;
        }

        /// <summary>
        /// Coerces the value to DataType, checks enum membership, then stores it. Exporter must be
        /// an OptionsCacheImpl and this object an Options, or the casts in the final step throw
        /// InvalidCastException.
        /// </summary>
        public void Set(OptionsCache Exporter, Object objValue)
        {
            Object objCastedValue = objValue;

            try
            {
                // Conversion runs only when the runtime type differs from DataType. For a UInt32
                // option, int 5 becomes 5u, while -1 overflows and surfaces as a cast exception.
                // The string "true" becomes true for a Boolean option. A null value skips every
                // check and is stored as null.
                if (objValue != null && objValue.GetType() != m_OptionDataType)
                {
                    switch (m_OptionDataType.FullName)
                    {
                        case "System.Boolean":
                            objCastedValue = Convert.ToBoolean(objValue);
                            break;
                        case "System.UInt16":
                            objCastedValue = Convert.ToUInt16(objValue);
                            break;
                        case "System.UInt32":
                            objCastedValue = Convert.ToUInt32(objValue);
                            break;
                        case "System.String":
                            objCastedValue = Convert.ToString(objValue);
                            break;
                        case "System.Int32":
                            objCastedValue = Convert.ToInt32(objValue);
                            break;
                        default:
                            // Types other than the five listed are not converted; the value must
                            // already be assignable to DataType, such as a subclass instance.
                            if (!m_OptionDataType.IsAssignableFrom(objValue.GetType()))
                            {
                                throw new Exception("Incorrect data");
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the try block, whether a Convert exception or the assignability
                // check, is reported as OutsideInCastException with the expected type and the
                // value's actual type. objValue cannot be null here, because the try block only
                // runs conversions for non-null values.
                throw new OutsideInCastException(m_OptionDataType, objValue.GetType());
            }

            // The enum check tests the original objValue rather than the converted value, so an
            // integer outside the enum's defined values is rejected.
            if (objValue != null && m_OptionDataType.IsEnum && !OILibUtilities.IsValidEnum(m_OptionDataType, objValue))
            {
                throw new OutsideInException("Invalid Enumeration value for type " + m_OptionDataType?.ToString());
            }

            ((OptionsCacheImpl)Exporter).AddOptionToCache((Options)this, objCastedValue);
        }

        /// <summary>
        /// Reads whatever the cache holds for this option, under the same cast requirements as Set.
        /// </summary>
        public Object Get(OptionsCache Exporter)
        {
            return ((OptionsCacheImpl)Exporter).GetOptionFromCache((Options)this);
        }

        public override String ToString()
        {
            return Name;
        }
    }

}
namespace OutsideIn
{
    /***
     * Interface class for a stamp image
     */
    internal class StampImage : OILink.API.IStampImage
    {

        public string Name { get; internal set; }

        public OILink.API.StampImageSourceType SourceType { get; internal set; }

        public FileInfo StampFileInfo { get; internal set; }

        public Uri StampUri { get; internal set; }

        /**
         * Constructor passing a file info object for the source type File
         */
        public StampImage(string Name, FileInfo fi)
        {
            // For a file source only StampFileInfo is set; StampUri stays null.
            this.Name = Name;
            this.StampFileInfo = fi;
            this.SourceType = OILink.API.StampImageSourceType.File;
        }

        /**
         * Constructor passing an Uri object for the source type Uri
         */
        public StampImage(string Name, Uri uri)
        {
            // For a URI source only StampUri is set; StampFileInfo stays null, so readers should
            // branch on SourceType.
            this.Name = Name;
            this.StampUri = uri;
            this.SourceType = OILink.API.StampImageSourceType.Uri;
        }
    }

    internal class TiffOptions : OILink.API.ITiffOptions
    {
        public long ColorSpace { get; set; }

        public long Compression { get; set; }

        public long FillOrder { get; set; }

        public int ByteOrder { get; set; }     

        public bool MultiPage { get; set; }
    }
}
