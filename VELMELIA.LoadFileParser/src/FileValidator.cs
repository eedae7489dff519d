using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VELMELIA.LoadFileParser;

/// <summary>
/// Handles checking input files for validity and to determine their encoding (UTF-8, ANSI, UTF-16, etc.)
/// </summary>
public static class FileValidator
{
	/// <summary>
	/// Gets the encoding type for the input <paramref name="filePath"/>.
	/// </summary>
	/// <param name="filePath">The path to the file to evaluate.</param>
	/// <returns>The encoding type.</returns>
	public static EncodingTypes GetEncoding(string filePath)
	{
		try
		{
			using var fs = File.OpenRead(filePath);
			return GetEncoding(fs);
		}
		catch (Exception ex)
		{
			Log.Error($"Error attempting to get encoding for file '{filePath}'. Returning default (UTF-8). Exception: {ex.ToLogMessage()}");
			return EncodingTypes.Utf8;
		}
	}

	/// <summary>
	/// Gets the encoding type for the input <paramref name="fileStream"/>.
	/// </summary>
	/// <param name="fileStream">The stream to evaluate.</param>
	/// <returns>The encoding type.</returns>
	public static EncodingTypes GetEncoding(Stream fileStream)
	{
		if (fileStream is null)
		{
			Log.Error("Attempting to get encoding for empty stream. Returning default (UTF-8).");
			return EncodingTypes.Utf8;
		}

		// At most the first 100 bytes are sampled, so detection only sees the start of the file.
		var fileBytes = new byte[Math.Min(100, fileStream.Length)];
		// The reader leaves the stream open so the caller can go on reading it.
		using var br = new BinaryReader(fileStream, Encoding.UTF8, true);
		fileBytes = br.ReadBytes(fileBytes.Length);

		#region RESET THE READ POINTER

		fileStream.Seek(0, SeekOrigin.Begin);

		#endregion

		return GetEncoding(fileBytes);
	}

	/// <summary>
	/// Translates the published <see cref="Encoding"/> property to the corresponding <see cref="EncodingTypes"/> value.
	/// </summary>
	/// <param name="encoding">The <see cref="Encoding"/> property to translate.</param>
	/// <param name="hasBom">True when <paramref name="encoding"/> contains an encoded preamble.</param>
	/// <returns>The <see cref="EncodingTypes"/> result.</returns>
	public static EncodingTypes GetEncodingType(Encoding encoding, bool hasBom)
	{
		// Code page 1252 is only available after the code pages provider is registered, as
		// GetEncoding(byte list) does.
		if (encoding.Equals(Encoding.GetEncoding(1252)))
		{
			return EncodingTypes.Ansi;
		}

		if (encoding.Equals(Encoding.UTF8))
		{
			return hasBom
				? EncodingTypes.Utf8WithBom
				: EncodingTypes.Utf8;
		}

		// Any encoding other than 1252, UTF-8 or UTF-16 little endian maps to Undefined.
		return encoding.Equals(Encoding.Unicode)
			? EncodingTypes.Utf16
			: EncodingTypes.Undefined;
	}

	/// <summary>
	/// Translates the specified <paramref name="encodingType"/> into its corresponding <see cref="Encoding"/> value.
	/// </summary>
	/// <param name="encodingType">The <see cref="EncodingTypes"/> value to evaluate.</param>
	/// <returns>The corresponding <see cref="Encoding"/> instance.</returns>
	public static Encoding ToEncoding(this EncodingTypes encodingType)
	{
		return encodingType switch
		{
			EncodingTypes.Ansi => Encoding.GetEncoding(1252),
			EncodingTypes.Utf8 => new UTF8Encoding(),
			EncodingTypes.Utf8WithBom => new UTF8Encoding(true),
			EncodingTypes.Utf16 => Encoding.Unicode,
			_ => new UTF8Encoding()
		};
	}

