/*
 * Base class for every node in a tree. Each node holds an immutable name, a parent and a context,
 * and a child normally takes its context from its parent. Paths and hashed paths are built by
 * walking up the parent chain and joining segments with the platform separator; hashed values are
 * cached per instance on first read. Equality and hash codes combine the name (ignoring case on
 * Windows-based file systems), the context and the parent, and parents are compared with Equals.
 * As a result, two separately built chains with the same names and context compare equal.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Relativity.DataTransfer.Nodes.Internal;

namespace Relativity.DataTransfer.Nodes
{
    public abstract class Node : INode, IEquatable<Node>
    {
        /// <summary>
        /// Lazy caches for HashedName and HashedAbsolutePath; a null or empty value means the hash
        /// has not been computed yet.
        /// </summary>
        private string _hashedName;
        private string _hashedAbsolutePath;
        private const string _HEXADECIMAL_FORMAT = "x2";

        /// <summary>
        /// The context is copied from the parent, so a parent with a null context is rejected with
        /// ArgumentException just like a null parent.
        /// </summary>
        protected Node(string name, INode parentNode)
        {
            ValidateName(name);
            ValidateParent(parentNode);
            ValidateContext(parentNode.Context);
            Name = name;
            Parent = parentNode;
            Context = parentNode.Context;
        }

        /// <summary>
        /// For a node placed directly under a root whose context comes from the caller rather than
        /// from the root, as RemoteDrive does.
        /// </summary>
        protected Node(string name, IRoot rootNode, INodeContext context)
        {
            ValidateName(name);
            ValidateParent(rootNode);
            ValidateContext(context);
            Name = name;
            Parent = rootNode;
            Context = context;
        }

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public INodeContext Context { get; }

        /// <inheritdoc />
        public INode Parent { get; }

        /// <inheritdoc />
        public virtual string AbsolutePath => Parent != null ? BuildAbsolutePath() : Name;

        /// <inheritdoc />
        public string HashedName {
            // Name never changes after construction, so the hash is computed once and then reused.
            get
            {
                if (string.IsNullOrEmpty(_hashedName))
                {
                    _hashedName = ComputeSha256(Name); 
                }
                return _hashedName;
            }
        }

        /// <inheritdoc />
        public string HashedAbsolutePath {
            // Built from the parent's HashedAbsolutePath, so for Node ancestors each one hashes
            // its own name once and reuses its cached result on later reads.
            get
            {
                if (string.IsNullOrEmpty(_hashedAbsolutePath))
                {
                    _hashedAbsolutePath = ComputeSha256ForAbsolutePath();
                }
                return _hashedAbsolutePath;
            }
        }

        public bool Equals(Node other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // On Windows-based file systems "Docs" and "docs" under the same parent and context
            // are equal; elsewhere case matters.
            StringComparison comparison = FileSystemType.IsWindowsBased ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
            return string.Equals(Name, other.Name, comparison) && Equals(Context, other.Context) && Equals(Parent, other.Parent);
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

            // The runtime types must match exactly, so a DirectoryNode and a FileNode with the
            // same name and parent are not equal through this overload, although Equals(Node)
            // alone does not check type.
            return obj.GetType() == GetType() && Equals((Node) obj);
        }

        public override int GetHashCode()
        {
            // Uses the same case rule as Equals, so names that are equal when case is ignored on
            // Windows also produce the same hash code.
            StringComparer comparer = GetComparer();
            int hashCode = comparer.GetHashCode(Name);
            hashCode = (hashCode * 397) ^ Context.GetHashCode();
            // Context and the parent's hash code are mixed in, so the parent's hash is computed up
            // the chain on each call.
            hashCode = (hashCode * 397) ^ (Parent != null ? Parent.GetHashCode() : 0);
            return hashCode;
        }

        public static bool operator ==(Node left, Node right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Node left, Node right)
        {
            return !Equals(left, right);
        }

        private static void ValidateParent(INode parentNode)
        {
            if (parentNode == null)
            {
                throw new ArgumentException(nameof(parentNode));
            }
        }

        private static void ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
        }

        private static void ValidateContext(INodeContext context)
        {
            if (context == null)
            {
                throw new ArgumentException(nameof(context));
            }
        }

        /// <summary>
        /// Joins the parent path and this name with exactly one separator. On Windows, a parent
        /// "C:\" already ends with the separator, so a child "docs" gives "C:\docs" and "a.txt"
        /// below it gives "C:\docs\a.txt". A node whose name is the separator itself adds nothing
        /// to its parent's path. An empty parent path makes the name alone the path.
        /// </summary>
        private string BuildAbsolutePath()
        {
            string parentAbsolutePath = Parent.AbsolutePath;

            if (string.IsNullOrEmpty(parentAbsolutePath))
            {
                return Name;
            }
            
            bool parentPathEndsWithSlash = parentAbsolutePath.Last() == PathConstants.DirectorySeparatorAsChar;
            if (parentPathEndsWithSlash)
            {
                return Name != PathConstants.DirectorySeparatorAsString ? parentAbsolutePath + Name : parentAbsolutePath;
            }

            string result = Name != PathConstants.DirectorySeparatorAsString
                ? $"{parentAbsolutePath}{PathConstants.DirectorySeparatorAsChar}{Name}" 
                : parentAbsolutePath;
            return result;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, giving a
        /// 64-character string.
        /// </summary>
        private static string ComputeSha256(string stringToHash)
        {
            var sb = new StringBuilder();

            using (SHA256 hash = SHA256.Create())
            {
                byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));

                foreach (byte b in result)
                {
                    sb.Append(b.ToString(_HEXADECIMAL_FORMAT));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same joining rule as BuildAbsolutePath but with hashed segments. There is no
        /// special case for a separator-named node, so such a node still adds its hash as a
        /// segment.
        /// </summary>
        private string ComputeSha256ForAbsolutePath()
        {
            string parentHash = Parent.HashedAbsolutePath;

            if (string.IsNullOrEmpty(parentHash))
            {
                return HashedName;
            }

            bool parentHashEndsWithSlash = parentHash.Last() == PathConstants.DirectorySeparatorAsChar;
            if (parentHashEndsWithSlash)
            {
                return parentHash + HashedName;
            }

            string result = $"{parentHash}{PathConstants.DirectorySeparatorAsChar}{HashedName}";
            return result;
        }

        private static StringComparer GetComparer()
        {
            return FileSystemType.IsWindowsBased ? StringComparer.InvariantCultureIgnoreCase : StringComparer.InvariantCulture;
        }
    }
}
