using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace VELMELIA.GenUtils.Sql.InternalUtility
{
	/// <summary>
	/// Implements the mappings as well as discovery for data types as they are retrieved from the database
	/// </summary>
	internal static class SqlMapping
	{

		#region basic plumbing

		/// <summary>
		/// The non-nullable getters do no DBNull check, so a NULL column makes the reader throw;
		/// bind the nullable type when the column can be NULL.
		/// </summary>
		private static Int64 GetInt64(DbDataReader reader, int ordinal)
		{
			return reader.GetInt64(ordinal);
		}

		private static Boolean GetBoolean(DbDataReader reader, int ordinal)
		{
			return reader.GetBoolean(ordinal);
		}

		private static DateTime GetDateTime(DbDataReader reader, int ordinal)
		{
			return reader.GetDateTime(ordinal);
		}

		private static Decimal GetDecimal(DbDataReader reader, int ordinal)
		{
			return reader.GetDecimal(ordinal);
		}

		/// <summary>
		/// SQL real maps to Single and is read with GetFloat, whose name is the SQL type, not the
		/// .NET one.
		/// </summary>
		private static Single GetSingle(DbDataReader reader, int ordinal)
		{
			return reader.GetFloat(ordinal);
		}

		private static Double GetDouble(DbDataReader reader, int ordinal)
		{
			return reader.GetDouble(ordinal);
		}

		private static Int32 GetInt32(DbDataReader reader, int ordinal)
		{
			return reader.GetInt32(ordinal);
		}

		private static Byte GetByte(DbDataReader reader, int ordinal)
		{
			return reader.GetByte(ordinal);
		}

		/// <summary>
		/// Goes through the indexer and ToString rather than GetString, so a non-string column
		/// still yields text instead of an invalid cast.
		/// </summary>
		private static String GetString(DbDataReader reader, int ordinal)
		{
			if (reader.IsDBNull(ordinal))
				return null;

			return reader[ordinal].ToString();
		}

		/// <summary>
		/// A NULL column gives null rather than an empty array.
		/// </summary>
		private static Byte[] GetByteArray(DbDataReader reader, int ordinal)
		{
			if (reader.IsDBNull(ordinal))
				return null;

			// The indexer value is cast directly, so the column must hold binary data or the cast
			// throws.
			return (Byte[])reader[ordinal];
		}

		/// <summary>
		/// The nullable getters return null for DBNull and otherwise read through the matching
		/// typed getter.
		/// </summary>
		private static Int64? GetInt64Nullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetInt64(ordinal);

			return null;
		}

		private static Boolean? GetBooleanNullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetBoolean(ordinal);

			return null;
		}

		private static DateTime? GetDateTimeNullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetDateTime(ordinal);

			return null;
		}

		private static Decimal? GetDecimalNullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetDecimal(ordinal);

			return null;
		}

		private static Single? GetSingleNullable(DbDataReader reader, int ordinal)
		{
			if (!reader.IsDBNull(ordinal))
				return reader.GetFloat(ordinal);

			return null;
		}

		private static Double? GetDoubleNullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetDouble(ordinal);

			return null;
		}

		private static Int32? GetInt32Nullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetInt32(ordinal);

			return null;
		}

		private static Byte? GetByteNullable(DbDataReader reader, int ordinal)
		{
			if(!reader.IsDBNull(ordinal))
				return reader.GetByte(ordinal);

			return null;
		}
		#endregion

		/// <summary>
		/// Extract the column names and types from a reader
		/// </summary>
		/// <param name="reader">The reader to read</param>
		/// <returns>An SqlFieldInfo instance for each column of the result set</returns>
		internal static SqlFieldInfo[] GetFieldInfo(DbDataReader reader)
		{
			// VisibleFieldCount leaves out hidden columns, so ordinals run from 0 to count - 1
			// over visible columns only.
			int count = reader.VisibleFieldCount;
			return Enumerable.Range(0, count)
						// select the columns names
						.Select(i => new { i, name = reader.GetName(i) })
						// and types
						.Select(b => new { fi = b, type = reader.GetFieldType(b.i) })
						// and project to the simple info
						.Select(b => new SqlFieldInfo(b.fi.i, b.fi.name, b.type)).ToArray();
		}

		/// <summary>
		/// Determine if the provided type is a specific generic type
		/// </summary>
		/// <param name="generic">The base generic type to check</param>
		/// <param name="t">the type we are examining in relation to the base type</param>
		/// <param name="typeArgs"></param>
		/// <returns></returns>
		internal static bool IsGeneric(Type generic, Type t, out Type[] typeArgs)
		{
			// Matching is by full-name prefix on the open generic definition, walking the
			// base-type chain up to, but not including, Object.
			var name = generic.FullName;
			Type toCheck = t;
			while(toCheck != null && toCheck != typeof(Object))
			{
				// A closed generic such as List<int> is reduced to List<> so its full name can
				// match the given definition.
				var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
				if(cur.FullName.StartsWith(name))
				{
					// Type arguments come from the matched closed type, not the definition, so
					// List<int> yields [Int32].
					typeArgs = toCheck.GetGenericArguments();
					return true;
				}

				// Interfaces are not walked, only base classes, so a type that only implements the
				// generic interface gives false.
				toCheck = toCheck.BaseType;
			}

			// On no match typeArgs is null, not an empty array.
			typeArgs = null;
			return false;
		}
		
		/// <summary>
		/// Core mappings between the types expected by a caller and how they should be retrieved from the datareader
		/// </summary>
		internal static readonly Dictionary<Type, object> AtomicBindings = new Dictionary<Type, object>
		{
			// standard mappings between value types and how we map them from a reader
			{ typeof(Int64), new Func<DbDataReader, Int32, Int64>(GetInt64) },
			{ typeof(Boolean), new Func<DbDataReader, Int32, Boolean>(GetBoolean) },
			{ typeof(DateTime), new Func<DbDataReader, Int32, DateTime>(GetDateTime) },
			{ typeof(Decimal), new Func<DbDataReader, Int32, Decimal>(GetDecimal) },
			{ typeof(Single), new Func<DbDataReader, Int32, Single>(GetSingle) },
			{ typeof(Double), new Func<DbDataReader, Int32, Double>(GetDouble) },
			{ typeof(Int32), new Func<DbDataReader, Int32, Int32>(GetInt32) },
			{ typeof(Byte), new Func<DbDataReader, Int32, Byte>(GetByte) },
			{ typeof(String), new Func<DbDataReader, Int32, String>(GetString) },
			{ typeof(Byte[]), new Func<DbDataReader, Int32, Byte[]>(GetByteArray) },

			// standard mappings between the nullable value types and how we map them from a reader
			{ typeof(Int64?), new Func<DbDataReader, Int32, Int64?>(GetInt64Nullable) },
			{ typeof(Boolean?), new Func<DbDataReader, Int32, Boolean?>(GetBooleanNullable) },
			{ typeof(DateTime?), new Func<DbDataReader, Int32, DateTime?>(GetDateTimeNullable) },
			{ typeof(Decimal?), new Func<DbDataReader, Int32, Decimal?>(GetDecimalNullable) },
			{ typeof(Single?), new Func<DbDataReader, Int32, Single?>(GetSingleNullable) },
			{ typeof(Double?), new Func<DbDataReader, Int32, Double?>(GetDoubleNullable) },
			{ typeof(Int32?), new Func<DbDataReader, Int32, Int32?>(GetInt32Nullable) },
			{ typeof(Byte?), new Func<DbDataReader, Int32, Byte?>(GetByteNullable) },
		};
	}
}
