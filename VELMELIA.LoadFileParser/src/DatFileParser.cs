/*
 * Reads a delimited DAT load file, from a path or a stream, into a list of header names and a list
 * of typed records. Both ParseFile overloads settle the encoding, turn the input into lines and
 * pass them to DoParsing. When settings leave the encoding Undefined, FileValidator detects it.
 * DoParsing takes the first line as the field names, splits every later line to match that count
 * and types each value through ParseField. It also files keyed rows into the caller's
 * combinedRecords, and Records is replaced only after all lines are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELMELIA.LoadFileParser.DataObjects;
using VELMELIA.LoadFileParser.Interfaces;
using VELMELIA.Logging;

namespace VELMELIA.LoadFileParser;

/// <inheritdoc />
internal class DatFileParser : IDatFileParser
{
	public string ErrorMessage { get; private set; } = string.Empty;

	public DatFileParser()
	{
		FieldNames = new List<string>();
		Records = new List<IReadOnlyDictionary<string, DatFileFieldData>>();
	}

	/// <inheritdoc />
	public EncodingTypes DetectedEncodingType { get; private set; }

	/// <inheritdoc />
	public IList<string> FieldNames { get; }

	/// <inheritdoc />
	public IReadOnlyCollection<IReadOnlyDictionary<string, DatFileFieldData>> Records { get; private set; }

	/// <inheritdoc />
	public bool ParseFile(string datFilePath, Settings settings, IDictionary<string, CombinedRecordData> combinedRecords)
	{
		var encodingType = settings.DatFileEncoding;
		// When settings give no encoding, the two-argument ValidateFile also detects it; otherwise
		// only the file's existence is checked and the configured encoding is kept.
		if (!(encodingType == EncodingTypes.Undefined
			    ? FileValidator.ValidateFile(datFilePath, out encodingType)
			    : FileValidator.ValidateFile(datFilePath)))
		{
			ErrorMessage = $"Unable to validate DAT file in path '{datFilePath}'.";
			return false;
		}

		DetectedEncodingType = encodingType;
		var lines = new List<string>(File.ReadAllLines(datFilePath, encodingType.ToEncoding()));
		return DoParsing(lines, settings, combinedRecords);
	}

	/// <inheritdoc />
	public bool ParseFile(Stream datFileStream, Settings settings, IDictionary<string, CombinedRecordData> combinedRecords)
	{
		var encodingType = settings.DatFileEncoding;

		if (encodingType == EncodingTypes.Undefined)
		{
			encodingType = FileValidator.GetEncoding(datFileStream);
		}

		DetectedEncodingType = encodingType;
		List<string> lines = new();
		// Disposing the reader at the end of the method also closes the caller's stream, because
		// the reader is not told to leave it open.
		using var sr = new StreamReader(datFileStream, encodingType.ToEncoding());
		while (sr.Peek() >= 0)
		{
			lines.Add(sr.ReadLine() ?? string.Empty);
		}

		return DoParsing(lines, settings, combinedRecords);
	}

	/// <summary>
	///	Handles the actual parsing, returns true when successful.
	/// </summary>
	/// <param name="lines">The list of lines from the data file.</param>
	/// <param name="settings">VELMELIA Load File Parser settings.</param>
	/// <param name="combinedRecords">Caller's dictionary of key-to-record values.</param>
	/// <returns>TRUE when successful.</returns>
	private bool DoParsing(IEnumerable<string> lines, Settings settings, IDictionary<string, CombinedRecordData> combinedRecords)
	{
		var localRecords = new List<IReadOnlyDictionary<string, DatFileFieldData>>();
		var delimiters = settings.Delimiters;
		var isFirstRow = true;
		var parsedRows = 0;
		foreach (var line in lines)
		{
			// A positive DatFileRows caps the data rows and does not count the header, so a cap of
			// 2 reads three lines.
			if (settings.DatFileRows > 0 && parsedRows == settings.DatFileRows)
			{
				break;
			}

			var recordKey = string.Empty;
			Dictionary<string, DatFileFieldData> localRecord = new();
			var controlledQuote = $"{delimiters.Quote}{delimiters.Comma}{delimiters.Quote}";
			string[]? fields = null;
			var didRowContainQuotes = true;

			if (isFirstRow)
			{
				// Splitting on quote-comma-quote first keeps commas inside quoted values; a line
				// with neither separator becomes a single field.
				if (line.Contains(controlledQuote))
				{
					fields = line.Split(new[] { controlledQuote }, StringSplitOptions.None);
				}
				else if (line.Contains(delimiters.Comma))
				{
					fields = line.Split(new[] { delimiters.Comma }, StringSplitOptions.None);
					didRowContainQuotes = false;
				}
				else
				{
					fields = new[] { line };
				}
			}
			else
			{
				if (line.Contains(controlledQuote))
				{
					fields = line.Split(new[] { controlledQuote }, StringSplitOptions.None);
				}

				if (line.Contains(delimiters.Comma))
				{
					// A data row falls back to a plain comma split only when the quoted split did
					// not give one field per header name; if neither count matches, the whole line
					// is kept as one field.
					if ((fields?.Length ?? 0) != FieldNames.Count)
					{
						fields = line.Split(new[] { delimiters.Comma }, StringSplitOptions.None);
						didRowContainQuotes = false;
					}
				}

				if ((fields?.Length ?? 0) != FieldNames.Count)
				{
					fields = new[] { line };
				}
			}

			// The quoted split leaves quotes only on the outer ends, so with double quote and
			// comma the line "a","b" splits into "a and b" and then becomes a and b.
			if (didRowContainQuotes)
			{
				// strip quotes from first and last field
				if (!string.IsNullOrEmpty(fields![0]) && fields[0].StartsWith(delimiters.Quote))
				{
					fields[0] = fields[0][1..];
				}

				var lastIndex = fields.Length - 1;
				if (!string.IsNullOrEmpty(fields[lastIndex]) && fields[lastIndex].EndsWith(delimiters.Quote))
				{
					fields[lastIndex] = fields[lastIndex][..^1];
				}
			}

			var index = 0;
			foreach (var field in fields!)
			{
				// An empty header name is replaced with one formatted by N3, so index 2 gives
				// Field 2.000 under an English culture.
				var trimmedField = !isFirstRow || !string.IsNullOrEmpty(field) ? field : $"Field {index:N3}";
				if (!didRowContainQuotes)
				{
					if (trimmedField.StartsWith(delimiters.Quote))
					{
						trimmedField = trimmedField[1..];
					}

					if (trimmedField.EndsWith(delimiters.Quote))
					{
						trimmedField = trimmedField[..^1];
					}
				}

				trimmedField = trimmedField.Replace(delimiters.Newline, Environment.NewLine);

				if (isFirstRow)
				{
					FieldNames.Add(trimmedField);
				}
				else
				{
					// Each data row has either one field per header name or a single field, so
					// every position has a header name.
					var fieldName = FieldNames[index];
					var fieldData = trimmedField.ParseField(settings.DateFormat, settings.TimeFormat);
					fieldData.Name = fieldName;
					localRecord.Add(fieldName, fieldData);
					if (fieldName == settings.KeyDatFileField)
					{
						recordKey = trimmedField;
					}
				}

				index++;
			}

			if (isFirstRow)
			{
				isFirstRow = false;
			}
			else
			{
				parsedRows++;
				localRecords.Add(localRecord);
				// A row with a blank key still goes into Records but not into combinedRecords, and
				// a key that is already present makes Add throw for a standard dictionary.
				if (string.IsNullOrWhiteSpace(recordKey))
				{
					continue;
				}

				var combinedRecordData = new CombinedRecordData();
				combinedRecordData.AddDatFileRecordData(localRecord);
				combinedRecords.Add(recordKey, combinedRecordData);
			}
		}

		Records = localRecords;
		return true;
	}
}
