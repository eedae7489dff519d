using System;
using System.IO;

namespace IxvaroOcrServer.Extentions
{
    /// <summary>
    /// Reads values from an INI file: "[Section]" lines open a section, "Key=Value" lines under it
    /// hold the values. Section and key names match without regard to case, and the first match
    /// wins. Lines starting with one of the comment characters are skipped. The file is read on
    /// each lookup, so edits are seen at once; a missing file, section or key gives the default.
    /// A relative path is taken from the current directory.
    /// </summary>
    public class IniFile
    {
        private string _commentChars = ";";

        public string TheFile { get; set; } = "";

        public IniFile()
        {
        }

        public IniFile(string path, string commentChars)
        {
            TheFile = path;
            _commentChars = commentChars ?? "";
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            if (string.IsNullOrEmpty(TheFile) || !File.Exists(TheFile))
            {
                return defaultValue;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(TheFile))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || _commentChars.IndexOf(line[0]) >= 0)
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int eq = line.IndexOf('=');
                if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }

            return defaultValue;
        }
    }
}
