using System;
using System.IO;
using System.Linq;
using System.Text;
using VELMELIA.LoadFileParser;
using Xunit;

namespace VELMELIA.LoadFileParser.Tests
{
    public class FileValidatorTests
    {
        private static EncodingTypes Detect(params byte[] bytes) => FileValidator.GetEncoding(new MemoryStream(bytes));

        [Fact]
        public void GetEncoding_tells_the_supported_encodings_apart()
        {
            Assert.Equal(EncodingTypes.Utf8WithBom, Detect(0xEF, 0xBB, 0xBF, (byte)'a'));
            // FF FE followed by a nonzero pair is UTF-16 little endian.
            Assert.Equal(EncodingTypes.Utf16, Detect(0xFF, 0xFE, (byte)'a', 0));
            // Pure ASCII is reported as Ansi, while an empty stream gives Utf8.
            Assert.Equal(EncodingTypes.Ansi, Detect(Encoding.ASCII.GetBytes("plain text")));
            // 0xE9 (é in code page 1252) is not followed by a continuation byte.
            Assert.Equal(EncodingTypes.Ansi, Detect((byte)'r', 0xE9, (byte)'s', (byte)'u'));
            Assert.Equal(EncodingTypes.Utf8, Detect(Encoding.UTF8.GetBytes("résumé done")));
            // A sequence cut off at the end of the sample still counts as UTF-8.
            Assert.Equal(EncodingTypes.Utf8, Detect((byte)'a', 0xC3));

            // Unknown encodings: UTF-16 big endian, UTF-32, UTF-7.
            Assert.Equal(EncodingTypes.Undefined, Detect(0xFE, 0xFF, 0, (byte)'a'));
            // FF FE 00 00 starts like the UTF-16 mark, so looking at only two bytes would
            // misreport it.
            Assert.Equal(EncodingTypes.Undefined, Detect(0xFF, 0xFE, 0, 0));
            Assert.Equal(EncodingTypes.Undefined, Detect(0x2B, 0x2F, 0x76, 0x38));

            // An empty stream or a missing file falls back to UTF-8.
            Assert.Equal(EncodingTypes.Utf8, Detect());
            Assert.Equal(EncodingTypes.Utf8, FileValidator.GetEncoding(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat")));

            // Detection rewinds the stream for the reader that follows.
            var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc"));
            FileValidator.GetEncoding(stream);
            Assert.Equal(0, stream.Position);
        }

        [Fact]
        public void GetEncoding_reads_ansi_whose_extended_bytes_are_all_below_0xC0_as_ansi()
        {
            // "Price £5 ©" in code page 1252: 0xA3 and 0xA9 cannot start a UTF-8 sequence.
            Assert.Equal(EncodingTypes.Ansi, Detect((byte)'P', (byte)'r', (byte)'i', (byte)'c', (byte)'e', (byte)' ', 0xA3, (byte)'5', (byte)' ', 0xA9));
        }

        [Fact]
        public void ValidateFile_checks_the_file_and_maps_encodings()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            // A missing file fails and reports Undefined.
            Assert.False(FileValidator.ValidateFile(file));
            Assert.False(FileValidator.ValidateFile(file, out var missing));
            Assert.Equal(EncodingTypes.Undefined, missing);

            // UTF8Encoding(true) writes the byte order mark.
            File.WriteAllText(file, "DocID", new UTF8Encoding(true));
            try
            {
                Assert.True(FileValidator.ValidateFile(file, out var found));
                Assert.Equal(EncodingTypes.Utf8WithBom, found);
            }
            finally
            {
                File.Delete(file);
            }

            // The second argument says whether a byte order mark was seen; only UTF-8 has two
            // results for it.
            Assert.Equal(EncodingTypes.Ansi, FileValidator.GetEncodingType(Encoding.GetEncoding(1252), false));
            Assert.Equal(EncodingTypes.Utf8WithBom, FileValidator.GetEncodingType(Encoding.UTF8, true));
            Assert.Equal(EncodingTypes.Utf8, FileValidator.GetEncodingType(Encoding.UTF8, false));
            Assert.Equal(EncodingTypes.Utf16, FileValidator.GetEncodingType(Encoding.Unicode, false));
            // UTF-32 has no EncodingTypes value.
            Assert.Equal(EncodingTypes.Undefined, FileValidator.GetEncodingType(Encoding.UTF32, false));

            Assert.Equal(1252, EncodingTypes.Ansi.ToEncoding().CodePage);
            Assert.Equal(Encoding.Unicode, EncodingTypes.Utf16.ToEncoding());
            Assert.True(EncodingTypes.Utf8WithBom.ToEncoding().GetPreamble().Any());
            Assert.Empty(EncodingTypes.Undefined.ToEncoding().GetPreamble());
        }
    }
}
