using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using IXVARO.EdaData;
using IXVARO.EdaData.Indexing;
using Xunit;

namespace IXVARO.EdaData.Tests
{
    public class EdaDataTests
    {
        [Fact]
        public void ActivityMapsToItsProcessAndProcessToItsExclusivity()
        {
            Assert.Equal(Processes.OCR, Activities.Ocr.ToProcess());
            Assert.Equal(Processes.PopulateIxvaro, Activities.PopulateIxvaroCase.ToProcess());
            Assert.Equal(Processes.EDLCompatibilityByContainer, Activities.EDLCompatibilityByContainer.ToProcess());
            // OcrByContainer maps to a process that only one agent may run at a time.
            Assert.Equal(ExclusiveTo.OneAgent, Activities.OcrByContainer.ToProcess().ExclusiveType());
            Assert.Equal(ExclusiveTo.OneMachine, Processes.EDLCompatibilityByContainer.ExclusiveType());
            Assert.Equal(ExclusiveTo.None, Processes.EmailHashing.ExclusiveType());
            // The lock file name is the activity name with "Activity.lck" appended.
            Assert.Equal("EmailHashingActivity.lck", Activity.LockFilename(Activities.EmailHashing));
        }

        [Fact]
        public void ValuesStoredByNameHaveOneName()
        {
            // Each value had a second name, and Mono's ToString returned either one.
            Assert.Equal("Complete", ExportState.Complete.ToString());
            Assert.Equal("Completed", SavedSearchState.Completed.ToString());
            Assert.Equal("IXVARODirect", ExportType.IXVARODirect.ToString());
            Assert.Equal("Ixvaro", ExportType.Ixvaro.ToString());
            Assert.Equal("Search", InventoryGroupTagType.Search.ToString());
            Assert.Equal("SavedSearch", InventoryGroupTagType.SavedSearch.ToString());
            Assert.Equal("Ocr", Activities.Ocr.ToString());
            Assert.Equal("Analysis32", Activities.Analysis32.ToString());
        }

        [Fact]
        public void ActivityWithoutAProcessThrows()
        {
            // An activity with no process throws a plain Exception whose message names the
            // activity.
            var ex = Assert.Throws<Exception>(() => Activities.Export.ToProcess());
            Assert.Contains("Export", ex.Message);
        }

        [Fact]
        public void ExportErrorCategoryParsesNamesAndFallsBackToUnknown()
        {
            Assert.Equal(ExportErrorCategory.FileNotFound, "filenotfound".ToExportErrorCategory());
            // Null, empty and unknown names all fall back to Unknown, and matching ignores case.
            Assert.Equal(ExportErrorCategory.Unknown, ((string)null).ToExportErrorCategory());
            Assert.Equal(ExportErrorCategory.Unknown, "".ToExportErrorCategory());
            Assert.Equal(ExportErrorCategory.Unknown, "no such category".ToExportErrorCategory());
        }

        [Fact]
        public void MetaDataWritesFieldsInOrderAndSkipsExcludedAndBlankOnes()
        {
            var item = new IndexerItem
            {
                Custodian = "Jane\tDoe",
                Source = "Mailbox",
                FileType = "   ",
                Subject = "Hi",
                InventoryId = 42,
                IsCompound = 1,
            };

            var all = item.GetMetaData(IndexItemFields.None);
            // The tab inside a value becomes a space, so tabs still separate only names from
            // values. The whitespace-only FileType and the unset fields are skipped, but
            // IsCompoundChild is written as 0 though never set.
            Assert.Equal("*Custodian\tJane Doe\t*Source\tMailbox\t*Subject\tHi\t*InventoryId\t42\t*IsCompound\t1\t*IsCompoundChild\t0\t", all);

            var some = item.GetMetaData(IndexItemFields.Source | IndexItemFields.IsCompoundChild);
            // The flags name fields to leave out, so Source and IsCompoundChild are dropped while
            // the order of the rest holds.
            Assert.Equal("*Custodian\tJane Doe\t*Subject\tHi\t*InventoryId\t42\t*IsCompound\t1\t", some);

            Assert.Contains("ContainerPath", IndexerItem.GetStoredFields().Cast<string>());
            Assert.Equal(9, IndexerItem.GetEnumerableFields().Count);
        }

        [Fact]
        public void AgentThroughputIsFormattedAsFileSizePerHour()
        {
            var old = Thread.CurrentThread.CurrentCulture;
            // Invariant culture fixes the group separator and decimal point in the expected
            // strings. The finally block restores the thread's culture for later tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                IAgentProgress agent = new Management.EdaAgent { InputSize = 3072 };
                // With no throughput set, the result is empty.
                Assert.Equal(string.Empty, agent.FormatThroughput());
                // Zero elapsed time gives empty instead of dividing by zero.
                Assert.Equal(string.Empty, agent.CalculateThroughput(TimeSpan.Zero));
                // 3072 bytes over 2 hours is 1536 bytes an hour, shown as 1.50 KB.
                Assert.Equal("1.50 KB/HR", agent.CalculateThroughput(TimeSpan.FromHours(2)));

                agent.Throughput = 1024;
                // Exactly 1024 stays in bytes, so the unit steps up only above 1024.
                Assert.Equal("1,024.00 B/HR", agent.FormatThroughput());
                agent.Throughput = 5.5 * 1024 * 1024 * 1024;
                Assert.Equal("5.50 GB/HR", agent.FormatThroughput());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        [Fact]
        public void InlineContentShorterInCharactersThanTheByteLimitIsReturnedWhole()
        {
            // Three characters, six UTF-8 bytes, read with a limit of four bytes.
            var item = new Contents.ContentItem { Content = "\u00e9\u00e9\u00e9", ContentSize = 6 };

            Assert.Equal("\u00e9\u00e9\u00e9", item.GetTextualContent("case", 4, out _));
        }
    }
}
