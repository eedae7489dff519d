/*
 * Implements IQueryParameterCreator by passing each typed request to the matching DataUtil helper,
 * so code that depends only on the interface gets DbParameter objects built by DataUtil. The
 * scalar methods come in pairs of plain and Nullable versions. The list methods take a parameter
 * name and a sequence, and the table-valued methods also take a table type name. The two generic
 * CreateDbParameter overloads are the only members that do more than forward a call: they choose a
 * path from the runtime enum type, and for DbType they build the SqlParameter themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace VELMELIA.GenUtils.Sql.SqlServer
{
	/// <summary>
	/// The attribute tells coverage tools to skip the whole class.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public sealed class SqlServerParameterCreator : IQueryParameterCreator
	{
		public DbParameter CreateBoolDbParameter(string parameterName, bool parameterValue)
		{
			return DataUtil.CreateBoolSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateBoolNullableDbParameter(string parameterName, bool? parameterValue)
		{
			return DataUtil.CreateBoolNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateByteDbParameter(string parameterName, byte parameterValue)
		{
			return DataUtil.CreateByteSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateByteNullableDbParameter(string parameterName, byte? parameterValue)
		{
			return DataUtil.CreateByteNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateDateTimeDbParameter(string parameterName, DateTime parameterValue)
		{
			return DataUtil.CreateDateTimeSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateDateTimeNullableDbParameter(string parameterName, DateTime? parameterValue)
		{
			return DataUtil.CreateDateTimeNullableSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// T is either SqlDbType or DbType; SqlDbType goes through DataUtil like the typed helpers.
		/// </summary>
		public DbParameter CreateDbParameter<T>(string parameterName, object parameterValue, T dbType)
			where T : struct, Enum
		{
			// T only has to be some enum, so the switch checks the boxed value's real type at run
			// time. The constraint lets through enums other than SqlDbType and DbType, and those
			// fall to the default case.
			switch (dbType)
			{
				case SqlDbType sqlType:
					return DataUtil.CreateSqlParameter(parameterName, parameterValue, sqlType);
				case DbType genericType:
					// This branch does not go through DataUtil. On a SqlParameter, setting DbType
					// also sets SqlDbType through the provider's own mapping, so the value's
					// declared type is the only type information it carries.
					return new Microsoft.Data.SqlClient.SqlParameter(parameterName, parameterValue) { DbType = genericType };
				default:
					// The message names typeof(T). For example, passing a ParameterDirection value
					// reports that enum type, not the value.
					throw new ArgumentException($"Unsupported parameter type {typeof(T)}.", nameof(dbType));
			}
		}

		public DbParameter CreateDbParameter<T>(string parameterName, object parameterValue, T dbType, int size)
			where T : struct, Enum
		{
			// Same dispatch as the overload above, with size also passed on in both branches.
			switch (dbType)
			{
				case SqlDbType sqlType:
					return DataUtil.CreateSqlParameter(parameterName, parameterValue, sqlType, size);
				case DbType genericType:
					// Object initializers assign in the order written, so DbType is set first and
					// Size second on the new parameter.
					return new Microsoft.Data.SqlClient.SqlParameter(parameterName, parameterValue) { DbType = genericType, Size = size };
				default:
					throw new ArgumentException($"Unsupported parameter type {typeof(T)}.", nameof(dbType));
			}
		}

		public DbParameter CreateDecimalDbParameter(string parameterName, decimal parameterValue)
		{
			return DataUtil.CreateDecimalSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateDecimalNullableDbParameter(string parameterName, decimal? parameterValue)
		{
			return DataUtil.CreateDecimalNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateDoubleDbParameter(string parameterName, double parameterValue)
		{
			return DataUtil.CreateDoubleSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateDoubleNullableDbParameter(string parameterName, double? parameterValue)
		{
			return DataUtil.CreateDoubleNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateFloatDbParameter(string parameterName, float parameterValue)
		{
			return DataUtil.CreateFloatSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateFloatNullableDbParameter(string parameterName, float? parameterValue)
		{
			return DataUtil.CreateFloatNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateGuidDbParameter(string parameterName, Guid parameterValue)
		{
			return DataUtil.CreateGuidSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// The sequence is passed on as given. When and how often it is enumerated depends on
		/// DataUtil.CreateGuidListParameter.
		/// </summary>
		public DbParameter CreateGuidListParameter(string paramName, IEnumerable<Guid> listValues)
		{
			return DataUtil.CreateGuidListParameter(paramName, listValues);
		}

		public DbParameter CreateGuidNullableDbParameter(string parameterName, Guid? parameterValue)
		{
			return DataUtil.CreateGuidNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateIntDbParameter(string parameterName, int parameterValue)
		{
			return DataUtil.CreateIntSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// Like CreateGuidListParameter, but it forwards an int sequence to
		/// DataUtil.CreateIntListParameter.
		/// </summary>
		public DbParameter CreateIntListParameter(string paramName, IEnumerable<int> listValues)
		{
			return DataUtil.CreateIntListParameter(paramName, listValues);
		}

		public DbParameter CreateIntNullableDbParameter(string parameterName, int? parameterValue)
		{
			return DataUtil.CreateIntNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateLongDbParameter(string parameterName, long parameterValue)
		{
			return DataUtil.CreateLongSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateLongNullableDbParameter(string parameterName, long? parameterValue)
		{
			return DataUtil.CreateLongNullableSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// size is passed through unchanged. The plain and Nullable versions differ only in which
		/// DataUtil method they call.
		/// </summary>
		public DbParameter CreateNVarCharDbParameter(string parameterName, string parameterValue, int size)
		{
			return DataUtil.CreateNVarCharSqlParameter(parameterName, parameterValue, size);
		}

		public DbParameter CreateNVarCharNullableDbParameter(string parameterName, string parameterValue, int size)
		{
			return DataUtil.CreateNVarCharNullableSqlParameter(parameterName, parameterValue, size);
		}

		public DbParameter CreateShortDbParameter(string parameterName, short parameterValue)
		{
			return DataUtil.CreateShortSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateShortNullableDbParameter(string parameterName, short? parameterValue)
		{
			return DataUtil.CreateShortNullableSqlParameter(parameterName, parameterValue);
		}

		public DbParameter CreateStringDbParameter(string parameterName, string parameterValue)
		{
			return DataUtil.CreateStringSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// The default of 4000 applies only when a call is bound to this class type. Calls made
		/// through IQueryParameterCreator use the default that the interface declares.
		/// </summary>
		public DbParameter CreateStringListParameter(string paramName, IEnumerable<string> listValues,
			int maxLength = 4000)
		{
			return DataUtil.CreateStringListParameter(paramName, listValues, maxLength);
		}

		public DbParameter CreateStringNullableDbParameter(string parameterName, string parameterValue)
		{
			return DataUtil.CreateStringNullableSqlParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// tableColumnName and tableTypeName are passed through unchanged, and T is passed
		/// explicitly to DataUtil.
		/// </summary>
		public DbParameter CreateTableValuedQueryListParameter<T>(string paramName, string tableColumnName, string tableTypeName, IEnumerable<T> listValues)
		{
			return DataUtil.CreateTableValuedQueryListParameter<T>(paramName, tableColumnName, tableTypeName, listValues);
		}

		/// <summary>
		/// The DataTable is passed on as given, and its columns and rows come from the caller.
		/// </summary>
		public DbParameter CreateTableValuedQueryParameter(string paramName, string tableTypeName, DataTable valuesToUse)
		{
			return DataUtil.CreateTableValuedQueryParameter(paramName, tableTypeName, valuesToUse);
		}

		public DbParameter CreateVarBlobDbParameter(string parameterName, byte[] parameterValue)
		{
			return DataUtil.CreateVarBlobDbParameter(parameterName, parameterValue);
		}

		/// <summary>
		/// Both VarBlob methods forward to DataUtil helpers named with DbParameter rather than
		/// SqlParameter. The caller's byte array is passed on as given.
		/// </summary>
		public DbParameter CreateVarBlobNullableDbParameter(string parameterName, byte[] parameterValue)
		{
			return DataUtil.CreateVarBlobNullableDbParameter(parameterName, parameterValue);
		}

		public DbParameter CreateVarCharDbParameter(string parameterName, string parameterValue, int size)
		{
			return DataUtil.CreateVarCharSqlParameter(parameterName, parameterValue, size);
		}

		public DbParameter CreateVarCharNullableDbParameter(string parameterName, string parameterValue, int size)
		{
			return DataUtil.CreateVarCharNullableSqlParameter(parameterName, parameterValue, size);
		}

	}
}
