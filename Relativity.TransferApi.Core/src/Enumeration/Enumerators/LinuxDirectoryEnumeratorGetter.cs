using System.Collections.Generic;
using System.IO;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;

namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	/// <summary>
    /// Provides and ability to enumerate a specific folder.
    /// </summary>
    internal sealed class LinuxDirectoryEnumeratorGetter : IDirectoryEnumeratorGetter
    {
        /// <summary>
        /// Gets an enumerator for a specific folder.
        /// </summary>
        /// <param name="nodeAbsolutePath">Path to a folder.</param>
        public IEnumerator<string> GetEnumerator(string nodeAbsolutePath)
        {
            // Lists files and folders one level deep. The listing is lazy, so access errors can
            // appear during iteration instead of here.
            return Directory.EnumerateFileSystemEntries(nodeAbsolutePath, "*", SearchOption.TopDirectoryOnly)
                .GetEnumerator();
        }
    }
}
