/*
 * Checks path strings against a fixed set of forbidden characters, after percent-decoding absolute
 * http or https URIs so that escaped forbidden characters are caught too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Relativity.TransferApi.Azure.Interfaces.Validators;

namespace Relativity.TransferApi.Azure.Validators
{
	internal class AzurePathCharactersValidator : IValidationRule<string, char>
	{
		private static readonly IReadOnlyList<char> _INVALID_CHARS = new ReadOnlyCollection<char>(new List<char>(
			Enumerable.Range(0, 32).Concat(
				new[] {127, 129, 141, 143, 144, 157, 0xFDD0, 0xFDDD}).Select(x => Convert.ToChar(x))));

		public bool IsValid(string arg)
		{
			return !UnescapePath(arg).Any(x => _INVALID_CHARS.Contains(x));
		}

		public IEnumerable<char> GetErrors(string arg)
		{
			// Each offending character is reported once, in the order it first appears.
			return UnescapePath(arg).Where(x => _INVALID_CHARS.Contains(x)).Distinct();
		}

		private static string UnescapePath(string arg)
		{
			// Strings that are not absolute http or https URIs, such as local paths, are checked
			// exactly as given.
			if (!IsUri(arg))
			{
				return arg;
			}

			return WebUtility.UrlDecode(arg);
		}

		private static bool IsUri(string arg)
		{
			return Uri.TryCreate(arg, UriKind.Absolute, out Uri uri) &&
			       (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}
	}
}
