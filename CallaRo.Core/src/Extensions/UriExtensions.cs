using System;
using System.Linq;

namespace CallaRo.Core.Extensions
{
	internal static class UriExtensions
	{
		public static Uri AppendSegments(this Uri uri, params string[] segments)
			=> new(string.Join("/", new[] {uri.AbsoluteUri.TrimEnd('/')}.Concat(segments.Select(s => s.Trim('/')))));
	}
}
