/*
 * Holds one output format entry, which COM clients can use through its fixed GUID. The ID, name
 * and setting type are fixed by the constructor and can only be read after that. The default
 * extension, the per-format settings and the Tag object stay public, and callers may change them
 * at any time.
 */
using System;
using System.Collections.Generic;
using IxvaroOcrServer.Interfaces;
using System.Runtime.InteropServices;

namespace IxvaroOcrServer
{
    [ComVisible(true)]
    [Guid("7BCE34F5-5938-4FEC-BC51-6EB5D9FC3CF9")]
    public class OcrFormat
    {
        // class properties
        private long m_ID;
        private string m_Name;
        private OcrSettingTypes m_SettingType;
        public string DefaultExt;

        /// <summary>
        /// Maps a string key to an OcrSetting; the constructor leaves it null, so a caller must
        /// assign a dictionary before adding entries.
        /// </summary>
        public IDictionary<string, OcrSetting> ExtendedProperties;
        public Object Tag;

        // get only class properties
        public long ID
        {
            get
            {
                return m_ID;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public OcrSettingTypes SettingType
        {
            get
            {
                return m_SettingType;
            }
        }

        public OcrFormat(long p_ID, string p_Name, string p_DefaultExt, OcrSettingTypes p_SettingType)
        {
            m_ID = p_ID;
            m_Name = p_Name;
            DefaultExt = p_DefaultExt;
            m_SettingType = p_SettingType;
        }
    }
}
