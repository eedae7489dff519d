using System.Collections.Generic;

namespace Production.Imaging.Models
{
    /// <summary>
    /// Maps a group of source extensions to the one extension they should be treated as.
    /// </summary>
    public class FileTypeMappings
    {
        /// <summary>
        /// Gets or sets the file type extension that the source file type should be changed to.
        /// </summary>
        /// <value>
        /// The file type extension.
        /// </value>
        public string SetExtension { get; set; }

        /// <summary>
        /// Gets or sets the file type to change list.
        /// </summary>
        /// <value>
        /// The file types to change list.
        /// </value>
        public List<string> Mappings { get; set; }
    }
}
