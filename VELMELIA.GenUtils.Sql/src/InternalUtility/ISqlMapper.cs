/*
 * Supplies, for a given data reader, a ResultParser delegate that converts the reader into T.
 */
using System.Data.Common;

namespace VELMELIA.GenUtils.Sql.InternalUtility
{
	internal interface ISqlMapper
	{
		ResultParser<T> TryGetBinding<T>(DbDataReader reader);
	}
}
