/*
 * Works out how many bytes a request covers from its x-ms-range header, whose name is matched
 * case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters;
using Relativity.TransferApi.Azure.Synchronizators;

namespace Relativity.TransferApi.Azure.Cloud.Adapters
{
	internal class HttpRequestRangeAdapter : IHttpRequestRangeAdapter
	{
		/// <summary>
		/// The range end is inclusive, so one is added: a parsed range with From 0 and To 511 gives
		/// 512.
		/// </summary>
		private const int _BOUNDARIES_OFFSET = 1;

		public long Adapt(HttpRequestHeaders headers)
		{
			KeyValuePair<string, IEnumerable<string>> contentRange = headers.FirstOrDefault(x => x.Key.Equals("x-ms-range", System.StringComparison.OrdinalIgnoreCase));
			// With no range header the result is 1.
			if (contentRange.Key == null)
			{
				return _BOUNDARIES_OFFSET;
			}

			// Only the header's first value is parsed.
			RangeValues rangeValues = HttpRequestRangeParser.ParseRange(contentRange.Value.First());
			return (rangeValues.To - rangeValues.From) + _BOUNDARIES_OFFSET;
		}
	}
}
