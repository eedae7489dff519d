/*
 * Carries the fileshare name, artifact ID and path shared by a node tree. Equality and hash code
 * depend on ArtifactId alone, so two contexts with different names or paths but the same ID are
 * equal. This matters because node equality and hash codes include the context.
 */
using System;

namespace Relativity.DataTransfer.Nodes
{
    /// <inheritdoc />
    public abstract class NodeContextBase : INodeContext, IEquatable<INodeContext>
    {
        /// <inheritdoc />
        public int ArtifactId { get; }

        /// <inheritdoc />
        public string FileshareName { get; }

        /// <inheritdoc />
        public string FilesharePath { get; }

        /// <inheritdoc />
        protected NodeContextBase(string fileshareName, int artifactId, string filesharePath)
        {
            FileshareName = fileshareName;
            ArtifactId = artifactId;
            FilesharePath = filesharePath;
        }

        /// <summary>
        /// Accepts any INodeContext implementation, whereas Equals(object) also requires the exact
        /// same runtime type before comparing IDs.
        /// </summary>
        public bool Equals(INodeContext other)
        {
            return other != null && ArtifactId == other.ArtifactId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((INodeContext) obj);
        }

        public override int GetHashCode()
        {
            return ArtifactId.GetHashCode();
        }
    }
}
