using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Azure.Policies
{
	/// <summary>
	/// Excludes any source item whose path is not in the requested file set.
	/// </summary>
	internal class ExcludeOutsideOfRangePolicy : IFileExclusionPolicy
	{
		private readonly IDictionary<int, IFile> _dictionary;
		private readonly HashSet<string> _paths;

		public ExcludeOutsideOfRangePolicy(
			IEnumerable<IFile> filesToTransfer)
		{
			// The keys are 32-bit hashes of the paths, not the paths themselves. Files sharing a
			// key keep the first one, and the exact paths are kept separately for the lookup.
			var files = filesToTransfer.ToList();
			_paths = new HashSet<string>(files.Select(file => file.AbsolutePath), StringComparer.Ordinal);
			_dictionary = new ConcurrentDictionary<int, IFile>(
				files.GroupBy(file => GetDeterministicHashCode(file.AbsolutePath)).ToDictionary(group => group.Key, group => group.First()));
		}

		public Task<bool> ShouldExcludeAsync(IReadOnlyReference sourceItemReference)
		{
			var key = GetDeterministicHashCode(sourceItemReference.AbsolutePath);

			// Exclude file when we cannot find it to be transferred
			return Task.FromResult(!_dictionary.ContainsKey(key) || !_paths.Contains(sourceItemReference.AbsolutePath));
		}

		/// <summary>
		/// This hash does not change between processes, unlike string.GetHashCode. It hashes even
		/// and odd characters separately and stops at the first null character.
		/// </summary>
		private static int GetDeterministicHashCode(string str)
		{
			unchecked
			{
				int hash1 = 5381;
				int hash2 = hash1;

				for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
				{
					hash1 = ((hash1 << 5) + hash1) ^ str[i];
					if (i == str.Length - 1 || str[i + 1] == '\0')
					{
						break;
					}

					hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
				}

				return hash1 + (hash2 * 1566083941);
			}
		}
	}
}
