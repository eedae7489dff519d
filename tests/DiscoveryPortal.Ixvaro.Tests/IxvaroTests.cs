using System;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;
using Xunit;

namespace DiscoveryPortal.Ixvaro.Tests
{
    public class IxvaroTests
    {
        [Fact]
        public void IxvaroIdsCompareByValueAndType()
        {
            Guid guid = Guid.NewGuid();
            // The explicit casts work both ways between the id and its Guid.
            Assert.Equal(new IxvaroCaseId(guid), (IxvaroCaseId)guid);
            Assert.Equal(guid, (Guid)new IxvaroCaseId(guid));
            Assert.Equal((IxvaroDocumentId)4, new IxvaroDocumentId(4));
            Assert.NotEqual((IxvaroDocumentId)4, new IxvaroDocumentId(5));
            Assert.Equal("E1", (string)(IxvaroExportId)"E1");
            Assert.True(new IxvaroFieldId("DocID") == (IxvaroFieldId)"DocID");
            // Same string value, different id types.
            Assert.False(new IxvaroTagId("T").Equals(new IxvaroFieldId("T")));
        }

        [Fact]
        public void FieldCatalogueAndIdentifierRule()
        {
            Assert.Equal("@Accessed", IxvaroFields.Accessed.Name);
            Assert.Equal(FieldType.String, IxvaroFields.Accessed.Type);
            // Accessed is one shared instance, not a new field on each read.
            Assert.Same(IxvaroFields.Accessed, IxvaroFields.Accessed);

            // IsIdentifier goes by Name and is case-sensitive, so "DocID" counts and "docid" does
            // not.
            Assert.True(new IxvaroField { Id = "x", Name = "DocID" }.IsIdentifier);
            Assert.False(new IxvaroField { Id = "x", Name = "docid" }.IsIdentifier);
            // A field whose Id is IxvaroFieldIds.DocId is not an identifier, even with the same
            // Name.
            Assert.False(new IxvaroField { Id = IxvaroFieldIds.DocId, Name = IxvaroFieldIds.DocId }.IsIdentifier);
        }

        [Fact]
        public void ExportableDocumentKeepsOneNativeOneTextAndNumberedImages()
        {
            // A new folder for each run, deleted in the finally block.
            string dir = Path.Combine(Path.GetTempPath(), "ix079_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                FilePath Make(string name, int size)
                {
                    string path = Path.Combine(dir, name);
                    // The file really holds size bytes. The image sizes at 590 are these lengths:
                    // 3 and 4.
                    File.WriteAllBytes(path, new byte[size]);
                    return new FilePath(path);
                }

                var doc = new IxvaroExportableDocument();
                Assert.Equal(string.Empty, doc.GetNativeFilePathString());
                Assert.Empty(doc.GetImageFilePathStrings());

                doc.AddNativeFilePath(Make("n.doc", 1));
                doc.AddTextFilePath(Make("t.txt", 2));
                doc.AddImageFilePath(Make("i0.tif", 3));
                doc.AddImageFilePath(Make("i1.tif", 4));

                Assert.Equal(Path.Combine(dir, "n.doc"), doc.GetNativeFilePathString());
                Assert.Equal(Path.Combine(dir, "t.txt"), doc.GetTextFilePathString());
                // Two image keys, 0:0 and 0:1, and one key each for native and text. The first
                // number is the file kind and the second the index within it.
                Assert.Equal(new[] { "0:0", "0:1", "1:0", "2:0" }, doc.ExportFilePaths.Keys.OrderBy(k => k));
                Assert.Equal(new long[] { 3, 4 }, doc.GetImageFileSizes().OrderBy(s => s));
                // A document takes only one native file, so a second one throws ArgumentException.
                Assert.Throws<ArgumentException>(() => doc.AddNativeFilePath(Make("n2.doc", 1)));

                // Update fills the lowest free image slot, else appends.
                doc.ExportFilePaths.Remove("0:0");
                doc.UpdateImageFilePath(Make("r0.tif", 5));
                Assert.Equal(Path.Combine(dir, "r0.tif"), doc.ExportFilePaths["0:0"].FullPath);
                doc.UpdateImageFilePath(Make("i2.tif", 6));
                Assert.Equal(Path.Combine(dir, "i2.tif"), doc.ExportFilePaths["0:2"].FullPath);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void NonUniqueIdentityValueExceptionCarriesTheSourceTrace()
        {
            Exception source;
            try { throw new InvalidOperationException("dup DocID"); }
            catch (Exception ex) { source = ex; }

            // Create keeps the message and the source's stack trace but sets no inner exception. A
            // plain constructor gives an empty StackTrace, not null (618).
            Exception created = NonUniqueIdentityValueException.Create(source);
            Assert.IsType<NonUniqueIdentityValueException>(created);
            Assert.Equal("dup DocID", created.Message);
            Assert.Equal(source.StackTrace, created.StackTrace);
            Assert.Null(created.InnerException);
            Assert.Equal(string.Empty, new NonUniqueIdentityValueException("m").StackTrace);
        }
    }
}
