/*
 * Fetches a URL as a string, with query-string parameters passed as a name-value dictionary.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Licensing.Internet
{
    internal interface IInternetRequestGet
    {
        string GetString(string url, IDictionary<string, string> queryStringParams);
    }
}
