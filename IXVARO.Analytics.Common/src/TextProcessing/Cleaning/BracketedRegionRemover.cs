using System;
using System.Collections.Generic;
using System.Linq;


namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	/// <summary>
	/// Removes each bracketed region together with its brackets, including nested regions of any
	/// bracket type.
	/// </summary>
	public class BracketedRegionRemover : ITextCleaner
	{
		private readonly IList<char> _openBrackets;
		private readonly IList<char> _closeBrackets;


		/// <summary>
		/// Creates an instance of a <see cref="BracketedRegionRemover"/>.
		/// </summary>
		/// <param name="brackets">Pairs of open and close brackets. Any regions that start with one of the open brackets will be removed up to the matching close bracket.</param>
		public BracketedRegionRemover(IEnumerable<Tuple<char, char>> brackets)
		{
			if (brackets == null)
			{
				throw new ArgumentNullException(nameof(brackets));
			}

			// Materialised once so the two projections below read the same sequence and pair up by
			// index.
			brackets = brackets.ToList();

			_openBrackets = brackets.Select(x => x.Item1).ToArray();
			_closeBrackets = brackets.Select(x => x.Item2).ToArray();
		}


		public string Clean(string text)
		{
			return new string(RemoveBrackets(text.GetEnumerator()).ToArray());
		}

		/// <summary>
		/// Shares one enumerator with ConsumeBracketRun, so characters consumed inside a region are
		/// never yielded.
		/// </summary>
		private IEnumerable<char> RemoveBrackets(IEnumerator<char> stream)
		{
			while (stream.MoveNext())
			{
				var c = stream.Current;
				var bracketIndex = _openBrackets.IndexOf(c);

				if (bracketIndex < 0)
				{
					yield return c;
					continue;
				}

				// With a duplicated open bracket, IndexOf finds the first pair, so its close
				// bracket wins.
				var closeBracket = _closeBrackets[bracketIndex];
				ConsumeBracketRun(stream, closeBracket);
			}
		}

		/// <summary>
		/// An unclosed region runs to the end of the text and removes everything after the open
		/// bracket. A nested region must close before the outer close bracket counts: "a(b[c)d]e)f"
		/// gives "af".
		/// </summary>
		private void ConsumeBracketRun(IEnumerator<char> stream, char expectedEnding)
		{
			while (stream.MoveNext())
			{
				var c = stream.Current;

				if (c == expectedEnding)
				{
					return;
				}

				var nestedBracketIndex = _openBrackets.IndexOf(c);

				if (nestedBracketIndex < 0)
				{
					continue;
				}

				var nestedCloseBracket = _closeBrackets[nestedBracketIndex];
				ConsumeBracketRun(stream, nestedCloseBracket);
			}
		}
	}
}
