/*
 * Describes one OCR setting the same way OcrFormat describes a format. The ID, name and setting
 * type are set once by the constructor and can only be read after that. The string-to-string
 * ExtendedProperties and the Tag object stay public and writable.
 */
using System;
using System.Collections.Generic;
using IxvaroOcrServer.Interfaces;
using System.Runtime.InteropServices;

namespace IxvaroOcrServer
{
    [ComVisible(true)]
    [Guid("FB7553ED-1ACB-4A73-99FF-EA56A3250B50")]
    public class OcrSetting
    {
        private long m_ID;
        private string m_Name;
        private OcrSettingTypes m_SettingType;
        /// <summary>
        /// Stays null until a caller assigns a dictionary; the constructor does not create one.
        /// </summary>
        public IDictionary<string, string> ExtendedProperties;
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

        public OcrSetting(long p_ID, string p_Name, OcrSettingTypes OcrSettingTypes)
        {
            m_ID = p_ID;
            m_Name = p_Name;
            m_SettingType = OcrSettingTypes;
        }
    }
}
