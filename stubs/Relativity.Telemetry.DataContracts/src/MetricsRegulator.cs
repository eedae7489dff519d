// Stand-in for the telemetry data contracts: the white list of bucket patterns ('*' and '?'
// wildcards, case-insensitive) that decides which metrics are kept, with the answers for buckets
// already seen cached in three lists.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Relativity.Services.DataContracts.DTOs.MetricsCollection
{
	public class MetricsRegulator
	{
		public MetricsRegulator() : this(new List<string>())
		{
		}

		public MetricsRegulator(List<string> patterns)
		{
			Patterns = patterns ?? new List<string>();
		}

		public List<string> Patterns { get; set; }

		/// <summary>Buckets that are always kept, whatever the patterns say.</summary>
		public ConcurrentDictionary<string, bool> MatchedAlwaysWhiteList { get; set; } = new ConcurrentDictionary<string, bool>();

		/// <summary>Buckets seen before that matched a pattern.</summary>
		public ConcurrentDictionary<string, bool> MatchedWhiteList { get; set; } = new ConcurrentDictionary<string, bool>();

		/// <summary>Buckets seen before that matched no pattern.</summary>
		public ConcurrentDictionary<string, bool> MatchedNotAlwaysWhitelistAndNotWhitelist { get; set; } = new ConcurrentDictionary<string, bool>();

		public bool IsWhiteListed(string bucket)
		{
			if (bucket == null)
			{
				return false;
			}

			if (MatchedAlwaysWhiteList.ContainsKey(bucket) || MatchedWhiteList.ContainsKey(bucket))
			{
				return true;
			}

			if (MatchedNotAlwaysWhitelistAndNotWhitelist.ContainsKey(bucket))
			{
				return false;
			}

			if (Patterns.Any(pattern => Matches(pattern, bucket)))
			{
				MatchedWhiteList[bucket] = true;
				return true;
			}

			MatchedNotAlwaysWhitelistAndNotWhitelist[bucket] = true;
			return false;
		}

		private static bool Matches(string pattern, string bucket)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return false;
			}

			var expression = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return Regex.IsMatch(bucket, expression, RegexOptions.IgnoreCase);
		}
	}
}
