/*
 * Holds a folder's names, counts, child list and raw properties, and prints a summary of them.
 * Children, NamedProperties and Properties are created once and exposed getter-only, so callers
 * fill them rather than replace them. AddChild appends without checking for duplicates. ToString
 * always prints the names, path, counts and subfolder flag. It leaves out LastModified while it
 * holds DateTime.MinValue, and Comment while it is empty.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    public class Folder
    {
        public Folder()
        {
            Children = new List<string>();
            Comment = string.Empty;
            DisplayName = string.Empty;
            FullPath = string.Empty;
            LastModified = DateTime.MinValue;
            NamedProperties = new List<NamedProperty>();
            Parent = string.Empty;
            ParentKey = string.Empty;
            Properties = new Dictionary<UInt32, object>();
        }

        public List<string> Children { get; }
        public string Comment { get; set; }
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public bool HasSubfolders { get; set; }
        public int ItemCount { get; set; }
        public DateTime LastModified { get; set; }
        public List<NamedProperty> NamedProperties { get; }
        public string Parent { get; set; }
        public string ParentKey { get; set; }
        public Dictionary<UInt32, object> Properties { get; }
        public int UnreadCount { get; set; }


        public void AddChild(string child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// The dump leaves out Children, NamedProperties, Properties and ParentKey.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("DisplayName: " + DisplayName);
            sb.AppendLine("Parent: " + Parent);
            sb.AppendLine("FullPath: " + FullPath);

            // DateTime.MinValue is the not-set marker the constructor assigns.
            if (LastModified != DateTime.MinValue)
            {
                sb.AppendLine($"LastModified: {LastModified}");
            }

            // Counts print even when zero, so an empty folder still shows "ItemCount: 0".
            sb.AppendLine($"ItemCount: {ItemCount}");
            sb.AppendLine($"UnreadCount: {UnreadCount}");
            sb.AppendLine($"HasSubfolders: {HasSubfolders}");

            if (!string.IsNullOrEmpty(Comment))
            {
                sb.AppendLine("Comment: " + Comment);
            }

            return sb.ToString();
        }
    }
}
