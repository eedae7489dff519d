/*
 * Maps each supported field type to its SQL type name and SqlDbType, and answers whether a type is
 * supported. FieldDefinition records that answer when it is constructed.
 */
using System;
using System.Data;
using System.Linq;

namespace IXVARO.IxvaroInterop.Fields
{
	internal static class FieldSupportHelper
	{
		/// <summary>
		/// Each type may appear only once, because SingleOrDefault throws if a type is found twice.
		/// Several field types share a SQL type; for example Lookup and Numeric both map to INT.
		/// </summary>
		private static readonly Tuple<FieldType, string, SqlDbType>[] SupportedFieldTypes = new Tuple<FieldType, string, SqlDbType>[11]
		{
			new Tuple<FieldType, string, SqlDbType>(FieldType.List, "VARCHAR", SqlDbType.VarChar),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Memo, "NVARCHAR", SqlDbType.NVarChar),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Numeric, "INT", SqlDbType.Int),
			new Tuple<FieldType, string, SqlDbType>(FieldType.TinyInt, "TINYINT", SqlDbType.TinyInt),
			new Tuple<FieldType, string, SqlDbType>(FieldType.AnsiText, "VARCHAR", SqlDbType.VarChar),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Text, "NVARCHAR", SqlDbType.NVarChar),
			new Tuple<FieldType, string, SqlDbType>(FieldType.BigInt, "BIGINT", SqlDbType.BigInt),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Date, "DATETIME", SqlDbType.DateTime),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Lookup, "INT", SqlDbType.Int),
			new Tuple<FieldType, string, SqlDbType>(FieldType.Tag, "NVARCHAR", SqlDbType.NVarChar),
			new Tuple<FieldType, string, SqlDbType>(FieldType.AnsiMemo, "VARCHAR", SqlDbType.VarChar)
		};

		/// <summary>
		/// Searches the table in turn. A type with no row gives null and false.
		/// </summary>
		private static bool TryGetRecord(FieldType type, out Tuple<FieldType, string, SqlDbType> result)
		{
			result = SupportedFieldTypes.SingleOrDefault((Tuple<FieldType, string, SqlDbType> x) => x.Item1 == type);
			return result != null;
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for a type with no row, so callers of the SQL lookups
		/// depend on the type being supported.
		/// </summary>
		private static Tuple<FieldType, string, SqlDbType> GetRecord(FieldType type)
		{
			if (!TryGetRecord(type, out Tuple<FieldType, string, SqlDbType> result))
			{
				throw new ArgumentOutOfRangeException("Could not find support record for field type: " + type.ToString());
			}
			return result;
		}

		public static bool IsSupported(FieldType type)
		{
			return TryGetRecord(type, out var _);
		}

		/// <summary>
		/// Gives the type name used in SQL text; for example, Memo gives NVARCHAR and AnsiMemo
		/// gives VARCHAR.
		/// </summary>
		internal static string GetSqlTypeString(FieldType type)
		{
			return GetRecord(type).Item2;
		}

		/// <summary>
		/// Written as an extension, so callers can write type.GetSqlDbType(); for example, Date
		/// gives SqlDbType.DateTime.
		/// </summary>
		internal static SqlDbType GetSqlDbType(this FieldType type)
		{
			return GetRecord(type).Item3;
		}
	}
}
