using System;

namespace VELMELIA.GenUtils.Sql.InternalUtility
{
	/// <summary>
	/// Column identity used for comparing result-set shapes: ordinal, name and CLR type.
	/// </summary>
	internal class SqlFieldInfo
	{
		public SqlFieldInfo(int ordinal, string name, Type type)
		{
			Ordinal = ordinal;

			// make sure we are not null, empty works. I don't even know how this could happen
			// but just to ensure we don't fail in the same way as SqlMapper embedded in dapper, we
			// protect against it
			Name = name  ?? string.Empty;
			// A null type becomes object, so Type is never null and GetHashCode cannot throw.
			Type = type ?? typeof(object);
		}

		public int Ordinal { get; }
		public string Name { get; }
		public Type Type { get; }

		public override string ToString()
		{
			return string.Format("[{0}: {1} ({2})", this.Ordinal, this.Name, this.Type);
		}

		/// <summary>
		/// Name is lower-cased here because Equals compares names ignoring case, so equal instances
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			// hash the three properties of the class based on Ordinal, name (lower invariant) and type
			return Ordinal ^ Name.ToLowerInvariant().GetHashCode() ^ Type.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as SqlFieldInfo);
		}

		private bool Equals(SqlFieldInfo other)
		{
			return other != null
			       && Ordinal == other.Ordinal
			       && Type == other.Type
			       && Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
