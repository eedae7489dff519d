using System.Data.Common;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// The output type of a query
	/// </summary>
	/// <typeparam name="T">What is the expected output of the result of executing a query on the provided datareader</typeparam>
	/// <param name="reader">The reader to translate into type T</param>
	/// <returns>The type mapped to T</returns>
	public delegate T ResultParser<out T>(DbDataReader reader);
}
