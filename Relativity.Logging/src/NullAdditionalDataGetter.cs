/*
 * Supplies an empty sequence of additional data; LoggerOptions substitutes it when given a null
 * getter.
 */
using System.Collections.Generic;
using System.Linq;

namespace Relativity.Logging
{
    public class NullAdditionalDataGetter : IGetAdditionalData
    {
        public IEnumerable<KeyValuePair<string, object>> GetAdditionalData()
        {
            return Enumerable.Empty<KeyValuePair<string, object>>();
        }
    }
}
