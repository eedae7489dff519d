// Stand-in for Aspose.Tasks (Project, Prj keys, ApplicationInfo), as the metadata reader (011)
// calls it. Microsoft Project's binary .mpp format has no reader here: opening one is refused, so
// callers take their error path.
using System;
using System.IO;

namespace Aspose.Tasks
{
    public class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }

    public enum ApplicationInfo { Microsoft200020022003, Microsoft2003, Microsoft2007, Microsoft2010, Microsoft2013, Microsoft2016, Unknown }

    public sealed class Key<T>
    {
        internal Key(string name) { Name = name; }
        public string Name { get; }
    }

    public static class Prj
    {
        public static readonly Key<string> Author = new Key<string>("Author");
        public static readonly Key<string> Category = new Key<string>("Category");
        public static readonly Key<string> Comments = new Key<string>("Comments");
        public static readonly Key<string> Company = new Key<string>("Company");
        public static readonly Key<DateTime> CreationDate = new Key<DateTime>("CreationDate");
        public static readonly Key<DateTime> LastPrinted = new Key<DateTime>("LastPrinted");
        public static readonly Key<DateTime> LastSaved = new Key<DateTime>("LastSaved");
        public static readonly Key<string> LastAuthor = new Key<string>("LastAuthor");
        public static readonly Key<string> Template = new Key<string>("Template");
        public static readonly Key<string> Keywords = new Key<string>("Keywords");
        public static readonly Key<string> Manager = new Key<string>("Manager");
        public static readonly Key<string> Subject = new Key<string>("Subject");
        public static readonly Key<int> Revision = new Key<int>("Revision");
        public static readonly Key<string> Title = new Key<string>("Title");
    }

    public class ProjectFileInfo
    {
        public ApplicationInfo ProjectApplicationInfo { get; internal set; }
        public FileFormat ProjectFileFormat { get; internal set; }
    }

    public class Project
    {
        /// <summary>
        /// Every stream is refused here, where Aspose.Tasks reads the project.
        /// </summary>
        public Project(Stream stream)
        {
            throw new NotSupportedException("Microsoft Project files cannot be read: no project-file engine is available.");
        }

        public T Get<T>(Key<T> key)
        {
            throw new NotSupportedException("Microsoft Project files cannot be read: no project-file engine is available.");
        }

        /// <summary>
        /// Also refused, where Aspose.Tasks reports the file's format and application.
        /// </summary>
        public static ProjectFileInfo GetProjectFileInfo(Stream stream)
        {
            throw new NotSupportedException("Microsoft Project files cannot be read: no project-file engine is available.");
        }
    }
}
