using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVARO.Eda.Diff;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Processes.Export.LoadFiles;
using IXVARO.Eda.Services.Licensing;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using Xunit;

namespace IXVARO.Eda.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes this folder recursively; unlike the Dps tests, a file still held open
        /// makes it throw.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "eda-tests-" + Guid.NewGuid().ToString("N"));

        public EngineTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void Agent_stops_with_its_exit_code_before_any_work()
        {
            var output = new StringWriter();

            // The same writer collects output from every run, so the later Contains checks also
            // see earlier messages.
            Assert.Equal(AgentExitCodes.Failed, EdaAgent.Program.Run(new string[0], output));
            Assert.Equal(AgentExitCodes.Failed, EdaAgent.Program.Run(new[] { "Server=127.0.0.1", "case", "NoSuchActivity" }, output));
            Assert.Contains("Unknown activity 'NoSuchActivity'", output.ToString());

            // nothing listens on port 1 of this machine: the connection check fails
            var failed = EdaAgent.Program.Run(new[] { "Server=127.0.0.1,1;Database=EdaManagement;User Id=sa;Password=x;Connect Timeout=2", "case", "Inventory" }, output);
            Assert.Equal(AgentExitCodes.Failed, failed);
            Assert.Contains("SqlException", output.ToString());
        }

        [Fact]
        public void Agent_is_refused_the_licence_of_a_licensed_activity_before_its_process_runs()
        {
            // Processing checks out the agent licence: the licence server refuses the connection
            var refused = Assert.Throws<IXVARO.Eda.Licensing.CannotConnectException>(() => EdaAgent.Program.AuthorizeProcess(Activities.Processing.GetLicenseProcess(new CaseProperties()), "127.0.0.1"));
            Assert.Contains("Unable to connect to license server", refused.Message);

            // Inventory needs no licence, so the agent does not connect for it
            EdaAgent.Program.AuthorizeProcess(Activities.Inventory.GetLicenseProcess(null), "127.0.0.1").Dispose();
        }

        [Fact]
        public void File_diff_marks_inserts_and_deletes()
        {
            var left = Path.Combine(_dir, "left.txt");
            var right = Path.Combine(_dir, "right.txt");
            File.WriteAllText(left, "The quick brown fox jumps over the dog.");
            File.WriteAllText(right, "The quick red fox jumps over the lazy dog.");

            var result = new GoogleDifferenceProvider(1f).CompareFiles(left, right, 0);

            Assert.Equal(3, result.TotalDiffCount); // brown deleted, red inserted, "lazy " inserted
            Assert.Equal(3, result.VisibleDiffCount);
            Assert.False(result.IsTruncated);
            Assert.Contains("class=\"delete\">brown</span>", result.Html);
            Assert.Contains("class=\"insert\">red</span>", result.Html);
            Assert.Contains("class=\"insert\">lazy </span>", result.Html);
        }

        [Fact]
        public void File_diff_keeps_equal_text_and_drops_whitespace_only_changes()
        {
            // The only change is a doubled space, so no diff is counted. Markup in the text comes
            // back HTML-escaped.
            var result = new GoogleDifferenceProvider(1f).CompareContent("a <b> c", "a <b>  c", 0);

            Assert.Equal(0, result.TotalDiffCount);
            Assert.Contains("&lt;b&gt;", result.Html);
        }

        [Fact]
        public void Review_richness_is_the_positive_share_in_percent()
        {
            var calculator = new RichnessCalculator();

            // The result is positives over total as a percent, rounded to two places: 3/8 gives
            // 37.5, 1/3 gives 33.33, 0/5 gives 0.
            Assert.Equal(37.5, calculator.Calculate(3, 8));
            Assert.Equal(33.33, calculator.Calculate(1, 3));
            Assert.Equal(0, calculator.Calculate(0, 5));
        }

        /// <summary>
        /// Load file writers read their settings back from the serialized InnerConfig.
        /// </summary>
        private static Export ExportWith(ExportConfig config) => new Export { InnerConfig = ExportConfig.Serialize(config) };

        private static ExportConfig LoadFileConfig()
        {
            // DatNewline replaces line breaks inside values. EdaId has order 1 and Title order 2,
            // so EdaId is the first column although it is listed second.
            var config = new ExportConfig
            {
                DatIncludeFieldNames = true,
                DatCommaDelimiter = ',',
                DatQuoteDelimiter = '"',
                DatNewline = '|',
                IncludeNativeFiles = true,
                IncludeTextFiles = false,
                IncludeVolumeInFolderPath = false,
                ExportFields = new List<ExportField>
                {
                    ExportField.GetExportField("Title", 2, FieldCategory.General, ExportFieldTypes.String),
                    ExportField.GetExportField("EdaId", 1, FieldCategory.General, ExportFieldTypes.String),
                }
            };
            return config;
        }

        [Fact]
        public void Dat_load_file_has_a_header_and_one_quoted_line_per_document()
        {
            var target = Path.Combine(_dir, "export.dat");
            var config = LoadFileConfig();
            var dat = new Dat(null, ExportWith(config), target);
            dat.Setup();
            dat.WriteDocument(new ExportLoadFileDocument { EdaId = 7, Title = "Line one\r\nline two", ExportSubDirectory = "0001", ExportNativeFileTitle = "7.msg", NativeFileExported = true });
            dat.WriteDocument(new ExportLoadFileDocument { EdaId = 8, Title = "No native", NativeFileExported = false });
            dat.Close();

            var lines = File.ReadAllLines(target);
            // The header plus one line per document: the CRLF in the title becomes a single '|'
            // and does not split the record.
            Assert.Equal(3, lines.Length);
            // Field aliases come in field order, then a NativeFile column because
            // IncludeNativeFiles is set.
            Assert.Equal($"\"{config.ExportFields.First(f => f.Name == "EdaId").ShortAlias}\",\"{config.ExportFields.First(f => f.Name == "Title").ShortAlias}\",\"NativeFile\"", lines[0]);
            // The native path is relative: the subdirectory joined with the file title.
            Assert.Equal("\"7\",\"Line one|line two\",\"" + Path.Combine("0001", "7.msg") + "\"", lines[1]);
            // A document whose native was not exported gets an empty quoted path.
            Assert.Equal("\"8\",\"No native\",\"\"", lines[2]);
        }

        [Fact]
        public void Opt_load_file_names_the_volume_and_image_path()
        {
            // The volume name in the OPT line is taken from the folder that holds the target file.
            var volume = Directory.CreateDirectory(Path.Combine(_dir, "VOL001")).FullName;
            var target = Path.Combine(volume, "export.opt");
            var opt = new Opt(null, ExportWith(LoadFileConfig()), target);
            opt.Setup();
            opt.WriteDocument(new ExportLoadFileDocument { ExportNumber = "ABC0001", ExportSubDirectory = "0001", ExportNativeFileTitle = "a.tif" });
            opt.Close();

            Assert.Equal(new[] { "ABC0001,VOL001," + Path.Combine("0001", "a.tif") + ",Y,,,1" }, File.ReadAllLines(target));
        }
    }
}
