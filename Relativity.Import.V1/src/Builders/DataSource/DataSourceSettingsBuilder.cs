using Relativity.Import.V1.Models.Sources;

namespace Relativity.Import.V1.Builders.DataSource
{
	/// <summary>
	/// One builder object implements every step interface, and each step returns this same instance
	/// typed as the next interface, so the compiler enforces the order: source, delimiters,
	/// headers, end of line, start line, encoding, culture.
	/// </summary>
	public class DataSourceSettingsBuilder : IDataSourceSettingsBuilder, IHeadersSettings, IEndOfLineSettings,
		IStartLineSettings, IEncodingSettings, ICultureInfoSettings, IColumnDelimitersSettings, IQuoteDelimitersSettings,
		INewLineDelimitersSettings, INestedValueDelimitersSettings, IMultiValueDelimitersSettings, IDelimitersForOpticon,
		IDelimitersSettings
	{
		/// <summary>
		/// These ASCII codes are not read anywhere in the shown code; WithDefaultDelimiters writes
		/// the matching characters as literals, so a change here must be repeated there.
		/// </summary>
		private const int _DEFAULT_COLUMN_DELIMITER_ASCII = 20;
		private const int _DEFAULT_MULTI_VALUE_ASCII = 59;
		private const int _DEFAULT_NESTED_VALUE_ASCII = 92;
		private const int _DEFAULT_NEWLINE_DELIMITER_ASCII = 174;
		private const int _DEFAULT_QUOTE_DELIMITER_ASCII = 254;

		/// <summary>
		/// Owned by this builder and returned as-is by the final culture step, so any later call on
		/// the builder would mutate the settings object already handed out.
		/// </summary>
		private readonly DataSourceSettings _dataSourceSettings;

		/// <summary>
		/// The constructor is private so that callers must start from Create and see only the first
		/// step interface.
		/// </summary>
		private DataSourceSettingsBuilder()
		{
			_dataSourceSettings = new DataSourceSettings();
		}

		/// <summary>
		/// Creates the data source settings builder
		/// </summary>
		public static IDataSourceSettingsBuilder Create()
		{
			return new DataSourceSettingsBuilder();
		}

		#region IDataSourceSettingsBuilder

		/// <summary>
		/// Configures import for Opticon file
		/// </summary>
		/// <param name="path">Path to Opticon file on machine accessible by Agent where import of Opticon will happen</param>
		/// <param name="absoluteLocalFolderPath">Optional absolute local folder path. Required if importing natives or producing absoluteLocalFolderPath artifacts</param>
		/// <returns>Interface for configuring file import</returns>
		public IDelimitersForOpticon ForOpticonFile(string path, string absoluteLocalFolderPath = null)
		{
			// The Opticon path sets no delimiters at all; its delimiter step is a no-op.
			_dataSourceSettings.Type = DataSourceType.Opticon;
			_dataSourceSettings.Path = path;
			// Null is stored as-is when no local folder is given.
			_dataSourceSettings.AbsoluteLocalFolderPath = absoluteLocalFolderPath;
			return this;
		}

		/// <summary>
		/// Configures import for load file
		/// </summary>
		/// <param name="path">Path to load file on machine accessible by Agent where import of load will happen</param>
		/// <param name="absoluteLocalFolderPath">Optional absolute local folder path. Required if importing natives or producing absoluteLocalFolderPath artifacts</param>
		/// <returns>Interface for configuring file import</returns>
		public IDelimitersSettings ForLoadFile(string path, string absoluteLocalFolderPath = null)
		{
			// Calling ForLoadFile after ForOpticonFile on the same builder overwrites Type, Path
			// and AbsoluteLocalFolderPath, because both write the same fields.
			_dataSourceSettings.Type = DataSourceType.LoadFile;
			_dataSourceSettings.Path = path;
			_dataSourceSettings.AbsoluteLocalFolderPath = absoluteLocalFolderPath;
			return this;
		}

		/// <summary>
		/// Configures import to start at the beggining of the file
		/// </summary>
		/// <returns>Interface for configuring encoding</returns>
		public IEncodingSettings WithStartFromBeginning()
		{
			// Zero is the same value WithStartLineDefined(0) would store.
			_dataSourceSettings.StartLine = 0;
			return this;
		}

		/// <summary>
		/// Configures end of line Linux
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		public IStartLineSettings WithEndOfLineForLinux()
		{
			_dataSourceSettings.EndOfLine = DataSourceEndOfLine.Linux;
			return this;
		}

		/// <summary>
		/// Configures end of line Mac
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		public IStartLineSettings WithEndOfLineForMac()
		{
			_dataSourceSettings.EndOfLine = DataSourceEndOfLine.Mac;
			return this;
		}

		/// <summary>
		/// Configures end of line Windows
		/// </summary>
		/// <returns>Interface for configuring start line</returns>
		public IStartLineSettings WithEndOfLineForWindows()
		{
			_dataSourceSettings.EndOfLine = DataSourceEndOfLine.Windows;
			return this;
		}
		
		/// <summary>
		/// Configures import to assume that first line contains headers
		/// </summary>
		/// <returns>Interface for configuring end of line encoding</returns>
		public IEndOfLineSettings WithFirstLineContainingHeaders()
		{
			// The headers step comes after delimiters and before end of line, as fixed by the
			// returned interface.
			_dataSourceSettings.FirstLineContainsColumnNames = true;
			return this;
		}

		/// <summary>
		/// Configures import to assume that first line does not contain headers
		/// </summary>
		/// <returns>Interface for configuring end of line encoding</returns>
		public IEndOfLineSettings WithoutFirstLineContainingHeaders()
		{
			_dataSourceSettings.FirstLineContainsColumnNames = false;
			return this;
		}

		/// <summary>
		/// Configures import to start at specific line
		/// </summary>
		/// <param name="lineNumber">Line number at which import will start</param>
		/// <returns>Interface for configuring encoding</returns>
		public IEncodingSettings WithStartLineDefined(int lineNumber)
		{
			// Stored without validation, so negative numbers pass through unchanged.
			_dataSourceSettings.StartLine = lineNumber;
			return this;
		}

		/// <summary>
		/// Implemented explicitly, so it can be called only through IEncodingSettings, and it
		/// leaves Encoding at whatever DataSourceSettings holds by default.
		/// </summary>
		ICultureInfoSettings IEncodingSettings.WithDefaultEncoding()
		{
			return this;
		}

		/// <summary>
		/// Configures import with specific encoding
		/// </summary>
		/// <param name="encoding">Encoding, i.e. UTF-8/UTF-16/Windows-1252/Default</param>
		/// <returns>Interface for configuring culture info</returns>
		ICultureInfoSettings IEncodingSettings.WithEncoding(string encoding)
		{
			// The encoding name is stored as a string and is not checked here.
			_dataSourceSettings.Encoding = encoding;
			return this;
		}

		/// <summary>
		/// Uses invariant culture of the machine's locale this application is running under. i.e. en-GB
		/// </summary>
		public DataSourceSettings WithDefaultCultureInfo()
		{
			// This ends the chain: the settings object itself is returned, and CultureInfo keeps
			// the DataSourceSettings default.
			return _dataSourceSettings;
		}

		/// <summary>
		/// Configures import to start with specific culture
		/// </summary>
		/// <param name="culture">Culture i.e. Invariant/fr-FR</param>
		public DataSourceSettings WithCultureInfo(string culture)
		{
			// This ends the chain like WithDefaultCultureInfo; the culture string is stored
			// unchecked.
			_dataSourceSettings.CultureInfo = culture;
			return _dataSourceSettings;
		}

		/// <summary>
		/// Configures import with specific column delimiter
		/// </summary>
		/// <param name="columnDelimiter">Column delimiter</param>
		/// <returns>Interface for configuring quote delimiter</returns>
		public IQuoteDelimitersSettings WithColumnDelimiters(char columnDelimiter)
		{
			// Only the column delimiter is set here; the remaining delimiters follow through the
			// nested chain started by WithDelimiters.
			_dataSourceSettings.ColumnDelimiter = columnDelimiter;
			return this;
		}

		/// <summary>
		/// Configures import with default kCura v7 delimiters
		/// </summary>
		/// <returns>Interface for configuring headers</returns>
		public IHeadersSettings WithDefaultDelimiters()
		{
			_dataSourceSettings.ColumnDelimiter =   /* DC4		_DEFAULT_COLUMN_DELIMITER_ASCII */ '\u0014';
			// 'þ' is U+00FE, code 254, and '®' below is U+00AE, code 174, so they match the
			// constants only when read as Unicode or Latin-1 code points.
			_dataSourceSettings.QuoteDelimiter =    /* þ		_DEFAULT_QUOTE_DELIMITER_ASCII */ 'þ';
			_dataSourceSettings.MultiValueDelimiter =   /* ;		_DEFAULT_MULTI_VALUE_ASCII */    ';';
			_dataSourceSettings.NewLineDelimiter =  /* ®		_DEFAULT_NEWLINE_DELIMITER_ASCII */ '®';
			_dataSourceSettings.NestedValueDelimiter =  /* \		_DEFAULT_NESTED_VALUE_ASCII */ '\\';
			return this;
		}

		/// <summary>
		/// Configures import with quote delimiter
		/// </summary>
		/// <returns>Interface for configuring newline delimiter</returns>
		public INewLineDelimitersSettings WithQuoteDelimiter(char quoteDelimiter)
		{
			_dataSourceSettings.QuoteDelimiter = quoteDelimiter;
			return this;
		}

		/// <summary>
		/// Configures import with newline delimiter
		/// </summary>
		/// <returns>Interface for configuring nested value delimiter</returns>
		public INestedValueDelimitersSettings WithNewLineDelimiter(char newLineDelimiter)
		{
			_dataSourceSettings.NewLineDelimiter = newLineDelimiter;
			return this;
		}

		/// <summary>
		/// Configures import with nested value delimiter
		/// </summary>
		/// <returns>Interface for configuring mulit-value delmiter</returns>
		public IMultiValueDelimitersSettings WithNestedValueDelimiter(char nestedValueDelimiter)
		{
			_dataSourceSettings.NestedValueDelimiter = nestedValueDelimiter;
			return this;
		}

		/// <summary>
		/// Configures import with multi-value delmiter
		/// </summary>
		public void WithMultiValueDelimiter(char multiValueDelimiter)
		{
			// Last step of the nested delimiter chain; it returns void because WithDelimiters
			// returns the builder itself afterwards.
			_dataSourceSettings.MultiValueDelimiter = multiValueDelimiter;
		}

		/// <summary>
		/// Configures import with default kCura v7 delimiters for Opticon file
		/// </summary>
		/// <returns>Interface for configuring end of line</returns>
		public IEndOfLineSettings WithDefaultDelimitersForOpticonFile()
		{
			// This sets nothing, so the delimiter fields keep the DataSourceSettings defaults
			// rather than the values written by WithDefaultDelimiters.
			return this;
		}

		/// <summary>
		/// Configures import with custom delimiters
		/// </summary>
		/// <returns>Interface for configuring headers</returns>
		public IHeadersSettings WithDelimiters(System.Action<IColumnDelimitersSettings> delimiterSettings)
		{
			// The callback runs at once against this builder; if it stops before the multi-value
			// step, the delimiters it did not reach keep their previous values.
			delimiterSettings(this);
			return this;
		}

		#endregion
	}
}
