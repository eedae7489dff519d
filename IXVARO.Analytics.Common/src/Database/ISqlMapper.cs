/*
 * Declares ResultParser, which turns a reader row into a T, and a mapper that returns one for a
 * reader.
 */
using System.Data.Common;

namespace IXVARO.Analytics.Common.Database
{
    public interface ISqlMapper
    {
        ResultParser<T> TryGetBinding<T>(DbDataReader reader);
    }

    public delegate T ResultParser<out T>(DbDataReader reader);
}
