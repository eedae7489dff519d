using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders;
using VELMELIA.Communicator;
using Xunit;

namespace DiscoveryPortal.Jobs.Tests
{
    public class IxvaroExportTests
    {
        [Fact]
        public void A_parent_field_reaches_a_grandchild_through_its_child()
        {
            // Docs 2 and 3 carry no custodian of their own, so their "Smith" can only come from
            // the reader climbing ParentDocId through docs it has already read.
            var custodian = new IxvaroFieldId("Custodian");
            var inner = new FieldReader<string>(new FieldId("Custodian"), (document, _) => document.Custodian, typeof(string));
            var reader = new ParentFieldReader(custodian, inner);

            // The three reads share one reader and run parent first; reordering them would ask for
            // a parent the reader has not yet seen.
            Assert.Equal("Smith", reader.Read(new IxvaroExportDocument { Id = 1, ParentDocId = -1, Custodian = "Smith" }, null));
            Assert.Equal("Smith", reader.Read(new IxvaroExportDocument { Id = 2, ParentDocId = 1 }, null));
            Assert.Equal("Smith", reader.Read(new IxvaroExportDocument { Id = 3, ParentDocId = 2 }, null));
        }
    }
}
