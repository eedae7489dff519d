/*
 * Writes a delimited text load file with one quoted line per document, using the quote, comma and
 * newline-substitute characters from the export configuration. Setup creates the target file,
 * writing a header row of field names only when the file is new and headers are enabled, and then
 * opens an appending, auto-flushing writer. Each WriteDocument call builds values in ExportFields
 * order, splits DateTime fields into date and time columns, and adds optional native and text
 * paths before FormatLine joins them. The header in GetDatFieldNames follows the same column
 * order, so the two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export.LoadFiles
{
    public sealed class Dat : LoadFile
    {
        /// <summary>
        /// Opened in OnSetup and used by every OnWriteDocument call, so Setup must run before any
        /// document is written; it is released in Dispose.
        /// </summary>
        private System.IO.StreamWriter _writer;
        private readonly DatDelimiters _delimiters;

        private DatDelimiters Delimiters
        {
            get { return _delimiters; }
        }

        public override string FormatName
        {
            get { return IXVARO.Eda.Models.ExportTargets.Dat.ToString(); }
        }

        public static string FileExtension
        {
            get
            {
                return "dat";
            }
        }

        public Dat(IEdaCase parentCase, IXVARO.EdaData.Exports.Export export, string targetFileName)
            : base(parentCase, export, targetFileName)
        {
            var config = export.GetExportConfig();
            // Built once per instance so FormatLine does no formatting per value; with quote '"'
            // and comma ',' for example, QuoteCommaQuote is "\",\"", which both closes one value
            // and opens the next.
            _delimiters = new DatDelimiters
            {
                Quote = config.DatQuoteDelimiter.ToString(),
                NewLine = config.DatNewline.ToString(),
                QuoteCommaQuote = string.Format("{0}{1}{0}", config.DatQuoteDelimiter, config.DatCommaDelimiter)
            };
        }

        protected override void OnWriteDocument(ExportLoadFileDocument document)
        {
            var config = Export.GetExportConfig();

            var parts = new List<string>();

            foreach (ExportField field in this.ExportFields)
            {
                if (field.FieldType == ExportFieldTypes.DateTime)
                {
                    // The same field is formatted twice, once with the date format and once with
                    // the time format, to fill the two columns that the header names ShortAlias
                    // and "Tm" plus the name.
                    string date = document.GetValue(field, ParentCase.Properties.TimeZoneId, config.DatDateFormat);
                    string time = document.GetValue(field, ParentCase.Properties.TimeZoneId, config.DatTimeFormat);
                    // A blank date blanks both columns, even if a time string came back, so the
                    // row always adds two cells for a DateTime field and stays aligned with the
                    // header.
                    if (string.IsNullOrWhiteSpace(date))
                    {
                        parts.Add("");
                        parts.Add("");
                    }
                    else
                    {
                        parts.Add(date);
                        parts.Add(time);
                    }
                }
                else
                {
                    parts.Add(document.GetValue(field));
                }

                if (document.GetValue(field) == null) 
                    System.Diagnostics.Debugger.Break();
            }

            if(config.IncludeNativeFiles)
            {
                if (document.NativeFileExported)
                {
                    // When IncludeVolumeInFolderPath is set, the last directory name of the export
                    // root goes in front of the subdirectory; a null root gives an empty string,
                    // and Path.Combine skips an empty first part, so the path then starts at the
                    // subdirectory.
                    parts.Add(
                        System.IO.Path.Combine(
                            config.IncludeVolumeInFolderPath ? document.ExportRootDirectory?.LastDirectoryName() ?? string.Empty : string.Empty,
                            document.ExportSubDirectory,
                            document.ExportNativeFileTitle
                        )
                    );
                }
                else
                {
                    // An empty cell is still added when no native file was exported, so the
                    // NativeFile column stays present on every row.
                    parts.Add("");
                }
            }

            if(config.IncludeTextFiles)
            {
                if (document.TextFileExported)
                {
                    parts.Add(
                        System.IO.Path.Combine(
                            config.IncludeVolumeInFolderPath ? document.ExportRootDirectory?.LastDirectoryName() ?? string.Empty : string.Empty,
                            document.ExportSubDirectory,
                            document.ExportTextFileTitle
                        )
                    );
                }
                else
                {
                    // Kept for the same reason as the native column: the TextPath column appears
                    // on every row whenever text files are included.
                    parts.Add("");
                }
            }

            _writer.Write(FormatLine(parts));
        }

        protected override void OnSetup()
        {
            var config = Export.GetExportConfig();

            // The header is written only when the file does not exist yet, so a run that appends
            // to an existing load file does not repeat it; WriteAllText writes it with a UTF-8
            // byte order mark.
            if (config.DatIncludeFieldNames && !System.IO.File.Exists(this.TargetFileName))
            {
                System.IO.File.WriteAllText(
                    this.TargetFileName,
                    this.GetDatFieldNames(),
                    encoding: new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true)
                );
            }
            else if (!System.IO.File.Exists(this.TargetFileName))
            {
                using (System.IO.File.Create(this.TargetFileName))
                {
                    // Just create an empty file.
                }
            }

            // In append mode StreamWriter writes the UTF-8 byte order mark only when the file is
            // empty, so a file that already has a header does not get a second mark in the middle.
            _writer = new System.IO.StreamWriter(
                path: this.TargetFileName,
                append: true,
                encoding: new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true)
                )
            {
                AutoFlush = true,
            };
        }

        private string GetDatFieldNames()
        {
            var fieldNameMap = new Dictionary<string, string>();
            // DateTime fields get a second header column named "Tm" plus the system short name, or
            // plus the field name when it has none; a field named "Sent" with no short name, for
            // example, gives "TmSent". Two DateTime fields with the same name would make Add
            // throw.
            foreach (var field in this.ExportFields.Where(f => f.FieldType == ExportFieldTypes.DateTime))
            {
                if (ExportDocument.SystemShortNames.ContainsKey(field.Name))
                {
                    fieldNameMap.Add(field.Name, "Tm" + ExportDocument.SystemShortNames[field.Name]);
                }
                else
                {
                    fieldNameMap.Add(field.Name, "Tm" + field.Name);
                }
            }

            var fieldNames = new List<string>();
            foreach (ExportField f in this.ExportFields)
            {
                fieldNames.Add(f.ShortAlias);

                if (f.FieldType == ExportFieldTypes.DateTime)
                {
                    // The extra name is added right after the field's own alias, in the same place
                    // OnWriteDocument puts the time value.
                    fieldNames.Add(fieldNameMap[f.Name]);
                }
            }

            var config = Export.GetExportConfig();
            // These two names are appended in the same order and under the same flags as the path
            // columns in OnWriteDocument.
            if (config.IncludeNativeFiles)
                fieldNames.Add("NativeFile");
            if (config.IncludeTextFiles)
                fieldNames.Add("TextPath");

            return FormatLine(fieldNames);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check and the reset make a second Close a no-op for the writer; the
                // base Dispose then marks the instance closed.
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }

            base.Dispose(disposing);
        }

        private string FormatLine(IEnumerable<string> values)
        {
            // Each value is wrapped in quotes and joined with QuoteCommaQuote, and every line ends
            // with Environment.NewLine. "\r\n" is replaced before the single characters, so
            // "a\r\nb" becomes a, one substitute and b, not two substitutes. With '"' and ',' as
            // delimiters, ["a","b"] becomes "a","b" plus a line break.
            return string.Format(
                "{0}{1}{0}{2}",
                Delimiters.Quote,
                string.Join(
                    Delimiters.QuoteCommaQuote,
                    values.Select(
                        f =>
                            f.Replace("\r\n", Delimiters.NewLine)
                                .Replace("\r", Delimiters.NewLine)
                                .Replace("\n", Delimiters.NewLine)
                    )
                ),
                Environment.NewLine
            );
        }

        /// <summary>
        /// Holds the delimiter strings built in the constructor; QuoteCommaQuote sits between
        /// values and Quote at both ends of a line.
        /// </summary>
        private struct DatDelimiters
        {
            public string Quote;
            public string NewLine;
            public string QuoteCommaQuote;
        }
    }
}
