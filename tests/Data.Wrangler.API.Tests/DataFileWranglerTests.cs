using System;
using System.Collections.Generic;
using System.IO;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class DataFileWranglerTests
    {
        [Fact]
        public void Run_data_and_filter_template_files_round_trip_and_merge_keeps_latest_dates()
        {
            using var dir = new TempDir();
            var wrangler = new DataFileWrangler();
            // The run-data extension is required. A .txt name is refused further on.
            var runPath = Path.Combine(dir.Path, "run1" + ApiUtilities.DataWranglerRunDataFileExtension);
            var processed = new Dictionary<string, DateTime> { { @"C:\a.pst", new DateTime(2024, 1, 3) }, { @"C:\b.pst", new DateTime(2024, 2, 1) } };

            // The last argument is overwrite. Here the file does not exist yet.
            var saved = wrangler.SaveRunDataFile(new DateTime(2024, 3, 1), processed, runPath, false);
            Assert.True(saved.Success);
            Assert.True(saved.FileSize > 0);
            var read = wrangler.RetrieveRunDataFileContents(runPath);
            Assert.True(read.Success);
            Assert.Equal(new DateTime(2024, 3, 1), read.RunData.CreatedDate);
            Assert.Equal(2, read.RunData.ProcessedFiles.Count);

            var templatePath = Path.Combine(dir.Path, "filter" + ApiUtilities.DataWranglerFilterTemplateFileExtension);
            var template = new FilterTemplateData { StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2021, 1, 1) };
            template.FiletypesToExclude.Add(Filetype.PDF);
            Assert.True(wrangler.SaveFilterTemplateFile(template, templatePath, false).Success);
            var templateBack = wrangler.RetrieveFilterTemplateFileContents(templatePath);
            Assert.True(templateBack.Success);
            Assert.Equal(new DateTime(2020, 1, 1), templateBack.FilterTemplateData.StartDate);
            Assert.Equal(new[] { Filetype.PDF }, templateBack.FilterTemplateData.FiletypesToExclude);

            // Worked merge for a.pst: the seed says 2024-01-05 and the saved run says 2024-01-03,
            // so 01-05 is kept. The in-memory run then says 2024-01-07, and that later date wins.
            var seed = new Dictionary<string, DateTime> { { @"C:\a.pst", new DateTime(2024, 1, 5) } };
            var other = new RunData { ProcessedFiles = new Dictionary<string, DateTime> { { @"C:\a.pst", new DateTime(2024, 1, 7) }, { @"C:\c.pst", new DateTime(2023, 1, 1) } } };
            // The merge takes saved run files by path here and RunData objects below. Each call
            // returns the map used by the next.
            var merged = wrangler.MergePreviousProcessedFileData(new[] { runPath }, seed);
            merged = wrangler.MergePreviousProcessedFileData(new[] { other }, merged);
            Assert.Equal(new DateTime(2024, 1, 7), merged[@"C:\a.pst"]);
            // b.pst comes only from the saved run file. c.pst comes only from the second run,
            // which gives three keys in all.
            Assert.Equal(new DateTime(2024, 2, 1), merged[@"C:\b.pst"]);
            Assert.Equal(3, merged.Count);
        }

        [Fact]
        public void Data_files_refuse_existing_files_wrong_extensions_and_foreign_contents()
        {
            using var dir = new TempDir();
            var wrangler = new DataFileWrangler();
            var runPath = Path.Combine(dir.Path, "run" + ApiUtilities.DataWranglerRunDataFileExtension);
            var processed = new Dictionary<string, DateTime> { { "x", DateTime.Today } };
            Assert.True(wrangler.SaveRunDataFile(DateTime.Today, processed, runPath, false).Success);

            // A second save to an existing file fails unless overwrite is true.
            Assert.False(wrangler.SaveRunDataFile(DateTime.Today, processed, runPath, false).Success);
            Assert.True(wrangler.SaveRunDataFile(DateTime.Today, processed, runPath, true).Success);
            Assert.False(wrangler.SaveRunDataFile(DateTime.Today, processed, Path.Combine(dir.Path, "run.txt"), false).Success);

            // A run-data file that is not a zip holding the one expected entry is refused.
            var foreign = Path.Combine(dir.Path, "foreign" + ApiUtilities.DataWranglerRunDataFileExtension);
            File.WriteAllText(foreign, "not a zip");
            var read = wrangler.RetrieveRunDataFileContents(foreign);
            // A bad file is reported through the result, not thrown.
            Assert.False(read.Success);
            Assert.True(read.AnyErrors);
        }
    }
}
