/*
 * Holds the uploader's default settings as public fields. The constructor builds three local
 * paths: a temp working folder, a storage folder under the user's roaming application data, and a
 * JSON storage file inside that folder. The read-only properties expose these paths.
 */
using System;

namespace BriviTec
{
    public class clsClientUploaderSettings
    {
        public bool bEnableSsl = true;
        public string DOMAIN = "https://staging.portal.example";
        public string EdaSampleReportURL = "http://reports.sample.example/samplereport.pdf";
        public string LOG_FILE = @"c:\valmenix discovery ftp.log";
        public string NewAccountURL = "https://www.portal.example/index.aspx#signup";
        public string UploadUriHandler = "http://localhost:63004/client/version2/uploader.ashx";
        public bool bDefaultBetaMode = true;

        public clsClientUploaderSettings()
        {
            // GetTempPath returns a path ending in a separator, so plain concatenation gives a
            // subfolder path that itself ends in a backslash.
            TEMP_WORKING_FOLDER = System.IO.Path.GetTempPath() + @"ValmeNix Discovery\";
            STORAGE_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PriviDor";
            // Built from STORAGE_FOLDER, so it must be assigned after that field.
            STORAGE_FILE = STORAGE_FOLDER + @"\ClientData.json";
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this empty value is always
        /// overwritten.
        /// </summary>
        private string STORAGE_FILE = "";

        public string StorageFile
        {
            get
            {
                return STORAGE_FILE;
            }
        }

        private string STORAGE_FOLDER = "";

        public string StorageFolder
        {
            get
            {
                return STORAGE_FOLDER;
            }
        }

        private string TEMP_WORKING_FOLDER = "";

        public string TempWorkingFolder
        {
            get
            {
                return TEMP_WORKING_FOLDER;
            }
        }
    }
}
