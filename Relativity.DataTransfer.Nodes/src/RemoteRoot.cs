using System;
using Relativity.DataTransfer.Nodes.Internal;
using Relativity.DataTransfer.Nodes.Resources;

namespace Relativity.DataTransfer.Nodes
{
    /// <summary>
    /// RemoteRoot is an identity node that denotes remote fileshare infrastructure.
    /// </summary>
    public sealed class RemoteRoot : Root
    {
        /// <summary>
        /// Standard singleton pattern (thread-safe).
        /// </summary>
        private static readonly Lazy<IRoot> _instance = new Lazy<IRoot>(() => new RemoteRoot());

		/// <summary>
		/// Standard singleton pattern.
		/// </summary>
		public static IRoot Instance => _instance.Value;

        /// <summary>
        /// Private, so the only instance is the one made through the Lazy field. Its name is the
        /// resource text RemoteRootName.
        /// </summary>
        private RemoteRoot() : base(ApplicationTexts.RemoteRootName)
        {
        }
    }
}
