using System;
using System.IO;
using System.Linq;
using System.Text;
using VELMELIA.LoadFileParser;
using VELMELIA.LoadFileParser.DataObjects;
using Xunit;

namespace VELMELIA.LoadFileParser.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Column separator and quote character of the default delimiters, used by Row to build
        /// lines.
        /// </summary>
        private const string C = "\u0014", Q = "\u00fe";

        /// <summary>
        /// Sample files are read from a data folder next to the test assembly.
        /// </summary>
        private static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        private static string Row(params string[] fields) => string.Join(C, fields.Select(f => Q + f + Q));

        /// <summary>
        /// UTF-8 without a byte order mark, CRLF after every line including the last.
        /// </summary>
        private static MemoryStream Utf8(params string[] lines) => new MemoryStream(new UTF8Encoding(false).GetBytes(string.Join("\r\n", lines) + "\r\n"));

        [Fact]
        public void ParseDatFile_reads_field_names_records_and_encoding()
        {
            var parser = new Parser();

            Assert.True(parser.ParseDatFile(Data("sample.dat")));

            Assert.Equal(new[] { "DocID", "Title", "Pages", "Notes" }, parser.DatFileFieldNames);
            Assert.Equal(EncodingTypes.Utf8, parser.DatFileDetectedEncoding);
            Assert.Equal("UTF-8", parser.DatFileDetectedEncodingDescription);
            Assert.Empty(parser.Errors);
            Assert.Equal(2, parser.DatFileRecords.Count);

            var first = parser.DatFileRecords.First();
            Assert.Equal("ABC001", first["DocID"].ValueString);
            Assert.Equal("First résumé", first["Title"].Value);
            // Numeric text is typed as Integer and held as a long.
            Assert.Equal(DataTypes.Integer, first["Pages"].DataType);
            Assert.Equal(2L, first["Pages"].Value);
            // The newline marker comes back as a line break.
            Assert.Equal("line one" + Environment.NewLine + "line two", first["Notes"].Value);
            Assert.Equal("Notes", first["Notes"].Name);

            var second = parser.DatFileRecords.Last();
            Assert.Equal("Second", second["Title"].ValueString);
            // An empty field reads as an empty string, not null.
            Assert.Equal(string.Empty, second["Notes"].ValueString);
        }

        [Fact]
        public void ParseOptFile_reads_pages_and_page_count()
        {
            var parser = new Parser();

            Assert.True(parser.ParseOptFile(Data("sample.opt")));

            // A line without "Y" continues the document before it.
            Assert.Equal(new[] { "ABC001", "ABC003" }, parser.OptPages.Select(p => p.PageId));
            var first = parser.OptPages.First();
            Assert.Equal("VOL001", first.VolumeName);
            Assert.Equal(@"IMAGES\001\ABC001.tif", first.ImagePath);
            // The page itself plus one continuation line; with ABC003 that makes 3 in all.
            Assert.Equal(2, first.OptPageCount);
            Assert.Equal(new[] { "ABC002" }, first.AdditionalPages.Select(p => p.PageId));
            Assert.Equal(3, parser.OptTotalPageCount);
        }

        [Fact]
        public void ParseLfpFile_reads_documents_and_page_count()
        {
            var parser = new Parser();

            using (var stream = File.OpenRead(Data("sample.lfp")))
            {
                // The stream overload reads the caller's stream; the using block closes it
                // afterwards.
                Assert.True(parser.ParseLfpFile(stream, LfpRecordTypes.ImageData));
            }

            Assert.Equal(3, parser.LfpPageCount);
            Assert.Equal(2, parser.LfpDocuments.Count);
            var first = parser.LfpDocuments.First();
            Assert.Equal("ABC001", first.BegBates);
            Assert.Equal("ABC002", first.EndBates);
            Assert.Equal(new[] { "ABC001.tif", "ABC002.tif" }, first.DocumentPages.Select(p => p.ImageName));
            Assert.Equal("VOL001", first.DocumentPages.First().VolumeName);
            Assert.Equal(ImageTypes.Tiff, first.DocumentPages.First().ImageType);
            Assert.Equal(ImageTypes.JPeg, parser.LfpDocuments.Last().DocumentPages.Single().ImageType);
        }

        [Fact]
        public void CombinedRecords_join_dat_opt_and_lfp_by_key()
        {
            var parser = new Parser();

            // The DAT goes first: it adds its keys, the image files join them.
            Assert.True(parser.ParseDatFile(Data("sample.dat")));
            Assert.True(parser.ParseOptFile(Data("sample.opt")));
            Assert.True(parser.ParseLfpFile(Data("sample.lfp"), LfpRecordTypes.ImageData));

            // One record per DAT key; OPT and LFP entries attach to the record with the same key.
            Assert.Equal(2, parser.CombinedRecords.Count);
            var abc001 = parser.CombinedRecords.Single(r => r.DatRecordData["DocID"].ValueString == "ABC001");
            Assert.Equal("ABC001", abc001.OptData.PageId);
            Assert.Equal("ABC002", abc001.LfpData.EndBates);
            var abc003 = parser.CombinedRecords.Single(r => r.DatRecordData["DocID"].ValueString == "ABC003");
            Assert.Equal(@"IMAGES\001\ABC003.tif", abc003.OptData.ImagePath);
            Assert.Equal("ABC003", abc003.LfpData.BegBates);
        }

        [Fact]
        public void Settings_choose_delimiters_rows_and_encoding()
        {
            // Newline "|" inside a field becomes a line break, DatFileRows limits how many records
            // are read, and the encoding is set rather than detected.
            var parser = new Parser
            {
                Settings = new Settings
                {
                    Delimiters = new Delimiters { Comma = ",", Quote = "\"", Newline = "|" },
                    DatFileRows = 1,
                    DatFileEncoding = EncodingTypes.Utf16
                }
            };
            // GetBytes writes no byte order mark, so only the setting makes this read as UTF-16.
            var bytes = Encoding.Unicode.GetBytes("\"DocID\",\"Body\"\r\n\"X1\",\"a|b\"\r\n\"X2\",\"c\"\r\n");

            Assert.True(parser.ParseDatFile(new MemoryStream(bytes)));

            Assert.Equal(new[] { "DocID", "Body" }, parser.DatFileFieldNames);
            Assert.Equal(EncodingTypes.Utf16, parser.DatFileDetectedEncoding);
            // Two data rows are given, but DatFileRows = 1 keeps one record.
            var record = Assert.Single(parser.DatFileRecords);
            Assert.Equal("a" + Environment.NewLine + "b", record["Body"].Value);
        }

        [Fact]
        public void Broken_rows_bad_paths_and_unknown_encodings_are_handled()
        {
            var parser = new Parser();
            var stream = Utf8(
                Row("DocID", "Title", "Pages"),
                // Bad quote: "Broken" lacks its closing quote, so the row falls back to the bare
                // column delimiter and the stray quotes are trimmed.
                Q + "ABC004" + Q + C + Q + "Broken" + C + Q + "3" + Q,
                // Missing column: a row with fewer fields than the header is kept as one field.
                Row("ABC005", "OnlyTwo"));

            // Malformed rows still parse and the call succeeds.
            Assert.True(parser.ParseDatFile(stream));

            var broken = parser.DatFileRecords.First();
            Assert.Equal(new[] { "ABC004", "Broken", "3" }, new[] { "DocID", "Title", "Pages" }.Select(f => broken[f].ValueString));
            var shortRow = parser.DatFileRecords.Last();
            Assert.Equal("DocID", Assert.Single(shortRow.Keys));
            // The outer quotes are stripped and the inner delimiters stay in the text.
            Assert.Equal("ABC005" + Q + C + Q + "OnlyTwo", shortRow["DocID"].ValueString);

            // Missing or empty paths fail with a message; earlier results stay.
            Assert.False(parser.ParseDatFile(Data("missing.dat")));
            Assert.False(parser.ParseDatFile(" "));
            Assert.False(parser.ParseOptFile(Data("missing.opt")));
            Assert.False(parser.ParseLfpFile(Data("missing.lfp"), LfpRecordTypes.ImageData));
            // One message per failed call; the whitespace path gives the "cannot be empty"
            // message.
            Assert.Equal(4, parser.Errors.Count);
            Assert.Contains(parser.Errors, e => e.StartsWith("Unable to validate DAT file in path"));
            Assert.Contains("DAT file path parameter cannot be empty.", parser.Errors);
            // Still the 2 records from the earlier successful parse.
            Assert.Equal(2, parser.DatFileRecords.Count);

            // An encoding the parser doesn't know (UTF-16 big endian) is reported as Undefined and
            // read as UTF-8.
            var bigEndian = new MemoryStream(new byte[] { 0xFE, 0xFF }.Concat(Encoding.BigEndianUnicode.GetBytes("DocID\r\n")).ToArray());
            var other = new Parser();
            Assert.True(other.ParseDatFile(bigEndian));
            Assert.Equal(EncodingTypes.Undefined, other.DatFileDetectedEncoding);
        }
    }
}
