using System.IO;
using System.Linq;
using System.Text;
using DiscoveryPortal.LoadFile;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    /// <summary>
    /// 067's LoadFileManager over the repository the portal registers (032 on 053's parser).
    /// </summary>
    public class LoadFileTests
    {
        /// <summary>
        /// C separates the columns and Q wraps each value in the DAT written below; the OPT and LFP
        /// files use plain commas.
        /// </summary>
        private const char C = (char)0x14, Q = (char)0xFE;

        [Fact]
        public void Dat_preview_field_names_image_and_native_counts_and_field_mappings()
        {
            using var portal = new Portal();
            var manager = new LoadFileManager(portal.Get<ILoadFileRepository>());
            var dir = Directory.CreateDirectory(Path.Combine(portal.Root, "VOL001")).FullName;
            string Row(params string[] values) => string.Join(C.ToString(), values.Select(v => Q + v + Q));
            var dat = Path.Combine(dir, "volume.dat");
            // Written with a UTF-8 byte order mark. The encoding detected by the preview is passed
            // to every later DAT call.
            File.WriteAllText(dat, string.Join("\r\n",
                Row("DocID", "Custodian", "Sent", "NativePath"),
                Row("ABC001", "Bo", "01/02/2020 10:30", "ABC001.msg"),
                Row("ABC002", "Cy", "", "ABC002.msg"),
                Row("ABC003", "Di", "", "")) + "\r\n", new UTF8Encoding(true));
            // Only ABC001.msg exists; ABC002.msg is named in the DAT but missing, and ABC003 names
            // no native.
            File.WriteAllText(Path.Combine(dir, "ABC001.msg"), "native");
            var opt = Path.Combine(dir, "volume.opt");
            // ABC001 starts a document of 2 pages and ABC002 one of 1 page: 2 documents and 3
            // images. Only ABC001.tif is on disk.
            File.WriteAllText(opt, "ABC001,VOL001,ABC001.tif,Y,,,2\r\nABC001_2,VOL001,ABC001_2.tif,,,,\r\nABC002,VOL001,ABC002.tif,Y,,,1\r\n");
            File.WriteAllText(Path.Combine(dir, "ABC001.tif"), "tif");
            var lfp = Path.Combine(dir, "volume.lfp");
            // D marks the first page of a document and a blank marks a later page, so this gives
            // the same 2 documents and 3 images.
            File.WriteAllText(lfp, "IM,ABC001,D,0,@VOL001;IMAGES;ABC001.tif;2\r\nIM,ABC001_2, ,0,@VOL001;IMAGES;ABC001_2.tif;2\r\nIM,ABC002,D,0,@VOL001;IMAGES;ABC002.tif;2\r\n");

            // Asking for 2 rows gives the header plus 2 rows, 3 lists in all.
            var preview = manager.RetrieveDatFile(dat, 2, manager.NewlineDefault, manager.ColumnDefault, manager.QuoteDefault, -1, manager.DateFormatDefault, out var encoding);
            Assert.Equal(new[] { "DocID", "Custodian", "Sent", "NativePath" }, preview[0]);
            Assert.Equal(new[] { "ABC001", "Bo", "01/02/2020 10:30", "ABC001.msg" }, preview[1]);
            Assert.Equal(3, preview.Count);
            Assert.Equal(new[] { "DocID", "Custodian", "Sent", "NativePath" }, manager.RetrieveDatFileFieldNames(dat, manager.ColumnDefault, manager.QuoteDefault, out _));

            // Referenced in the DAT: two; on disk in the folders they name: the five files of the volume.
            Assert.Equal(2, manager.RetrieveNativeOrTextFileCountEx(dat, "NativePath", manager.ColumnDefault, manager.QuoteDefault, encoding));
            Assert.Equal(5, manager.RetrieveNativeOrTextFileCount(dat, "NativePath", manager.ColumnDefault, manager.QuoteDefault, encoding));
            // Only the native that exists is listed, as a full path.
            Assert.Equal(new[] { Path.Combine(dir, "ABC001.msg") }, manager.RetrieveNativeOrTextList(dat, "NativePath", manager.ColumnDefault, manager.QuoteDefault, encoding));
            Assert.Equal(new ImageFileCountResults(2, 3), manager.RetrieveImageFileCount(opt));
            Assert.Equal(new[] { Path.Combine(dir, "ABC001.tif") }, manager.RetrieveImageFilePaths(opt));
            Assert.Equal(new ImageFileCountResults(2, 3), manager.RetrieveImageFileCount(lfp));

            var reviewFields = new[]
            {
                new ReviewMappingField { DisplayName = "Doc ID", FieldName = "docid" },
                new ReviewMappingField { DisplayName = "Custodian", FieldName = "_custodian" },
                new ReviewMappingField { DisplayName = "Author", FieldName = "author" },
            };
            // DocID is matched to "Doc ID" despite the space. Sent, NativePath and Author stay
            // unmapped.
            var mappings = manager.MapDatToReviewFields(preview[0].ToList(), reviewFields);
            Assert.Equal(new[] { "DocID>Doc ID", "Custodian>Custodian" }, mappings.Select(m => m.DatFieldName + ">" + m.ReviewField.DisplayName));
            var saved = Path.Combine(portal.Root, "mappings.json");
            manager.SaveFieldMappings(mappings, saved, out var size);
            Assert.Equal(new FileInfo(saved).Length, size);
            Assert.Equal(mappings, manager.LoadFieldMappings(saved));
            // A missing mappings file gives null, not an exception.
            Assert.Null(manager.LoadFieldMappings(Path.Combine(portal.Root, "missing.json")));
        }

        [Fact]
        public void The_common_path_of_image_folders_stops_where_the_folders_part()
        {
            using var portal = new Portal();
            // Both paths share "C:\vol\" and end in "images", but the result stops at the last
            // folder they share, with no trailing separator.
            Assert.Equal(@"C:\vol", portal.Get<ILoadFileRepository>().GetCommonFilePath(new[] { @"C:\vol\a\images", @"C:\vol\b\images" }));
        }
    }
}
