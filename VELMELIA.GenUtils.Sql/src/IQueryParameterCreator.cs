using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Provides a reusable interface definition for the methods used to create parameters
	/// that are passed into queries so that they are prepared and utilized within the
	/// context of the query execution.
	/// </summary>
	public interface IQueryParameterCreator
	{
		/// <summary>
		/// Create a Bool parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateBoolDbParameter(string parameterName, bool parameterValue);

		/// <summary>
		/// Create a nullable Bool parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateBoolNullableDbParameter(string parameterName, bool? parameterValue);

		/// <summary>
		/// Create a Byte parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateByteDbParameter(string parameterName, byte parameterValue);

		/// <summary>
		/// Create a nullable Byte parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateByteNullableDbParameter(string parameterName, byte? parameterValue);

		/// <summary>
		/// Create a Date parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDateTimeDbParameter(string parameterName, DateTime parameterValue);

		/// <summary>
		/// Create a nullable Date parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDateTimeNullableDbParameter(string parameterName, DateTime? parameterValue);

		/// <summary>
		/// Create a database parameter with the provided parameters
		/// </summary>
		/// <typeparam name="T">The ADO.NET database type</typeparam>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="dbType">The target type for the parameter</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDbParameter<T>(string parameterName, object parameterValue, T dbType)
			where T : struct, Enum;

		/// <summary>
		/// Create a database parameter with the provided parameters
		/// </summary>
		/// <typeparam name="T">The ADO.NET database type</typeparam>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="dbType">The target type for the parameter</param>
		/// <param name="size">the size of the parameter</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDbParameter<T>(string parameterName, object parameterValue, T dbType, int size)
			where T : struct, Enum;

		/// <summary>
		/// Create a Decimal parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDecimalDbParameter(string parameterName, decimal parameterValue);

		/// <summary>
		/// Create a nullable Decimal parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDecimalNullableDbParameter(string parameterName, decimal? parameterValue);

		/// <summary>
		/// Create a Double parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDoubleDbParameter(string parameterName, double parameterValue);

		/// <summary>
		/// Create a nullable Double parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateDoubleNullableDbParameter(string parameterName, double? parameterValue);

		/// <summary>
		/// Create a Float parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateFloatDbParameter(string parameterName, float parameterValue);

		/// <summary>
		/// Create a nullable Float parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateFloatNullableDbParameter(string parameterName, float? parameterValue);

		/// <summary>
		/// Create a GUID parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateGuidDbParameter(string parameterName, Guid parameterValue);

		/// <summary>
		/// Create a parameter for a set of values where the type of each value is a GUID
		/// </summary>
		/// <param name="paramName">The name of the param</param>
		/// <param name="listValues">The values for the param, if null or no values then null is passed for the param</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateGuidListParameter(string paramName, IEnumerable<Guid> listValues);

		/// <summary>
		/// Create a nullable GUID parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateGuidNullableDbParameter(string parameterName, Guid? parameterValue);

		/// <summary>
		/// Create a Int parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateIntDbParameter(string parameterName, int parameterValue);

		/// <summary>
		/// Create a parameter for a set of values where the type of each value is an Int
		/// </summary>
		/// <param name="paramName">The name of the param</param>
		/// <param name="listValues">The values for the param, if null or no values then null is passed for the param</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateIntListParameter(string paramName, IEnumerable<int> listValues);

		/// <summary>
		/// Create a nullable Int parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateIntNullableDbParameter(string parameterName, int? parameterValue);

		/// <summary>
		/// Create a Long parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateLongDbParameter(string parameterName, long parameterValue);

		/// <summary>
		/// Create a nullable Long parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateLongNullableDbParameter(string parameterName, long? parameterValue);

		/// <summary>
		/// Create a NVarChar parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="size">How long is the field</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateNVarCharDbParameter(string parameterName, string parameterValue, int size);

		/// <summary>
		/// Create a nullable NVarChar parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="size">How long is the field</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateNVarCharNullableDbParameter(string parameterName, string parameterValue, int size);

		/// <summary>
		/// Create a Short parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateShortDbParameter(string parameterName, short parameterValue);

		/// <summary>
		/// Create a nullable Short parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateShortNullableDbParameter(string parameterName, short? parameterValue);

		/// <summary>
		/// Create a String parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateStringDbParameter(string parameterName, string parameterValue);

		/// <summary>
		/// Create a parameter for a set of values where the type of each value is a String
		/// </summary>
		/// <param name="paramName">The name of the param</param>
		/// <param name="listValues">The values for the param, if null or no values then null is passed for the param</param>
		/// <param name="maxLength">How many characters are permitted (per item), used to validate the string. </param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateStringListParameter(
			string paramName, IEnumerable<string> listValues, int maxLength = 4000);

		/// <summary>
		/// Create a nullable String parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateStringNullableDbParameter(string parameterName, string parameterValue);

		/// <summary>
		/// Create a parameter for a set of values where the type of each value is of a generic type T
		/// and the parameter is specifically meant to be used for a table valued parameter query
		/// </summary>
		/// <typeparam name="T">What is the term of each element in the list</typeparam>
		/// <param name="paramName">The name of the param</param>
		/// <param name="tableColumnName">The name of the column to populate in the table, expected to be one column form the underlying valued type</param>
		/// <param name="tableTypeName">The table type we will use in the query for passing around values into the stored procedure</param>
		/// <param name="listValues">The values for the param, if null or no values then null is passed for the param</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateTableValuedQueryListParameter<T>(
			string paramName, string tableColumnName, string tableTypeName, IEnumerable<T> listValues);

		/// <summary>
		/// Create a parameter for a table value query.
		/// <remarks>
		/// <strong>
		/// This query needs to be created to match the type name in the database as well as the schema that the type
		/// resides in. Otherwise the query will always fail.
		/// </strong>
		/// </remarks>
		/// </summary>
		/// <param name="paramName">The name of the parameter</param>
		/// <param name="tableTypeName">The name of the table type to use</param>
		/// <param name="valuesToUse">The data table that contains the data to usei</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateTableValuedQueryParameter(
			string paramName, string tableTypeName, DataTable valuesToUse);

		/// <summary>
		/// Create a Blob parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateVarBlobDbParameter(string parameterName, byte[] parameterValue);

		/// <summary>
		/// Create a nullable blob parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateVarBlobNullableDbParameter(string parameterName, byte[] parameterValue);

		/// <summary>
		/// Create a var Char parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="size">How long is the field</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateVarCharDbParameter(string parameterName, string parameterValue, int size);

		/// <summary>
		/// Create a nullable VarChar parameter from the provided values
		/// </summary>
		/// <param name="parameterName">The name of the param</param>
		/// <param name="parameterValue">The value to use</param>
		/// <param name="size">How long is the field</param>
		/// <returns>The constructed parameter</returns>
		DbParameter CreateVarCharNullableDbParameter(string parameterName, string parameterValue, int size);
	}
}