	/// <summary>
	/// Validates the input file <paramref name="filePath"/>.
	/// </summary>
	/// <param name="filePath">The path to the file to evaluate.</param>
	/// <returns>True when <paramref name="filePath"/> exists.</returns>
	public static bool ValidateFile(string filePath)
	{
		Log.Info($"Attempting to validate input file '{filePath}'");
		if (!File.Exists(filePath))
		{
			Log.Error($"File does not exist.");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Validates the input file <paramref name="filePath"/>.
	/// </summary>
	/// <param name="filePath">The path to the file to evaluate.</param>
	/// <param name="encodingType">The encoding as determined by the extension run.</param>
	/// <returns>True when <paramref name="filePath"/> exists.</returns>
	public static bool ValidateFile(string filePath, out EncodingTypes encodingType)
	{
		encodingType = EncodingTypes.Undefined;
		Log.Info($"Attempting to validate input file '{filePath}'");
		if (!File.Exists(filePath))
		{
			Log.Error($"File does not exist.");
			return false;
		}

		encodingType = GetEncoding(filePath);
		return true;
	}

	/// <summary>
	/// Gleans the encoding format from the input <paramref name="testBytes"/>.
	/// </summary>
	/// <param name="testBytes">The byte array to inspect.</param>
	/// <returns>The <see cref="EncodingTypes"/> value as detected.</returns>
	private static EncodingTypes GetAnsiOrUtf8(IReadOnlyList<byte> testBytes)
	{
		// First, check for normal ASCII characters. If we find only Chr(0) to Chr(127), we can conclude the file is ASCII.
		if (!testBytes.Any(b => b > 0x7f))
		{
			return EncodingTypes.Ansi;
		}

		// If we reach this point, there are extended ASCII characters in the file. The 128 - 255 range.
		// This means either ANSI or UTF-8 encoding.

		// We now test the characters to see if they fall in the normal UTF-8 ranges. If the fall within UTF-8 ranges, we're good.

		// We need to keep track of how far into the file we've read and have it end in an UTF-8 code block,
		// and not stop short with a partial code block.
		var testIndex = 0;

		var isUtf8 = true;
		while (true)
		{
			// UTF-8 multi-byte code range: lead byte 192 and above followed by 128 - 191
			var b = testBytes[testIndex];
			if (b >= 0xc0)
			{
				// A lead byte in the last sampled position may be a sequence cut off by the
				// 100-byte sample, so the sample counts as UTF-8.
				if (testIndex == testBytes.Count - 1)
				{
					break;
				}
				if (!IsContinuationByte(testBytes[testIndex + 1]))
				{
					isUtf8 = false;
					break;
				}
				// UTF-8 2 byte code range: lead byte 192 - 223
				if (b <= 0xdf)
				{
					testIndex += 2;
					// The loop also stops when one byte or fewer remain after a full sequence, so
					// a lone trailing byte is not checked.
					if (testIndex >= testBytes.Count - 1)
					{
						break;
					}
				}
				// UTF-8 3 byte code range
				else
				{
					// Byte one is between 224 - 239,
					// Range = 224 - 239 followed by 2 bytes 128 - 191
					if (testIndex == testBytes.Count - 2)
					{
						break;
					}

					if (!IsContinuationByte(testBytes[testIndex + 2]))
					{
						isUtf8 = false;
						break;
					}

					if (b <= 0xef)
					{
						testIndex += 3;
						// Longer sequences stop early the same way, ending the scan before a
						// sequence the sample may have cut off.
						if (testIndex >= testBytes.Count - 2)
						{
							break;
						}
					}
					// UTF-8 4 byte code range
					else
					{
						// Byte one is 240 and above,
						// followed by 3 bytes 128 - 191
						if (testIndex == testBytes.Count - 3)
						{
							break;
						}

						if (!IsContinuationByte(testBytes[testIndex + 3]))
						{
							isUtf8 = false;
							break;
						}
						testIndex += 4;
						if (testIndex >= testBytes.Count - 3)
						{
							break;
						}
					}
				}
			}
			// Single byte below 192 (0xc0)
			else
			{
				// Bytes 0x80 to 0xBF that are not after a lead byte cannot start a UTF-8 sequence,
				// so they are treated as invalid.
				if (IsContinuationByte(b))
				{
					isUtf8 = false;
					break;
				}
				testIndex++;
				if (testIndex >= testBytes.Count)
				{
					break;
				}
			}
		}

		return isUtf8
			? EncodingTypes.Utf8
			: EncodingTypes.Ansi;
	}

	/// <summary>
	/// Determines what type of <see cref="EncodingTypes"/> format is used in the given byte array.
	/// </summary>
	/// <param name="testBytes">The byte array to inspect.</param>
	/// <returns>The encoding type as detected.</returns>
	private static EncodingTypes GetEncoding(IReadOnlyList<byte> testBytes)
	{
		// Registering the provider more than once is allowed, so it is done on every call.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		EncodingTypes result;
		try
		{
			// Indexing past the end of a short sample, such as an empty file, throws and falls
			// back to UTF-8 in the catch.
			result = testBytes[0] switch
			{
				#region CHECK FOR UTF-8

				0x2b when testBytes[1] == 0x2f && testBytes[2] == 0x76 => EncodingTypes.Undefined, // UTF-7        (+/v8)
				0xef when testBytes[1] == 0xbb && testBytes[2] == 0xbf => EncodingTypes.Utf8WithBom, //UTF-8 (with Preamble)
				                                                                                     // in-case (UTF-8 w/o Preamble) the code would leave it up to GetAnsiOrUtf8 below

				#endregion

				#region CHECK FOR UTF-16 (UNICODE)

				0xfe when testBytes[1] == 0xff => EncodingTypes.Undefined, // UTF-16 (Big Endian)
				0xff when testBytes[1] == 0xfe && testBytes[2] == 0x00 && testBytes[3] == 0x00 => EncodingTypes.Undefined, // UTF-32LE
				0xff when testBytes[1] == 0xfe => EncodingTypes.Utf16, //UTF-16LE

				#endregion

				_ => GetAnsiOrUtf8(testBytes)
			};
		}
		catch (Exception ex)
		{
			Log.Error($"Error attempting to get encoding for file. Returning default (UTF-8). Exception: {ex.ToLogMessage()}");
			result = EncodingTypes.Utf8;
		}

		Log.Info($"Encoding detected is {result.GetDescription()}.");
		return result;
	}

	/// <summary>
	/// Determines if the input <paramref name="b"/> is a valid UTF-8 value.
	/// </summary>
	/// <param name="b">The value to determine.</param>
	/// <returns>True when value is a valid UTF-8 value.</returns>
	private static bool IsContinuationByte(byte b)
	{
		return b >= 0x80 && b <= 0xbf;
	}
}
