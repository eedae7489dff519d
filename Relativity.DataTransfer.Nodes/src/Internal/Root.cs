using Relativity.DataTransfer.Nodes;
using System;
using System.Diagnostics;

namespace Relativity.DataTransfer.Nodes.Internal
{
	/// <summary>
	/// The universal root node.
	/// Represents a local drive for Windows, a "\\Something" for UNC and "/" for Linux.
	/// </summary>
	/// <remarks>
	/// Root is named with terminating path separator character based on the operating system type.
	/// On Windows it is: "C:\", "F:\", "T:\" etc for drives.
	/// For Linux it is: "/".
	/// </remarks>
	[DebuggerDisplay("{Name}")]
	public abstract class Root : IRoot, IEquatable<Root>
	{
		public string Name { get; }
		/// <summary>
		/// A root has no context or parent, and its absolute and hashed paths are empty; HashedName
		/// is just Name.
		/// </summary>
		public INodeContext Context => NullNodeContext.Instance;
		public INode Parent => null;
		public string AbsolutePath => string.Empty;
		public string HashedName => Name;
		public string HashedAbsolutePath => string.Empty;

		protected Root(string name)
		{
			// Blank or whitespace-only names are rejected; the exception message is the parameter
			// name.
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentException(nameof(name));

			Name = name;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Runtime types must match exactly, so two root kinds with the same name are unequal
			// here.
			return obj.GetType() == GetType() && Equals((Root)obj);
		}

		public bool Equals(Root other)
		{
			if (ReferenceEquals(null, other))
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Names compare case-insensitively, so "c:\" equals "C:\"; GetHashCode uses the same
			// comparer to stay consistent.
			return string.Equals(Name, other.Name, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			return Name != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name) : 0;
		}

		public static bool operator ==(Root left, Root right)
		{
			// The static object.Equals handles nulls before calling the virtual Equals.
			return Equals(left, right);
		}

		public static bool operator !=(Root left, Root right)
		{
			return !Equals(left, right);
		}
	}
}
