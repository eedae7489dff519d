/*
 * Describes one manifest resource of an assembly by name and reads it as a stream or as text. The
 * constructor is internal, so instances are created by AssemblyResources.
 */
using System;
using System.IO;
using System.Reflection;

namespace VELMELIA.GenUtils.Resources
{
    public class AssemblyResourceDescriptor : IResourceDescriptor
    {
        internal AssemblyResourceDescriptor(Assembly assembly, string name)
        {
            Assembly = assembly;
            Name = name;
        }

        public Assembly Assembly { get; }
        /// <summary>
        /// Joins the assembly's full display name and the resource name with a single dot; the
        /// trims stop a doubled dot from appearing at the join.
        /// </summary>
        public string FullPath => Assembly.FullName.TrimEnd('.') + "." + Name.TrimStart('.');
        public string Name { get; }
        public char PathDelimiter => '.';

        public string ShortName
        {
            get
            {
                string[] resourceTokens = Name.Split('.');
                // Takes the next-to-last dot segment; e.g. "App.Files.logo.png" gives "logo", and
                // a name with no dot gives the whole name.
                return resourceTokens[Math.Max(resourceTokens.Length - 2, 0)];
            }
        }

        public Stream GetContentStream() => Assembly.GetManifestResourceStream(Name);

        public string GetString()
        {
            // GetManifestResourceStream returns null when no resource has this name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using (Stream stream = GetContentStream())
            {
                using (var resourceReader = new StreamReader(stream))
                {
                    return resourceReader.ReadToEnd();
                }
            }
        }

        public override string ToString() => $"{Assembly.FullName}: {Name}";
    }
}
