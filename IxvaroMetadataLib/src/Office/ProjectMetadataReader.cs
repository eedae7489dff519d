/*
 * Reads the summary properties of a Microsoft Project file through Aspose.Tasks and returns them
 * as a DocumentProperties collection of string-valued entries. Both public entry points wrap their
 * input in a stream and hand it to ExtractMetadata, which fills the inherited _items collection;
 * that collection is then returned as is. It is cleared at the start of each extraction, so a
 * later call overwrites what an earlier caller got back. Only the STANDARD_PROPERTIES flag has an
 * effect here. The application name is read in a second pass over the same stream after rewinding
 * it.
 */
using System;
using System.IO;
using Aspose.Tasks;

namespace IxvaroMetadataLib.Office
{
    internal class ProjectMetadataReader : OfficeMetadataReaderBase, IMetadataReader
    {
        /// <summary>
        /// Names given to the output entries, one for each Project field read below.
        /// </summary>
        const String AUTHOR = "Author";
        const String CATEGORY = "Category";
        const String COMMENTS = "Comments";
        const String COMPANY = "Company";
        const String CREATEDTIME = "CreatedTime";
        const String KEYWORDS = "Keywords";
        const String LASTAUTHOR = "LastAuthor";
        const String LASTSAVEDTIME = "LastSavedTime";
        const String MANAGER = "Manager";
        const String NAMEOFAPPLICATION = "NameOfApplication";
        const String REVISIONNUMBER = "RevisionNumber";
        const String SUBJECT = "Subject";
        const String TITLE = "Title";
        const String LASTPRINTED = "LastPrinted";
        const String APPLICATIONTEMPLATE = "ApplicationTemplate";
        /// <summary>
        /// Runs once for the type before first use, so the Aspose license is applied before any
        /// Project is opened.
        /// </summary>
        static ProjectMetadataReader()
        {
            License license = new License();
            license.SetLicense("Aspose.Total.NET.lic");
        }
        internal ProjectMetadataReader()
        {
        }

        protected override void ExtractMetadata(Stream stream, PropertyFlags flags)
        {
            if (_items == null)
            {
                _items = new DocumentProperties();
            }
            _items.Clear();
            // The test is bitwise, so any combination containing STANDARD_PROPERTIES qualifies;
            // without that flag the result stays empty.
            if ((flags & PropertyFlags.STANDARD_PROPERTIES) > 0)
            {
                Project project;
                try
                {
                    project = new Project(stream);
                }
                catch (Exception ex)
                {
                    // Only the library's message is kept; the original exception is not attached
                    // to the new one.
                    throw new Exception(String.Format("Unable to open MS Project file.\n<Error>: {0}", ex.Message));
                }
                _items.Add(new DocumentProperty(AUTHOR, project.Get<String>(Prj.Author), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(CATEGORY, project.Get<String>(Prj.Category), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(COMMENTS, project.Get<String>(Prj.Comments), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(COMPANY, project.Get<String>(Prj.Company), PropertyType.String, "", false));
                // A date equal to DateTime.MinValue is written as an empty string. The test
                // compares the value itself, so it matches under any culture.
                _items.Add(new DocumentProperty(CREATEDTIME, project.Get<DateTime>(Prj.CreationDate) == DateTime.MinValue ? "" : project.Get<DateTime>(Prj.CreationDate).ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.String, "", false));
                // ToLocalTime treats a value of unspecified kind as UTC, and the format is 12-hour
                // with an AM/PM designator, so a local time of 14:05:09 prints as 02:05:09 PM
                // under an English culture.
                _items.Add(new DocumentProperty(LASTPRINTED, project.Get<DateTime>(Prj.LastPrinted) == DateTime.MinValue ? "" : project.Get<DateTime>(Prj.LastPrinted).ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(LASTSAVEDTIME, project.Get<DateTime>(Prj.LastSaved) == DateTime.MinValue ? "" : project.Get<DateTime>(Prj.LastSaved).ToLocalTime().ToString("yyyy-MM-dd hh:mm:ss tt"), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(LASTAUTHOR, project.Get<String>(Prj.LastAuthor), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(APPLICATIONTEMPLATE, project.Get<String>(Prj.Template), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(KEYWORDS, project.Get<String>(Prj.Keywords), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(MANAGER, project.Get<String>(Prj.Manager), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(SUBJECT, project.Get<String>(Prj.Subject), PropertyType.String, "", false));
                // The revision is an integer and is stored as its decimal text.
                _items.Add(new DocumentProperty(REVISIONNUMBER, project.Get<int>(Prj.Revision).ToString(), PropertyType.String, "", false));
                _items.Add(new DocumentProperty(TITLE, project.Get<String>(Prj.Title), PropertyType.String, "", false));
                try
                {
                    // The stream is rewound so it can be read again after the Project constructor
                    // has consumed it.
                    stream.Seek(0, SeekOrigin.Begin);
                    // Any failure here is swallowed, so the NameOfApplication entry is simply
                    // missing from the result instead of the whole read failing.
                    ApplicationInfo appInfo = Project.GetProjectFileInfo(stream).ProjectApplicationInfo;
                    _items.Add(new DocumentProperty(NAMEOFAPPLICATION, GetApplicationInfo(appInfo), PropertyType.String, "", false));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Maps the file's application version to a display name; any value not listed falls to the
        /// generic "Microsoft Project".
        /// </summary>
        private string GetApplicationInfo(ApplicationInfo appInfo)
        {
            switch (appInfo)
            {
                case ApplicationInfo.Microsoft200020022003:
                    return "Microsoft Project 2000/2002";
                case ApplicationInfo.Microsoft2003:
                    return "Microsoft Project 2003";
                case ApplicationInfo.Microsoft2007:
                    return "Microsoft Project 2007";
                case ApplicationInfo.Microsoft2010:
                    return "Microsoft Project 2010";
                case ApplicationInfo.Microsoft2013:
                    return "Microsoft Project 2013";
                case ApplicationInfo.Microsoft2016:
                    return "Microsoft Project 2016";
                default:
                    return "Microsoft Project";
            }
        }
        /// <summary>
        /// The file stream is closed before returning; the returned object is the shared _items
        /// instance, refilled by the next call.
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
        /// The buffer is wrapped by a MemoryStream without a second read; as with a file path, the
        /// result is the reader's shared collection.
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
