/*
 * Describes how to read a delimited data source: its location, line ending, type, header and start
 * line, delimiter characters, culture and text encoding.
 */
using System;

namespace Relativity.Import.V1.Models.Sources
{
	[Serializable]
	public class DataSourceSettings
	{
		public string Path { get; set; }
		public string AbsoluteLocalFolderPath { get; set; }
		public DataSourceEndOfLine EndOfLine { get; set; }
		public DataSourceType Type { get; set; }
		public bool FirstLineContainsColumnNames { get; set; }
		public int StartLine { get; set; }
		public char ColumnDelimiter { get; set; }
		public char QuoteDelimiter { get; set; }
		public char NewLineDelimiter { get; set; }
		public char MultiValueDelimiter { get; set; }
		public char NestedValueDelimiter { get; set; }
		public string CultureInfo { get; set; }
		/// <summary>
		/// This defaults to the UTF-8 header name, "utf-8", so an unset encoding still names a
		/// concrete one.
		/// </summary>
		public string Encoding { get; set; } = global::System.Text.Encoding.UTF8.HeaderName;
	}
}
