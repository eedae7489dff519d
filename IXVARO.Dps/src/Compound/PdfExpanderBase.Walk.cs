using System.Collections;
using System.Linq;
using iTextSharp.text.pdf;
using IXVARO.Dps.ContainerProgress;

namespace IXVARO.Dps.Compound
{
    /// <summary>
    /// The walk over a PDF's embedded files. Each file gets a number ("#n" in its locator): first
    /// the values of the catalog's EmbeddedFiles name tree in the order FindEntryByOffset counts
    /// them, then the file attachment annotations page by page. A spec that is not an embedded file
    /// still takes its number, so the numbers stay the ones CountEmbeddedItems counts.
    /// </summary>
    public abstract partial class PdfExpanderBase
    {
        private void ExpandPdf(PdfReader reader, DpsDocument parentDoc)
        {
            var names = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names));
            int count = CountEmbeddedItems(reader, names);
            if (parentDoc.Depth == 0)
                parentDoc.ContainerProgress = new ContainerCountProgress(parentDoc.Size, count);

            bool shouldInventoryContainer = ShouldInventoryContainer(parentDoc.Size, MaxBuffer, count, MinContainerInventoryEntries);

            int pdfNumber = 0;
            foreach (PdfObject value in EmbeddedFilesTree(names).Values)
            {
                if (Cancelled) return;
                var entry = TryGetPdfEntry((PdfDictionary)PdfReader.GetPdfObject(value), pdfNumber++);
                if (entry != null)
                    ExpandAttachment(parentDoc, entry, shouldInventoryContainer, false);
            }

            foreach (var fileSpec in AttachmentAnnotationSpecs(reader))
            {
                if (Cancelled) return;
                var entry = TryGetPdfEntry(fileSpec, pdfNumber++);
                if (entry != null)
                    ExpandAttachment(parentDoc, entry, shouldInventoryContainer, false);
            }
        }

        /// <summary>
        /// The entry the point's locator ("#n") numbers; an unknown number throws.
        /// </summary>
        protected PdfEntry GetPdfEntry(UriPoint point, PdfReader reader)
        {
            int pdfNumber = int.Parse(point.Locator.TrimStart('#'));
            var names = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names));
            Hashtable tree = EmbeddedFilesTree(names);

            var pdfEntry = new PdfEntry { PdfNumber = pdfNumber };
            if (pdfNumber < tree.Count)
            {
                FindEntryByOffset(tree, pdfNumber, pdfEntry);
            }
            else
            {
                var fileSpec = AttachmentAnnotationSpecs(reader).ElementAtOrDefault(pdfNumber - tree.Count);
                pdfEntry = TryGetPdfEntry(fileSpec, pdfNumber);
            }

            if (pdfEntry?.FileEntry == null)
                throw new ExtractionException($"No embedded file #{pdfNumber} in the PDF.");
            return pdfEntry;
        }

        private static Hashtable EmbeddedFilesTree(PdfDictionary names)
        {
            var embedded = names == null ? null : (PdfDictionary)PdfReader.GetPdfObject(names.Get(PdfName.Embeddedfiles));
            return embedded == null ? new Hashtable() : new Hashtable(PdfNameTree.ReadTree(embedded).ToDictionary(p => p.Key, p => p.Value));
        }

        private static System.Collections.Generic.IEnumerable<PdfDictionary> AttachmentAnnotationSpecs(PdfReader reader)
        {
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                var annotations = (PdfArray)PdfReader.GetPdfObject(reader.GetPageN(i).Get(PdfName.Annots));
                if (annotations == null) continue;

                foreach (var annotationRef in annotations.ArrayList)
                {
                    var annot = (PdfDictionary)PdfReader.GetPdfObject(annotationRef);
                    var subType = (PdfName)PdfReader.GetPdfObject(annot.Get(PdfName.Subtype));
                    if (PdfName.Fileattachment.Equals(subType))
                        yield return (PdfDictionary)PdfReader.GetPdfObject(annot.Get(PdfName.Fs));
                }
            }
        }
    }
}
