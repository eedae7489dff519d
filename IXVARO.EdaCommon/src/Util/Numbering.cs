namespace IXVARO.EdaCommon.Util;

using System.Linq;
using System.Numerics;

/// <summary>
/// Increments document numbers by changing only the trailing run of digits or letters and keeping
/// everything before it.
/// </summary>
public static class Numbering
{
	// This gets defaulted to true since we've moved it into shared library for EDA and IXVARO startup.
	// For IXVARO, we'll read this from license file and override this value at program startup.
	// EDA is IXVARO only, so will always be true.
	static Numbering()
	{
		IsAlphaNumericNumberingEnabled = true;
	}

	public static bool IsAlphaNumericNumberingEnabled
	{
		get;
		set;
	}

	public static string Increment(string input)
	{
		// Null, empty or whitespace input starts numbering at "1".
		if (string.IsNullOrWhiteSpace(input))
		{
			return "1";
		}

		// Find the start of the alphanumeric sequence.
		int sepIdx = FindSeparator(input) + 1;

		string numberToIncrement = string.Empty;
		string prefix = string.Empty;

		// If the entire string is alphanumeric, don't start with 0.
		if (sepIdx < input.Length)
		{
			// Increment the individual alphanumeric part.
			numberToIncrement = input.Substring(sepIdx);
			prefix = input.Substring(0, sepIdx);
		}
		else
		{
			numberToIncrement = input;
		}

		string newNumber = string.Empty;

		// The part is never empty here. Example: "ABC123" splits into prefix "ABC" and "123",
		// giving "ABC124".
		char last = numberToIncrement.Last();
		if (char.IsDigit(last))
		{
			newNumber = IncrementNumeric(numberToIncrement);
		}
		else if (char.IsLetter(last) && IsAlphaNumericNumberingEnabled)
		{
			newNumber = IncrementAlpha(numberToIncrement);
		}
		else
		{
			// Fallback when the last character is a symbol, or a letter with alphanumeric
			// numbering off. Example: "ABC-" gives "ABC-1", and "ABC" with the flag off gives
			// "ABC1".
			newNumber = numberToIncrement + "1";
		}

		return prefix + newNumber;
	}

	public static string AddAttachNumbering(string parentNumber, int attachOffset, int attachTotal)
	{
		// Prepend zeroes to each number so that they all have the same number of digits.
		int numberOfDigits = attachTotal.ToString().Length;

		// Both numbers are padded to the width of the total. Example: ("DOC001", 3, 12) gives
		// "DOC001[03-12]".
		return $"{parentNumber}[{attachOffset.ToString().PadLeft(numberOfDigits, '0')}-{attachTotal.ToString().PadLeft(numberOfDigits, '0')}]";
	}

	private static string IncrementNumeric(string input)
	{
		BigInteger value = BigInteger.Parse(input);
		BigInteger newValue = value + 1;

		// Padding keeps the original width, so "0099" gives "0100". Once the width is exceeded the
		// number grows, so "999" gives "1000".
		return newValue.ToString().PadLeft(input.Length, '0');
	}

	private static string IncrementAlpha(string input)
	{
		char[] beforeArr = input.ToArray();

		// Important Note: As we start to increment from the left, we will initialize any characters behind the current one to the base repeating pattern 'zZ' or 'aA'.
		// This "wipes the slate" free of any intermediary states created prior to the point of carry over.
		// This algorithm will produce a different result than Excel's increment which is appending 'aA' or 'AA'. Excel also does not
		// do an in place remapping but a many to many mapping which means letters can repeat.

		string output = string.Empty;
		for (int i = beforeArr.Length - 1; i >= 0; i--)
		{
			// 'z' and 'Z' are the top of the cycle. The rightmost character below them is bumped.
			// Example: "az" gives "ba".
			bool ringBufferRollover = (beforeArr[i] == 'z' || beforeArr[i] == 'Z');
			if (ringBufferRollover == false)
			{
				beforeArr[i]++;

				for (int afterIdx = i + 1; afterIdx < beforeArr.Length; ++afterIdx)
				{
					// Characters to the right restart at 'a' or 'A', keeping each one's case.
					beforeArr[afterIdx] = char.IsLower(beforeArr[afterIdx]) ? 'a' : 'A';
				}

				output = new string(beforeArr);
				break;
			}
		}

		// Note that the only way to arrive at this if statement is if there is a string of nothing but z's or Z's,
		// our ring buffer base. The only way to increment at this point, is to cause all characters the leftmost
		// to reset to the first letter in the ring buffer and then append the next letter or repeat pattern.
		if (string.IsNullOrEmpty(output))
		{
			for (int afterIdx = 0; afterIdx < beforeArr.Length; ++afterIdx)
			{
				beforeArr[afterIdx] = char.IsLower(beforeArr[afterIdx]) ? 'a' : 'A';
			}

			output = new string(beforeArr);

			// The case of the appended letter follows the last character. Example: "zz" gives
			// "aaa", and "ZZ" gives "AAA".
			if (input.Last() == 'z')
			{
				output += "a";
			}
			else
			{
				output += "A";
			}
		}

		return output;
	}

	private static int FindSeparator(string input)
	{
		// The separator is the last group of non-alphanumeric characters. Or if there is no
		// separator, then the separator is a letter change from the immediately preceding character.

		char[] chars = input.ToArray();
		// With no boundary this stays at Length, and the caller's +1 then selects the whole input.
		int sepIdx = chars.Length;
		char lastChar = '\0';

		// Iterate over the characters in right to left order, stopping when we find a separator.
		for (int i = chars.Length - 1; i >= 0; i--)
		{
			char curChar = chars[i];

			if (char.IsLetterOrDigit(curChar) == false)
			{
				sepIdx = i;
				break;
			}

			if (i < chars.Length - 1)
			{
				// A letter/non-letter boundary returns the index of its left character, so the
				// split falls just after it.
				if ((char.IsLetter(lastChar) && !char.IsLetter(curChar)) ||
					(!char.IsLetter(lastChar) && char.IsLetter(curChar)))
				{
					sepIdx = i;
					break;
				}
			}

			lastChar = curChar;
		}

		return sepIdx;
	}
}
