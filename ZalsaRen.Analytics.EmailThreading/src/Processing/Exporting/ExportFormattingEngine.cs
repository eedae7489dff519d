/*
 * Turns export records into delimited text lines written to a single output file. The constructor
 * copies an ExportFormat and replaces null strings with empty ones. The file is created, replacing
 * any existing file, only on the first write. Each record is mapped into a dictionary keyed by
 * ExportFields; GenerateExportLine then walks FieldOrder, keeps only fields whose flag is set in
 * SelectedFields, wraps each value in QuoteDelimiter and joins the values with CommaDelimiter.
 * InitializeExport sends HeaderDictionary down the same path, so calling it before any record puts
 * matching column names on the first line.
 */
using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Objects;
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
	public class ExportFormattingEngine : IExportFormattingEngine, IDisposable
	{
		private readonly string _outputPath;
		private readonly string _quoteDelimiter;
		private readonly string _commaDelimiter;
		private readonly string _valueSeparator;
		private readonly string _threadIdFormat;
		private readonly string _messageIdFormat;
		private readonly ExportFields _selectedFields;
		private StreamWriter _outputFile;
		private bool _isDisposed;

		public ExportFields SelectedFields
		{
			get { return _selectedFields; }
		}

		public string ValueSeparator
		{
			get { return _valueSeparator; }
		}

		public string CommaDelimiter
		{
			get { return _commaDelimiter; }
		}

		public string QuoteDelimiter
		{
			get { return _quoteDelimiter; }
		}

		public string MessageIdFormat
		{
			get { return _messageIdFormat; }
		}

		public string ThreadIdFormat
		{
			get { return _threadIdFormat; }
		}

		/// <summary>
		/// Sets the column order for every line. GetSelectedFields indexes the row dictionary by
		/// each entry, so a field added here must also be a key in HeaderDictionary and
		/// FormatFields, or a KeyNotFoundException follows.
		/// </summary>
		private static readonly ExportFields[] FieldOrder =
		{
			ExportFields.DocId, ExportFields.IsMessage, ExportFields.MessageId, ExportFields.ThreadId,
			ExportFields.ThreadSize, ExportFields.ThreadSort, ExportFields.ThreadIndex, ExportFields.ThreadModifiedDateTime,
			ExportFields.ThreadModifiedDate, ExportFields.ThreadModifiedTime, ExportFields.ParentId, ExportFields.Inclusive, ExportFields.InclusiveReason,
			ExportFields.SentDateTime, ExportFields.SentDate, ExportFields.SentTime, ExportFields.From,
			ExportFields.To, ExportFields.Cc, ExportFields.Bcc, ExportFields.Subject, 
			ExportFields.Attachments, ExportFields.Conversants, ExportFields.LoadName
		};

		/// <summary>
		/// Header text for each field. It is written as an ordinary row, so it is filtered, ordered
		/// and quoted exactly like the data rows.
		/// </summary>
		private static readonly Dictionary<ExportFields, string> HeaderDictionary = new Dictionary<ExportFields, string>
		{
			{ExportFields.DocId, "DocID"},
			{ExportFields.IsMessage, "ET_IsMessage"},
			{ExportFields.MessageId, "ET_MessageID"},
			{ExportFields.ThreadId, "ET_ThreadID"},
			{ExportFields.ThreadSize, "ET_ThreadSize"},
			{ExportFields.ThreadSort, "ET_ThreadSort"},
			{ExportFields.ThreadIndex, "ET_ThreadIndex"},
			{ExportFields.ThreadModifiedDateTime, "ET_ThreadModified"},
			{ExportFields.ThreadModifiedDate, "ET_ThreadModifiedDate"},
			{ExportFields.ThreadModifiedTime, "ET_ThreadModifiedTime"},
			{ExportFields.ParentId, "ET_ParentId"},
			{ExportFields.Inclusive, "ET_Inclusive"},
			{ExportFields.InclusiveReason, "ET_InclusiveReason"},
			{ExportFields.SentDateTime, "ET_Sent"},
			{ExportFields.SentDate, "ET_SentDate"},
			{ExportFields.SentTime, "ET_SentTime"},
			{ExportFields.From, "ET_From"},
			{ExportFields.To, "ET_To"},
			{ExportFields.Cc, "ET_CC"},
			{ExportFields.Bcc, "ET_BCC"},
			{ExportFields.Subject, "ET_Subject"},
			{ExportFields.Attachments, "ET_Attachments"},
			{ExportFields.Conversants, "ET_Conversants"},
			{ExportFields.LoadName, "ET_LoadName"}
		};

		/// <summary>
		/// Can be called more than once. Afterwards WriteRecord(ExportRecord) throws
		/// ObjectDisposedException through CheckDisposed.
		/// </summary>
		public void Dispose()
		{
			if (_outputFile != null)
				_outputFile.Dispose();

			_outputFile = null;
			_isDisposed = true;
		}

		private StreamWriter OutputFile
		{
			// Creates the file on first access. File.CreateText truncates any file already at that
			// path.
			get { return _outputFile ?? (_outputFile = File.CreateText(_outputPath)); }
		}

		public ExportFormattingEngine(ExportFormat format, string outputPath)
		{
			if (outputPath == null)
				throw new ArgumentNullException("outputPath");

			// Nulls become empty strings here so later concatenation and joins need no null
			// checks. An empty ThreadIdFormat or MessageIdFormat makes string.Format return an
			// empty string, so those ids then print blank.
			_quoteDelimiter = format.QuoteDelimiter ?? string.Empty;
			_commaDelimiter = format.CommaDelimiter ?? string.Empty;
			_valueSeparator = format.ValueSeparator ?? string.Empty;
			_threadIdFormat = format.ThreadIdFormat ?? string.Empty;
			_messageIdFormat = format.MessageIdFormat ?? string.Empty;
			_selectedFields = format.SelectedFields;
			_outputPath = outputPath;
		}

		private void CheckDisposed()
		{
			if (_isDisposed)
				throw new ObjectDisposedException("ExportFormattingEngine");
		}

		public void InitializeExport()
		{
			WriteRecord(HeaderDictionary);
		}

		public void WriteRecord(ExportRecord record)
		{
			CheckDisposed();
			var output = FormatFields(record);

			WriteRecord(output);
		}

		private Dictionary<ExportFields, string> FormatFields(ExportRecord record)
		{
			// Builds a value for every field whether or not it is selected; GetSelectedFields
			// picks the columns later. The '/' and "tt" in the date patterns take the current
			// culture's date separator and AM/PM designator.
			var output = new Dictionary<ExportFields, string>
			{
				{ExportFields.DocId, record.DocId},
				{ExportFields.IsMessage, FormatBoolean(record.IsMessage)},
				{ExportFields.MessageId, FormatMessageId(record.MessageId)},
				{ExportFields.ThreadId, FormatThreadId(record.ThreadId)},
				{ExportFields.ThreadSize, FormatNumber(record.ThreadSize)},
				{ExportFields.ThreadSort, record.ThreadSort.ToString()}, 
				{ExportFields.ThreadIndex, FormatThreadIndex(record.ThreadIndex)},
				{ExportFields.ThreadModifiedDateTime, FormatDateTime(record.ThreadModificationDate, "MM/dd/yyyy hh:mm:ss tt")},
				{ExportFields.ThreadModifiedDate, FormatDate(record.ThreadModificationDate)},
				{ExportFields.ThreadModifiedTime, FormatTime(record.ThreadModificationDate)},
				{ExportFields.ParentId, record.ParentId},
				{ExportFields.Inclusive, FormatBoolean(record.Inclusive)},
				{ExportFields.InclusiveReason, record.InclusiveReason},
				{ExportFields.SentDateTime, FormatDateTime(record.Sent, "MM/dd/yyyy hh:mm:ss tt")},
				{ExportFields.SentDate, FormatDate(record.Sent)},
				{ExportFields.SentTime, FormatTime(record.Sent)},
				{ExportFields.From, FormatNameSet(record.From)},
				{ExportFields.To, FormatNameSetList(record.To)},
				{ExportFields.Cc, FormatNameSetList(record.Cc)},
				{ExportFields.Bcc, FormatNameSetList(record.Bcc)},
				{ExportFields.Subject, record.Subject},
				{ExportFields.Attachments, FormatStringList(record.Attachments)},
				{ExportFields.Conversants, FormatNameSetList(record.Conversants)},
				{ExportFields.LoadName, record.LoadName}
			};
			return output;
		}

		/// <summary>
		/// Reformats only the first dot-separated segment as a thread id. For example, "42.1.3"
		/// with ThreadIdFormat "{0:D6}" gives "000042.1.3". Null or empty input is returned
		/// unchanged, and a non-numeric first segment makes int.Parse throw FormatException.
		/// </summary>
		private string FormatThreadIndex(string threadIndex)
		{
			if (string.IsNullOrEmpty(threadIndex)) return threadIndex;
			var splitIndex = threadIndex.Split('.');
			splitIndex[0] = FormatThreadId(int.Parse(splitIndex[0]));
			return string.Join(".", splitIndex);
		}

		private void WriteRecord(Dictionary<ExportFields, string> outputDict)
		{
			OutputFile.WriteLine(GenerateExportLine(outputDict));
		}

		private string GenerateExportLine(Dictionary<ExportFields, string> record)
		{
			var selectedFields = GetSelectedFields(record);
			// A null value quotes to just the two delimiters, because string concatenation treats
			// null as empty. With QuoteDelimiter " and CommaDelimiter , the values D1 and Hi
			// become "D1","Hi".
			var formattedFields = selectedFields.Select(f => Quote(f));
			var formattedExportLine = string.Join(CommaDelimiter, formattedFields);
			return formattedExportLine;
		}

		private IEnumerable<string> GetSelectedFields(Dictionary<ExportFields, string> record)
		{
			// HasFlag keeps a field only when its bit is set in the configured ExportFields value.
			// The sequence is lazy and is enumerated once by string.Join.
			var output = FieldOrder.Where(field => _selectedFields.HasFlag(field))
				.Select(field => record[field]);
			return output;
		}

		private string FormatNumber(int? value)
		{
			// Invariant culture keeps the number text independent of the machine's culture
			// settings.
			return value == null ? string.Empty : value.Value.ToString(CultureInfo.InvariantCulture);
		}

		private string FormatThreadId(int? value)
		{
			return FormatNumber(value, ThreadIdFormat);
		}

		private string FormatMessageId(int? value)
		{
			return FormatNumber(value, MessageIdFormat);
		}

		private string Quote(string value)
		{
			return QuoteDelimiter + value + QuoteDelimiter;
		}

		private string FormatStringList(IEnumerable<string> value)
		{
			return string.Join(ValueSeparator, value);
		}

		private string FormatNameSetList(IEnumerable<NameSet> value)
		{
			// Drops empty entries and sorts by Name, then Address, so the same recipients always
			// give the same text whatever their input order. The entries are joined with
			// ValueSeparator.
			var stringList = from v in value
				where !v.IsEmpty
				orderby v.Name, v.Address
				select FormatNameSet(v);
			return FormatStringList(stringList);
		}

		private string FormatNameSet(NameSet value)
		{
			// Null and empty entries both yield an empty string rather than bracketed text.
			if (value == null || value.IsEmpty)
				return string.Empty;

			return value.ToOutputString(BracketType.Square);
		}

		private string FormatDateTime(DateTime? value, string format = "MM/dd/yyyy hh:mm:ss tt")
		{
			if (value == null) return string.Empty;
			return value.Value.ToString(format);
		}

		private string FormatDate(DateTime? value)
		{
			return FormatDateTime(value, "MM/dd/yyyy");
		}

		private string FormatTime(DateTime? value)
		{
			return FormatDateTime(value, "hh:mm:ss tt");
		}

		private string FormatNumber(int? value, string format)
		{
			if (value == null) return "";
			// The configured pattern supplies the whole output; for example, "{0:D6}" with 42
			// gives "000042".
			return string.Format(format, value.Value);
		}

		private string FormatBoolean(bool? value)
		{
			if (value == null) return "";
			// Gives Y or N, or an empty string for null.
			return value.Value ? "Y" : "N";
		}
	}
}
