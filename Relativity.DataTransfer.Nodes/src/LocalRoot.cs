using System;
using Relativity.DataTransfer.Nodes.Internal;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
    /// <summary>
    /// Represents local fileshare root node (identity node).
    /// Root nodes is a special type of nodes and is not expected to have any
    /// other types of nodes as its parents. Root node contains information about
    /// local file-system host.
    /// </summary>
    public sealed class LocalRoot : Root
    {
        /// <summary>
        /// Lazy initialises in thread-safe mode by default, so every caller shares one instance.
        /// </summary>
        private static readonly Lazy<IRoot> _instance = new Lazy<IRoot>(() => new LocalRoot());

        /// <summary>
        /// Static property for singleton <see cref="LocalRoot"/>.
        /// </summary>
        public static IRoot Instance => _instance.Value;

        /// <summary>
        /// Private, so Instance is the only way to obtain it. Its name is the resource text
        /// LocalRootName.
        /// </summary>
        private LocalRoot() : base(ApplicationTexts.LocalRootName)
        {
        }
    }
}
