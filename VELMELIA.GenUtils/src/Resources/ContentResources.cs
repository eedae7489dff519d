/*
 * Lists every file below a directory, including subfolders, as ContentFileDescriptor objects whose
 * names are relative to that directory. The disk is walked again on each enumeration, so files
 * that were added or removed show up on the next pass.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELMELIA.GenUtils.Resources
{
    public class ContentResources : IResourceSelector
    {
        private readonly string ContentPath;

        public ContentResources(string path)
        {
            ContentPath = path;
        }

        public IEnumerator<IResourceDescriptor> GetEnumerator()
        {
            return Directory.EnumerateFiles(ContentPath, "*", SearchOption.AllDirectories)
                .Select(p => new {p, name = p.Remove(0, ContentPath.Length).TrimStart('\\')})
                .Select(c => new ContentFileDescriptor(c.name, ContentPath)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
