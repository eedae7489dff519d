/*
 * Maps a string to a deterministic Guid built from the first 16 of the 32 bytes of the SHA-256
 * hash of its UTF-8 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace Relativity.TransferApi.Core.Utility
{
	internal static class Hasher
	{
		public static Guid GetHash(string input)
		{
			using (var sha = SHA256.Create())
			{
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
				return new Guid(hash.Take(16).ToArray());
			}
		}
	}
}
