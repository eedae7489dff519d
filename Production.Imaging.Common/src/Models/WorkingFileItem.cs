/*
 * Immutable working file path with a delete-on-close flag that defaults to true.
 */
using System.IO;

namespace Production.Imaging.Common.Models
{
    public class WorkingFileItem
    {
        public string Path { get; }

        public bool DeleteOnClose { get; }

        public WorkingFileItem(string path, bool deleteOnClose = true)
        {
            Path = path;
            DeleteOnClose = deleteOnClose;
        }
    }
}
