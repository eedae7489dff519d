/*
 * Tests for the OCR server and its helpers, run on real files. The files are a three-page TIFF
 * from TestData, plus INI and XML files written into a per-test temp folder. NewServer turns each
 * server event into a short string in a list, so tests can assert the order in which pages start
 * and finish and the document ends. A conversion needs its engine populated, activated and
 * initialized in that order. Test parallelization is off for the assembly because the server's
 * settings live in static state, and several tests point the process's current directory at their
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using IxvaroOcrServer;
using IxvaroOcrServer.Extentions;
using IxvaroOcrServer.Interfaces;
using IxvaroOcrServer.Persistence;
using Xunit;

// The server keeps its options and job context in static state (Persistence.Global).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvaroOcrServer.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so every test gets
    /// its own _dir.
    /// </summary>
    public class OcrServerTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test; server temp files and written INI files all go under it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ocr069-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured so Dispose can undo tests that change the current directory.
        /// </summary>
        private readonly string _cwd = Environment.CurrentDirectory;
        /// <summary>
        /// The fixture has three pages sized 40x20, 30x30 and 50x10, as the viewer test checks.
        /// Tests that convert from a file copy it into _dir first.
        /// </summary>
        private static readonly string Tiff = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "three-pages.tif");

        public OcrServerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The directory is restored before the folder is deleted, so later tests never resolve
            // the INI against a folder that is gone.
            Environment.CurrentDirectory = _cwd;
            Directory.Delete(_dir, true);
        }

        private OcrServer NewServer(List<string> events)
        {
            // TempDir sits inside _dir, so any temp file the server writes is removed with it.
            var server = new OcrServer { TempDir = Path.Combine(_dir, "tmp") };
            server.pageStart += p => events.Add("start " + p);
            // The code is recorded as True for a nonzero (failing) code, for example "finish 1
            // True Error OCRing page …".
            server.pageFinish += (p, code, msg) => events.Add("finish " + p + " " + (code != 0) + " " + msg);
            // The handler receives cancel by ref; this one leaves it unchanged, so recognition
            // continues.
            server.ocrProgress += (int pct, ref bool cancel) => events.Add("progress " + pct);
            server.saveStart += () => events.Add("save");
            // The document end is recorded as "doc", the failure flag and the message.
            server.docFinish += (code, msg) => events.Add("doc " + (code != 0) + " " + msg);
            return server;
        }

        [Fact]
        public void PopulateEngines_KeepsOnlyEnginesThatCanBeCreated_AndSelectsByType()
        {
            // Three of the four requested engines can't be created in this environment, so they
            // are dropped silently rather than failing PopulateEngines.
            var server = NewServer(new List<string>());
            // ABBYY (no engine folder in the INI), ExperVision (no kernel32/rtk.dll here) and
            // TextBridge (no engine class) are left out; the managed VintaSoft engine stays.
            server.PopulateEngines(OcrEngines.OCR_ENGINE_ABBYY | OcrEngines.OCR_ENGINE_EXPERVISION | OcrEngines.OCR_ENGINE_VINTASOFT | OcrEngines.OCR_ENGINE_TEXTBRIDGE);

            Assert.Equal(1, server.Engines.Count());
            // Engines are keyed by the string form of an engine's integer value, the same scheme
            // the Abbyy test uses.
            Assert.True(server.Engines.Exists("8"));

            // Activating an engine missing from Engines throws a plain Exception naming the flag.
            // With no engine active, InitializeEngine throws too.
            var ex = Assert.Throws<Exception>(() => server.SetActiveEngine(OcrEngines.OCR_ENGINE_ABBYY));
            Assert.Contains("OCR_ENGINE_ABBYY", ex.Message);
            Assert.Throws<Exception>(() => server.InitializeEngine());

            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            Assert.Equal("VintaSoft Imaging", server.ActiveEngine.Name);
            Assert.Equal(new[] { "English", "Spanish" }, server.ActiveEngine.Languages.Cast<OcrSetting>().Select(s => s.Name));

            // Terminate clears both the active engine and the engine list.
            server.Terminate();
            Assert.Null(server.ActiveEngine);
            Assert.Equal(0, server.Engines.Count());
        }

        [Fact]
        public void PopulateEngines_ListsAbbyy_WhenTheIniNamesItsFolderWithoutFurtherOptions()
        {
            // The INI and LanguageConfig.xml are looked up relative to the current directory, so
            // the test moves it into _dir.
            Environment.CurrentDirectory = _dir;
            // An [ABBYY] section naming the engine folder is all that is needed for the engine to
            // be listed.
            File.WriteAllLines(Path.Combine(_dir, Global.INI_FILE), new[] { "[ABBYY]", "Engine11=" + _dir });
            File.WriteAllText(Path.Combine(_dir, "LanguageConfig.xml"),
                "<Config><Languages><Language Name=\"English\" Visible=\"True\" ID=\"1\" /></Languages></Config>");

            var server = NewServer(new List<string>());
            server.PopulateEngines(OcrEngines.OCR_ENGINE_ABBYY);

            Assert.True(server.Engines.Exists(((int)OcrEngines.OCR_ENGINE_ABBYY).ToString()));
        }

        [Fact]
        public void ConvertToFileFromFile_SplitsPages_ReportsEachPage_AndEndsWithTheNoEngineAnswer()
        {
            var events = new List<string>();
            var server = NewServer(events);
            server.PopulateEngines(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            // SetTextOutput selects plain-text output, which the assertions below read back.
            server.InitializeEngine();
            server.ActiveEngine.SetTextOutput();

            string source = Path.Combine(_dir, "doc.tif");
            File.Copy(Tiff, source);
            string output = Path.Combine(_dir, "doc.txt");

            // The file is split into pages and each page is recognized in turn. No recognizer is
            // available here, so every page finishes with an error, and the document ends with the
            // insufficient-content message.
            server.ConvertToFileFromFile(source, output);

            Assert.Equal(3, server.TotalPages);
            Assert.Equal(new[] { "start 1", "start 2", "start 3" }, events.Where(e => e.StartsWith("start")).ToArray());
            var finishes = events.Where(e => e.StartsWith("finish")).ToArray();
            Assert.Equal(3, finishes.Length);
            Assert.All(finishes, f => Assert.Contains("True Error OCRing page", f));
            Assert.All(finishes, f => Assert.Contains("Tesseract OCR engine is not available", f));
            Assert.Equal("doc True Insufficient OCR content was recognized for document", events.Last());

            // The text output holds a placeholder per page, split by form feeds.
            string text = File.ReadAllText(output);
            // Splitting on the placeholder yields one more piece than there are placeholders: 4
            // pieces mean 3 placeholders, one per page.
            Assert.Equal(3, text.Split(new[] { "(Error occurred while OCRing this page)" }, StringSplitOptions.None).Length - 1);
            // Pages are joined by form feeds, so 3 pages give 2.
            Assert.Equal(2, text.Count(c => c == '\f'));
        }

        [Fact]
        public void Recognize_WithARange_NumbersThePickedRecordsByTheirPositions()
        {
            var events = new List<string>();
            var server = NewServer(events);
            server.PopulateEngines(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.InitializeEngine();
            server.ActiveEngine.SetTextOutput();

            // Records 1 and 3 of a three-page file are picked.
            var pages = (object[,])Array.CreateInstance(typeof(object), new[] { 3, 3 }, new[] { 1, 1 });
            for (int i = 1; i <= 3; i++)
            {
                // Only record 2 is left unflagged.
                pages[1, i] = i != 2;
                pages[2, i] = Tiff;
                pages[3, i] = i;
            }
            string output = Path.Combine(_dir, "range.txt");
            // The record count is 3 and the range is "1,3"; pages carries the per-record data
            // built above.
            server.ActiveEngine.Recognize(output, 3, "1,3", pages);

            // Only the picked records start, and they keep their positions 1 and 3 instead of
            // being renumbered 1 and 2.
            Assert.Equal(new[] { "start 1", "start 3" }, events.Where(e => e.StartsWith("start")).ToArray());
            // Every record still gets a slot in the output: text[1] holds record 2's not-flagged
            // note and text[2] holds record 3's error placeholder.
            string[] text = File.ReadAllText(output).Split('\f');
            Assert.Equal(3, text.Length);
            Assert.Contains("(Page was not flagged for OCR)", text[1]);
            Assert.Contains("(Error occurred while OCRing this page)", text[2]);
        }

        [Fact]
        public void ConvertToFileFromFile_StopsWhenTheProgressHandlerAsksToCancel()
        {
            var events = new List<string>();
            var server = NewServer(events);
            // Added after NewServer's handlers, this one sets cancel on the first progress report,
            // so no page starts.
            server.ocrProgress += (int pct, ref bool cancel) => cancel = true;
            server.PopulateEngines(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.InitializeEngine();
            server.ActiveEngine.SetTextOutput();
            string source = Path.Combine(_dir, "doc.tif");
            File.Copy(Tiff, source);

            server.ConvertToFileFromFile(source, Path.Combine(_dir, "doc.txt"));

            Assert.DoesNotContain(events, e => e.StartsWith("start"));
            // Cancellation still ends with a failing docFinish that carries the cancel message.
            Assert.Equal("doc True Recognition process was cancelled by user", events.Last());
        }

        [Fact]
        public void ConvertToFileFromBuffer_GoesThroughATempFile()
        {
            var events = new List<string>();
            var server = NewServer(events);
            server.PopulateEngines(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.InitializeEngine();

            // The bytes are written to a temp file and converted as a file would be, so all three
            // pages start and the document ends with a failure.
            server.ConvertToFileFromBuffer(File.ReadAllBytes(Tiff), Path.Combine(_dir, "buffer.txt"));

            Assert.Equal(3, events.Count(e => e.StartsWith("start")));
            Assert.StartsWith("doc True", events.Last());
        }

        [Fact]
        public void ConvertToFileFromFile_RunsWithOnlyTheDocFinishHandler()
        {
            string finished = null;
            // Only docFinish is subscribed, so conversion must run with the other events left
            // without handlers.
            var server = new OcrServer { TempDir = Path.Combine(_dir, "tmp") };
            server.docFinish += (code, msg) => finished = msg;
            server.PopulateEngines(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.SetActiveEngine(OcrEngines.OCR_ENGINE_VINTASOFT);
            server.InitializeEngine();
            string source = Path.Combine(_dir, "doc.tif");
            File.Copy(Tiff, source);

            server.ConvertToFileFromFile(source, Path.Combine(_dir, "doc.txt"));

            Assert.Equal("Insufficient OCR content was recognized for document", finished);
        }

        [Fact]
        public void LoadSharedSettings_ReadsTheOcrSectionOfTheIniFile()
        {
            Environment.CurrentDirectory = _dir;
            // The INI holds comment lines, an [Other] section whose key must be ignored, and an
            // [ocr] section. In that section the commented-out key is skipped, and a key with
            // different case and surrounding spaces still matches.
            File.WriteAllLines(Path.Combine(_dir, Global.INI_FILE), new[]
            {
                "; options",
                "[Other]",
                "EnableAsyncProcessing=1",
                "[ocr]",
                ";EnableAutoTextOutput=1",
                " enableasyncprocessing = 1 ",
                "EnableAutoTextOutput=0",
                "PageStampText=&[page] of &[pages]",
            });

            // The settings are static, which is why this test clears the INI again at its end.
            Global.LoadSharedSettings();

            Assert.True(Global.EnableAsyncProcessing);
            Assert.False(Global.EnableAutoTextOutput);
            Assert.True(Global.EnableWordLocationOutput); // missing: default 1
            Assert.Equal("&[page] of &[pages]", Global.PageStampText);
            // Giving a PageStampText sets CustomStampFlag.
            Assert.True(Global.CustomStampFlag);

            File.Delete(Path.Combine(_dir, Global.INI_FILE));
            // Without an INI, reloading restores the defaults: async processing off, auto text
            // output on, and no custom stamp.
            Global.LoadSharedSettings();
            Assert.False(Global.EnableAsyncProcessing);
            Assert.True(Global.EnableAutoTextOutput);
            Assert.False(Global.CustomStampFlag);
        }

        [Fact]
        public void PixToolViewer_CountsSplitsAndResavesPages()
        {
            var viewer = new PixToolViewer();
            List<string> pages = null;

            // With the last argument true, GetPageCount also splits the file into one image per
            // page and returns their paths through pages.
            Assert.Equal(3, viewer.GetPageCount(Tiff, ref pages, true));
            Assert.Equal(3, pages.Count);
            Assert.Equal(new[] { new Size(40, 20), new Size(30, 30), new Size(50, 10) }, pages.Select(SizeOf).ToArray());
            // The split files are removed before the list is reused.
            ExtendedFile.DeleteFiles(pages);

            // Without the split flag the count is the same, but pages comes back empty.
            Assert.Equal(3, viewer.GetPageCount(Tiff, ref pages));
            Assert.Empty(pages);

            // A black-and-white page keeps a .tif name, a colour page is named .jpg (a TIFF inside).
            string bw = viewer.ResaveImage(Tiff, 3);
            string color = viewer.ResaveImage(Tiff, 2);
            // Resaved names end in the six-digit, zero-padded page number.
            Assert.EndsWith("000003.tif", bw);
            Assert.EndsWith("000002.jpg", color);
            Assert.Equal(new Size(50, 10), SizeOf(bw));
            Assert.Equal(new Size(30, 30), SizeOf(color));
            File.Delete(bw);
            File.Delete(color);

            string all = Path.Combine(_dir, "all.tif");
            // All three frames are copied into the new TIFF.
            Assert.True(viewer.SaveImageAsTIFF(Tiff, all));
            using (var image = Image.FromFile(all))
            {
                Assert.Equal(3, image.GetFrameCount(FrameDimension.Page));
            }
            // A missing source gives false instead of an exception.
            Assert.False(viewer.SaveImageAsTIFF(Path.Combine(_dir, "missing.tif"), Path.Combine(_dir, "x.tif")));
        }

        [Fact]
        public void WordLocationFile_CollectsThePages_AndASavedCopyOpensAgain()
        {
            // Each recognized page is appended to the one .ocr file of the document.
            string ocr = Path.Combine(_dir, "doc.ocr");
            // Page numbers are short because PageNo is a short.
            foreach (short pageNo in new short[] { 1, 2 })
            {
                var page = new COcrPage { PageNo = pageNo };
                page.Words.Add(new COcrWord { Text = "word" + pageNo, Left = 10, Top = 20, Right = 30, Bottom = 40 });
                // Each save appends a page to the same .ocr file instead of replacing it.
                page.SaveToFile(ocr);
            }

            var doc = new COcrDoc();
            // LastError is passed as the failure message so a failed open explains itself.
            Assert.True(doc.OpenFile(ocr), doc.LastError);
            Assert.Equal(2, doc.PageCount);

            // Saved straight after opening, before any page is loaded.
            string copy = Path.Combine(_dir, "copy.ocr");
            // The copy is saved while no page is loaded; reopening it shows both pages and page
            // 2's word survived.
            Assert.True(doc.SaveToFile(copy));
            doc.Clear();

            var reopened = new COcrDoc();
            Assert.True(reopened.OpenFile(copy), reopened.LastError);
            Assert.Equal(2, reopened.PageCount);
            Assert.True(reopened.LoadPage(2));
            Assert.Equal("word2", reopened.CurPage.Words.Single().Text);
            reopened.Clear();
        }

        [Fact]
        public void LongPathHelpers_AddAndRemoveThePrefixOnce()
        {
            // An existing prefix is not doubled. A UNC path takes the \\?\UNC\ form, removal
            // restores the original, and null passes through as null.
            Assert.Equal(@"\\?\C:\data\a.tif", @"C:\data\a.tif".AddLongPath());
            Assert.Equal(@"\\?\C:\data\a.tif", @"\\?\C:\data\a.tif".AddLongPath());
            Assert.Equal(@"\\?\UNC\srv\share\a.tif", @"\\srv\share\a.tif".AddLongPath());
            Assert.Equal(@"\\srv\share\a.tif", @"\\?\UNC\srv\share\a.tif".RemoveLongPath());
            Assert.Equal(@"C:\data\a.tif", @"\\?\C:\data\a.tif".RemoveLongPath());
            Assert.Null(((string)null).AddLongPath());
        }

        private static Size SizeOf(string file)
        {
            // Through a stream: MONO_IOMAP maps the backslash paths the viewer builds for streams,
            // not for libgdiplus' own file opening.
            using (var stream = File.OpenRead(file))
            using (var image = Image.FromStream(stream))
            {
                return image.Size;
            }
        }
    }
}
