using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Document;
using Xunit;

namespace DiscoveryPortal.Ixvaro.Api.Tests
{
    public class IxvaroExporterTests : IDisposable
    {
        private readonly DirectoryPath root = DirectoryPath.Create(Path.GetTempPath(), "ixvaro-export-" + Guid.NewGuid().ToString("N"));
        private readonly MemoryExportRepository repository = new MemoryExportRepository();
        private readonly IxvaroCaseId caseId = new IxvaroCaseId(Guid.NewGuid());
        private readonly IxvaroExporter exporter;

        public IxvaroExporterTests()
        {
            root.EnsureExists();
            exporter = new IxvaroExporter(new ImageConvert(), repository);
        }

        public void Dispose() => Directory.Delete(root.FullPath, true);

        private FilePath CaseFile(string name, string text = "x")
        {
            var file = new FilePath(Path.Combine(root.FullPath, "case", name));
            file.Directory.EnsureExists();
            file.WriteAllText(text);
            return file;
        }

        private FilePath CaseImage(string name, string dataFile)
        {
            var file = new FilePath(Path.Combine(root.FullPath, "case", name));
            file.Directory.EnsureExists();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", dataFile), file.FullPath);
            return file;
        }

        private int Export(IxvaroExport export, IxvaroExportableDocument exportable, bool asLinks, DirectoryPath destination,
            IXVARO.IxvaroInterop.Document.ConcreteIxvaroDocument document)
        {
            export.ExportableDocuments.Add(exportable);
            return exporter.ExportFile(caseId, "case/project.ini", export, asLinks, new List<IxvaroDocumentId> { document.Id }, destination, document, CancellationToken.None);
        }

        [Fact]
        public void Natives_and_texts_are_copied_under_the_document_id()
        {
            var destination = DirectoryPath.Create(root.FullPath, "out");
            destination.EnsureExists();
            var export = new IxvaroExport { ExportId = "Hot" };

            var exportable = new IxvaroExportableDocument { DocumentId = 7 };
            exportable.AddNativeFilePath(CaseFile("natives/0007.docx", "native"));
            exportable.AddTextFilePath(CaseFile("text/0007.txt", "text"));
            exportable.AddImageFilePath(new FilePath(Path.Combine(root.FullPath, "case", "gone.tif")));
            destination.ToFile("ABC007.txt").WriteAllText("earlier");

            var exported = Export(export, exportable, false, destination, CaseDocuments.Create(7, "ABC007", "0007.docx"));

            // The missing image is dropped; the text gets a copy suffix beside the file already there.
            Assert.Equal(2, exported);
            Assert.Equal(destination.ToFile("ABC007.docx").FullPath, exportable.GetNativeFilePathString());
            Assert.Equal(destination.ToFile("ABC007 (Copy 2).txt").FullPath, exportable.GetTextFilePathString());
            Assert.Equal("text", exportable.GetTextFilePathString() is var t ? File.ReadAllText(t) : null);
            Assert.Empty(exportable.GetImageFilePathStrings());

            // Natives as links stay where they are; without a DocID the text is named by the zero-padded id.
            var linked = new IxvaroExportableDocument { DocumentId = 8 };
            var native = CaseFile("natives/0008.pdf");
            linked.AddNativeFilePath(native);
            linked.AddTextFilePath(CaseFile("text/0008.txt"));
            Assert.Equal(2, Export(export, linked, true, destination, CaseDocuments.Create(8, null, "0008.pdf")));
            Assert.Equal(native.FullPath, linked.GetNativeFilePathString());
            Assert.Equal(destination.ToFile("00000008.txt").FullPath, linked.GetTextFilePathString());

            // A document the export does not hold exports nothing.
            Assert.Equal(0, exporter.ExportFile(caseId, "case/project.ini", export, false, null, destination,
                CaseDocuments.Create(9, "ABC009", "x"), CancellationToken.None));
        }

        [Fact]
        public void Images_are_converted_or_copied_by_conversion_status()
        {
            var destination = DirectoryPath.Create(root.FullPath, "images");
            destination.EnsureExists();
            var export = new IxvaroExport { ExportId = "Hot" };

            // Colour pages are split into JPEGs named after the page number.
            var colour = new IxvaroExportableDocument { DocumentId = 1 };
            colour.AddImageFilePath(CaseImage("images/0012.tif", "three-pages-rgb.tif"));
            Assert.Equal(3, Export(export, colour, false, destination, CaseDocuments.Create(1, "A1", "a.doc", "0012.tif")));
            Assert.Equal(new[] { "12_001.jpg", "12_002.jpg", "12_003.jpg" },
                colour.GetImageFilePathStrings().Select(Path.GetFileName).OrderBy(n => n));
            Assert.All(colour.GetImageFilePathStrings(), p => Assert.True(File.Exists(p)));

            // A single 1-bit page needs no conversion and is copied under the page number.
            var bilevel = new IxvaroExportableDocument { DocumentId = 2 };
            bilevel.AddImageFilePath(CaseImage("images/0034.tif", "one-page-bw.tif"));
            Assert.Equal(1, Export(export, bilevel, false, destination, CaseDocuments.Create(2, "A2", "b.doc", "0034.tif")));
            Assert.Equal(destination.ToFile("34.tif").FullPath, bilevel.GetImageFilePathStrings().Single());

            // Not a TIFF: copied as it is.
            var png = CaseFile("images/0056.png");
            using (var bitmap = new Bitmap(4, 4))
            {
                bitmap.Save(png.FullPath, System.Drawing.Imaging.ImageFormat.Png);
            }
            var picture = new IxvaroExportableDocument { DocumentId = 3 };
            picture.AddImageFilePath(png);
            Assert.Equal(1, Export(export, picture, false, destination, CaseDocuments.Create(3, "A3", "c.doc", "0056.png")));
            Assert.Equal(destination.ToFile("56.png").FullPath, picture.GetImageFilePathStrings().Single());

            // A broken image fails to convert: nothing is exported for it.
            var broken = new IxvaroExportableDocument { DocumentId = 4 };
            broken.AddImageFilePath(CaseFile("images/0078.tif", "not an image"));
            Assert.Equal(0, Export(export, broken, false, destination, CaseDocuments.Create(4, "A4", "d.doc", "0078.tif")));
            Assert.Empty(broken.GetImageFilePathStrings());
        }

        [Fact]
        public void Completing_an_export_stores_it_and_reports_the_total()
        {
            var export = new IxvaroExport { ExportId = "Hot", State = ExportState.InProgress };
            var reported = new List<int>();
            exporter.ExportComplete += reported.Add;

            exporter.CompleteExport(caseId, export, 5);

            Assert.Equal(ExportState.Complete, repository.Exports["Hot"].State);
            Assert.Equal(new[] { 5 }, reported);
        }
    }
}
