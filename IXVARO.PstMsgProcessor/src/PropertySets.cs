using System;
using System.Collections.Generic;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    ///     Used to locate known property sets.  These are frequently used when
    ///     looking to see if a named property is well known (e.g. It may be a
    ///     "sender type" or "sender email").  Most of these GUIDS do not appear
    ///     anywhere in the output.
    /// </summary>
    public static class PropertySets
    {
        private static readonly Dictionary<Guid, string> NameByGuid;
        private static readonly Dictionary<string, Guid> GuidByName;

        /// <summary>
        /// If any Add below throws on a duplicate key, the type fails to initialise and every later
        /// call throws TypeInitializationException.
        /// </summary>
        static PropertySets()
        {
            NameByGuid = new Dictionary<Guid, string>();
            GuidByName = new Dictionary<string, Guid>();
            FillPropertySets();
        }

        /// <summary>
        /// Both maps are filled by hand and must stay mirror images: each GUID in NameByGuid needs
        /// the same name in GuidByName. A key added to only one side makes lookups disagree by
        /// direction.
        /// </summary>
        private static void FillPropertySets()
        {
            // add new one with new GUID into NameByGuid
            NameByGuid.Add(new Guid("00020329-0000-0000-C000-000000000046"), "PS_PUBLIC_STRINGS");
            NameByGuid.Add(new Guid("00062008-0000-0000-C000-000000000046"), "PSETID_Common");
            NameByGuid.Add(new Guid("00062004-0000-0000-C000-000000000046"), "PSETID_Address");
            NameByGuid.Add(new Guid("00020386-0000-0000-C000-000000000046"), "PS_INTERNET_HEADERS");
            NameByGuid.Add(new Guid("00062002-0000-0000-C000-000000000046"), "PSETID_Appointment");
            NameByGuid.Add(new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305"), "PSETID_Meeting");
            NameByGuid.Add(new Guid("0006200A-0000-0000-C000-000000000046"), "PSETID_Log");
            NameByGuid.Add(new Guid("41F28F13-83F4-4114-A584-EEDB5A6B0BFF"), "PSETID_Messaging");
            NameByGuid.Add(new Guid("0006200E-0000-0000-C000-000000000046"), "PSETID_Note");
            NameByGuid.Add(new Guid("00062041-0000-0000-C000-000000000046"), "PSETID_PostRss");
            NameByGuid.Add(new Guid("00062003-0000-0000-C000-000000000046"), "PSETID_Task");
            NameByGuid.Add(new Guid("4442858E-A9E3-4E80-B900-317A210CC15B"), "PSETID_UnifiedMessaging");
            NameByGuid.Add(new Guid("00020328-0000-0000-C000-000000000046"), "PS_MAPI");
            NameByGuid.Add(new Guid("71035549-0739-4DCB-9163-00F0580DBBDF"), "PSETID_AirSync");
            NameByGuid.Add(new Guid("00062040-0000-0000-C000-000000000046"), "PSETID_Sharing");
            NameByGuid.Add(new Guid("23239608-685D-4732-9C55-4C95CB4E8E33"), "PSETID_XmlExtractedEntities");
            NameByGuid.Add(new Guid("00062013-0000-0000-C000-000000000046"), "PSETID_Report");
            NameByGuid.Add(new Guid("00062014-0000-0000-C000-000000000046"), "PSETID_Remote"); // may not be right
            NameByGuid.Add(new Guid("11000E07-B51B-40D6-AF21-CAA85EDAB1D0"), "PSETID_CalendarAssistant"); // may not be right
            NameByGuid.Add(new Guid("4E3A7680-B77A-11D0-9DA5-00C04FD65685"), "CLSID_IConverterSession"); // referenced in [MS-OXCFXICS].pdf in bytes tables
            // Guid.Empty maps to "UNKNOWN", so a property with no property-set GUID prints that
            // name rather than zeros.
            NameByGuid.Add(new Guid("00000000-0000-0000-0000-000000000000"), "UNKNOWN");


            // Add new one with new name into GuidByName
            GuidByName.Add("PS_PUBLIC_STRINGS", new Guid("00020329-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Common", new Guid("00062008-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Address", new Guid("00062004-0000-0000-C000-000000000046"));
            GuidByName.Add("PS_INTERNET_HEADERS", new Guid("00020386-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Appointment", new Guid("00062002-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Meeting", new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305"));
            GuidByName.Add("PSETID_Log", new Guid("0006200A-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Messaging", new Guid("41F28F13-83F4-4114-A584-EEDB5A6B0BFF"));
            GuidByName.Add("PSETID_Note", new Guid("0006200E-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_PostRss", new Guid("00062041-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Task", new Guid("00062003-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_UnifiedMessaging", new Guid("4442858E-A9E3-4E80-B900-317A210CC15B"));
            GuidByName.Add("PS_MAPI", new Guid("00020328-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_AirSync", new Guid("71035549-0739-4DCB-9163-00F0580DBBDF"));
            GuidByName.Add("PSETID_Sharing", new Guid("00062040-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_XmlExtractedEntities", new Guid("23239608-685D-4732-9C55-4C95CB4E8E33"));
            GuidByName.Add("PSETID_Report", new Guid("00062013-0000-0000-C000-000000000046"));
            GuidByName.Add("PSETID_Remote", new Guid("00062014-0000-0000-C000-000000000046"));  // may not be right
            GuidByName.Add("PSETID_CalendarAssistant", new Guid("11000E07-B51B-40D6-AF21-CAA85EDAB1D0")); // may not be right
            GuidByName.Add("CLSID_IConverterSession", new Guid("4E3A7680-B77A-11D0-9DA5-00C04FD65685"));
            GuidByName.Add("UNKNOWN", new Guid("00000000-0000-0000-0000-000000000000"));
        }

        /// <summary>
        ///     Pass in a predefined GUID name such as "PS_PUBLIC_STRINGS" or a string in the form of a GUID
        ///     (e.g. "00020329-0000-0000-C000-000000000046") and get back the GUID; Guid.Empty if neither applies
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Guid GetGuidForName(this string name)
        {
            // The name lookup is exact and case-sensitive; "ps_mapi" misses here and then fails to
            // parse as a GUID, so Guid.Empty comes back.
            if (GuidByName.ContainsKey(name))
                return GuidByName[name];

            // TryParse accepts the usual GUID layouts with or without braces or dashes.
            if (!Guid.TryParse(name, out var guid))
                return Guid.Empty;

            return guid;
        }
        public static string GetNameForGuid(this Guid guid)
        {
            // Unknown GUIDs fall back to their "D" text (lower-case, dashed), so the result is
            // never empty.
            return !NameByGuid.ContainsKey(guid) ? guid.ToString() : NameByGuid[guid];
        }
        public static string GetNameForGuid(this string guidString)
        {
            // Text that is not a GUID gets the same "UNKNOWN" label as Guid.Empty.
            if (!Guid.TryParse(guidString, out var guid))
                return "UNKNOWN";

            return GetNameForGuid(guid);
        }
    }
}
