/*
 * Holds one file-type record and reads the full set of records from an FTM database.
 * FileTypeLookupReader uses its mode to choose whether the database reader returns source-app
 * assignments or file-type data. It returns the records as id-keyed pairs when the exit code is 0,
 * and raises CouldNotConnectException for any other exit code.
 */
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.FileTypeManagement
{
    public class FileType
    {
        public string ActiveExtension { get; set; }
        public string AppName { get; set; }
        public bool Exclude { get; set; }
        public string Extensions { get; set; }
        public int FiIndex { get; set; }
        public bool Include { get; set; }
        public bool TextExtraction { get; set; }
    }

    internal class FileTypeLookupReader
    {
        private readonly FtmDatabaseReader _ftmDbReader;

        public FileTypeLookupReader(string ftmDatabase, ReaderMode mode)
        {
            // A null database string throws here before anything is built, so
            // FileTypeManagmentDatabase is never null once construction succeeds.
            _ftmDbReader = new FtmDatabaseReader(ftmDatabase ?? throw new System.ArgumentNullException(nameof(ftmDatabase)));
            FileTypeManagmentDatabase = ftmDatabase;
            Mode = mode;
        }

        public IEnumerable<KeyValuePair<int, FileType>> GetFileTypeData()
        {
            Result r = null;
            // Every mode other than SourceAppAssignments falls through to the file-type query.
            if (Mode == ReaderMode.SourceAppAssignments)
            {
                r = _ftmDbReader.GetSourceAppAssignments();
            }
            else
            {
                r = _ftmDbReader.GetFileTypes();
            }

            if (r != null && r.ExitCode == 0)
            {
                return r.FileTypes;
            }

            throw new CouldNotConnectException("Could not read FTM database. The process returned exit code " + r.ExitCode, null);
        }

        #region Properties

        public string FileTypeManagmentDatabase { get; }

        public VELMELIA.GenUtils.Sql.DatabaseEngine FileTypeManagmentDbType { get; }

        public enum ReaderMode
        {
            SourceAppAssignments,
            FileTypeData
        }

        public ReaderMode Mode { get; }

        #endregion Properties
    }
}
