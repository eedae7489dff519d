// Short example of the OutsideIn client: it starts the conversion engine (OILink.exe; here the
// stand-in from stubs/OILink, built beside this program), identifies files, exports with options,
// walks a zip archive, and exports with a highlight and a redaction.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using OutsideIn;
using OutsideIn.Annotations;
using OutsideIn.Options;
using OI = OutsideIn.OutsideIn;

namespace OutsideIn.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string work = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "outsidein-example");
            Directory.CreateDirectory(work);
            var installDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

            // 1. configure and start the engine (standard I/O: named shared memory is Windows-only)
            OI.IPCMethodToUse = OI.IPCMethodChoices.StandardIO;
            // The install location is the program's own directory, where OILink is built.
            OI.SetConfiguration(new OutsideInConfig { InstallLocation = installDir });
            Console.WriteLine("engine version: " + OI.GetCoreVersion().GetVersion());

            // sample files
            string txt = Write(work, "note.txt", "Quarterly report\nThe account number is 12345678.\nEnd of report.\n");
            string pdf = Write(work, "page.pdf", "%PDF-1.4\n1 0 obj << /Type /Page >> endobj\nBT (Hello from a PDF) Tj ET\n%%EOF\n");
            string docx = MakeDocx(Path.Combine(work, "letter.docx"), "Dear reader,", "this is a Word document.");
            string zip = MakeZip(Path.Combine(work, "bundle.zip"), txt, docx);

            // Each section uses its own exporter, disposed at the end of the section.
            using (Exporter exporter = OI.NewLocalExporter())
            {
                // 2. identify formats
                foreach (string f in new[] { txt, pdf, zip, docx })
                    Console.WriteLine("identify " + Path.GetFileName(f) + ": " + exporter.Identify(new FileInfo(f), FileIdentificationTestChoices.Extended).GetDescription());

                // 3. export with options, then status, metrics and page count
                exporter.SetSourceFile(txt)
                        .SetDestinationFile(Path.Combine(work, "note.html"))
                        .SetDestinationFormat(FileFormat.FI_HTML5)
                        .SetShowHiddenText(true)
                        .SetRedactionColor(new ColorInfo(0, 0, 0));
                exporter.Export();
                // The page count is read only after Export has run.
                Console.WriteLine("export note.html: pages " + exporter.GetExportStatus().PageCount);
                foreach (KeyValuePair<string, object> metric in exporter.GetExportMetrics())
                    Console.WriteLine("  metric " + metric.Key + " = " + metric.Value);
                Console.WriteLine("page count as PDF: " + exporter.GetPageCount(FileFormat.FI_PDF));
            }

            using (Exporter exporter = OI.NewLocalExporter())
            {
                // 4. archive nodes: count, read, save, and export one node
                exporter.SetSourceFile(zip);
                int count = exporter.GetArchiveNodeCount();
                Console.WriteLine("zip nodes: " + count);
                for (int i = 0; i < count; i++)
                {
                    ArchiveNode node = exporter.GetArchiveNode(i);
                    Console.WriteLine("  node " + node.NodeNum + ": " + node.NodeName + " (" + node.FileSize + " bytes)");
                }
                // The zip entries were written in the order note.txt, letter.docx; the saved
                // node's first line is printed next.
                exporter.SaveArchiveNode(0, Path.Combine(work, "saved-node0.txt"));
                Console.WriteLine("saved node 0: " + File.ReadAllText(Path.Combine(work, "saved-node0.txt")).Split('\n')[0]);
                using (Exporter node = exporter.NewArchiveNodeExporter(1))
                {
                    node.SetDestinationFile(Path.Combine(work, "node1.txt")).SetDestinationFormat(FileFormat.FI_SEARCHTEXT);
                    node.Export();
                    Console.WriteLine("node 1 as text: " + File.ReadAllText(Path.Combine(work, "node1.txt")).Replace("\n", " | "));
                }
            }

            using (Exporter exporter = OI.NewLocalExporter())
            {
                // 5. an area highlight and a redaction before export
                exporter.SetSourceFile(txt).SetDestinationFile(Path.Combine(work, "redacted.pdf")).SetDestinationFormat(FileFormat.FI_PDF);
                // Units are twips, 1440 per inch: 1440 is 1 in, 2880 is 2 in, 720 is half an inch.
                exporter.AddAreaHighlight(new HighlightAreaAnnotation(1440, 1440, 2880, 720, Annotation.UnitTypeValue.Twips, new ColorInfo(255, 255, 0)));
                string text = File.ReadAllText(txt);
                // Ordinal search, so the culture cannot affect the match. IndexOf returns -1 if
                // the number is absent.
                int at = text.IndexOf("12345678", StringComparison.Ordinal);
                // The range covers the 8 digits. "Quarterly report\n" is 17 characters and "The
                // account number is " is 22, so at = 39 and the range is 39 to 47.
                exporter.RedactText(new RedactAnnotation(at, at + 8, "REDACTED"));
                exporter.Export();
                Console.WriteLine("redacted.pdf holds: " + (File.ReadAllText(Path.Combine(work, "redacted.pdf")).Contains("[REDACTED]") ? "[REDACTED]" : "the number"));
            }

            // Supervision (pulse/time-out) is not shown: over standard I/O a blocked read of the
            // engine's pipe is not interrupted by the monitor; only the shared-memory channel
            // (Windows) turns the monitor's interrupt into OILinkPulseTimeOutException.
            OI.Shutdown();
            return 0;
        }

        private static string Write(string dir, string name, string content)
        {
            string path = Path.Combine(dir, name);
            // Written without a BOM, so the file starts with its content; a BOM would show up as
            // the first character read back.
            File.WriteAllText(path, content, new UTF8Encoding(false));
            return path;
        }

        private static string MakeDocx(string path, params string[] paragraphs)
        {
            // ZipArchiveMode.Create fails on an existing file. Deleting it first lets a rerun into
            // the same working directory succeed.
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Entry(zip, "[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                var body = new StringBuilder();
                foreach (string p in paragraphs)
                    body.Append("<w:p><w:r><w:t>").Append(System.Security.SecurityElement.Escape(p)).Append("</w:t></w:r></w:p>");
                Entry(zip, "word/document.xml", "<?xml version=\"1.0\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + body + "</w:body></w:document>");
            }
            return path;
        }

        private static string MakeZip(string path, params string[] files)
        {
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                foreach (string f in files)
                    zip.CreateEntryFromFile(f, Path.GetFileName(f));
            return path;
        }

        private static void Entry(ZipArchive zip, string name, string content)
        {
            // In Create mode only one entry may be open at a time; disposing the writer closes
            // this entry before the next is created.
            using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                w.Write(content);
        }
    }
}
