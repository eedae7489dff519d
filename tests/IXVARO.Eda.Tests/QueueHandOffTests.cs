/*
 * Checks that the value one process queues, a process code or a job activity, is the same value
 * the next process reads, using Moq case models in place of a case database. Case builds an
 * IEdaCase whose unset model properties are mocks that later setups can reach through Mock.Get.
 * JobAddedBy captures the activity a writer delegate passes to AddJob. JobTakenBy creates the
 * agent's process through ProcessFactory, runs it and captures the activity it passes to GetJob or
 * AnyAvailable. Run drops the failure that follows the SQL-backed start, so calls recorded before
 * it stay available for the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Processes.Analysis;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Processes.Indexing;
using IXVARO.Eda.Roots;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository;
using Moq;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace IXVARO.Eda.Tests
{
    using EdaAgent = IXVARO.EdaData.Management.EdaAgent;
    using Processes = IXVARO.EdaData.Processes;

    /// <summary>
    /// What one process queues (a process code or a job name) against what the next one reads. No
    /// SQL Server runs here: the case models record the writer's call, and the reader is the process
    /// ProcessFactory creates for the agent's activity, run past its SQL-backed start.
    /// </summary>
    public class QueueHandOffTests
    {
        /// <summary>
        /// DefaultValue.Mock makes every unset interface-typed property return its own mock, so the
        /// environment, jobs, queue and export models can be configured afterwards with Mock.Get.
        /// HomeDir is a new, uniquely named temp path on each call, and nothing here creates it.
        /// </summary>
        private static Mock<IEdaCase> Case()
        {
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            edaCase.Setup(c => c.Properties).Returns(new CaseProperties());
            edaCase.Setup(c => c.Connector).Returns(DbConnector.Parse("Server=127.0.0.1;Database=Case"));
            edaCase.Setup(c => c.HomeDir).Returns(Path.Combine(Path.GetTempPath(), "eda-handoff-" + Guid.NewGuid().ToString("N")));
            Mock.Get(edaCase.Object.EdaEnvironment).Setup(e => e.SharedProperties).Returns(new EdaSharedProperties());
            return edaCase;
        }

        /// <summary>
        /// GetProperty returns null for a name that is not a non-public instance property, so a
        /// wrong name fails here with NullReferenceException rather than a clear message.
        /// </summary>
        private static T Protected<T>(object o, string name) =>
            (T)o.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private static void Run(ProcessBase process)
        {
            // Invoke wraps anything thrown inside ExecuteProcess in TargetInvocationException.
            // Catching only that type lets a run that fails past its start return normally, while
            // errors in the reflection lookup itself still surface.
            try { typeof(ProcessBase).GetMethod("ExecuteProcess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(process, null); }
            catch (TargetInvocationException) { }
        }

        /// <summary>
        /// Only the first AddJob call counts. If the writer adds no job, First throws
        /// InvalidOperationException and the test fails.
        /// </summary>
        private static Activities JobAddedBy(Action<IEdaCase> writer)
        {
            var edaCase = Case();
            var added = new List<Activities>();
            Mock.Get(edaCase.Object.JobsModel).Setup(j => j.AddJob(It.IsAny<Activities>(), It.IsAny<int>(), It.IsAny<string>(), It.IsAny<int>()))
                .Callback<Activities, int, string, int>((a, _, __, ___) => added.Add(a));
            writer(edaCase.Object);
            return added.First();
        }

        /// <summary>
        /// GetJob and AnyAvailable both write to the same variable, so the activity from whichever
        /// was called last is returned. If neither is called, taken.Value throws
        /// InvalidOperationException.
        /// </summary>
        private static Activities JobTakenBy(Activities agentActivity)
        {
            var edaCase = Case();
            var jobs = Mock.Get(edaCase.Object.JobsModel);
            Activities? taken = null;
            jobs.Setup(j => j.GetJob(It.IsAny<Activities>(), It.IsAny<EdaAgent>(), It.IsAny<string>())).Callback<Activities, EdaAgent, string>((a, _, __) => taken = a);
            jobs.Setup(j => j.AnyAvailable(It.IsAny<Activities>(), It.IsAny<string>())).Callback<Activities, string>((a, _) => taken = a);
            Run(ProcessFactory.CreateProcess(agentActivity, edaCase.Object, new ProcessConfig { AgentUid = "agent" }));
            return taken.Value;
        }

        [Fact]
        public void Population_and_OCR_queue_items_are_read_under_the_code_they_are_queued_with()
        {
            var edaCase = Case();
            var queue = Mock.Get(edaCase.Object.ProcessQueueModel);
            var queued = new List<Processes>();
            var read = new List<Processes>();
            // The queue setup matches only export id 7, the id the preparation processor is given
            // below. The read setup matches any process code whose flag is true, and both record
            // the code in call order.
            queue.Setup(q => q.QueueForExternalCasePopulation(7, It.IsAny<Processes>(), It.IsAny<int>())).Callback<int, Processes, int>((_, p, __) => queued.Add(p));
            queue.Setup(q => q.GetFirstPendingExternalPopulationExportId(It.IsAny<Processes>(), true)).Callback<Processes, bool>((p, _) => read.Add(p));
            // The preparation looks up its export by id, so export 7 is returned as a real object
            // rather than a recursive mock.
            Mock.Get(edaCase.Object.ExportModel).Setup(m => m.GetExport(7)).Returns(new Export { ID = 7 });

            new PreparePriviDorPopulationProcessor { EdaCase = edaCase.Object, ExportId = 7 }.Execute();
            // the IXVARO preparation opens the IXVARO case before it queues: its code is read off it
            queued.Add(Protected<Processes>(new PrepareIxvaroPopulationProcessor(), "ExportProcess"));
            // The two populate processors read in the same order the codes were queued: PriviDor
            // first, IXVARO second.
            new PopulatePriviDorProcessor { EdaCase = edaCase.Object }.Execute();
            new PopulateIxvaroProcessor { EdaCase = edaCase.Object }.Execute();

            // List equality is ordered, so each position pairs one queued code with the code the
            // matching populate processor reads.
            Assert.Equal(queued, read);
            // the codes 048's ExportRepository deletes with an export: [Process] IN (512, 1024)
            Assert.Equal(new[] { 1024, 512 }, queued.Select(p => (int)p));

            // the analysis writer puts its OCR-by-container code into its INSERT text
            var sql = (string)typeof(AnalyzerWriter).GetField("_queueOcrByContainerSql", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // An empty ProcessConfig is enough here, because only the OcrProcessType property of
            // the created process is read.
            var ocr = ProcessFactory.CreateProcess(Activities.OcrByContainer, edaCase.Object, new ProcessConfig());
            // The code must appear as a literal between the @ContainerId and @ProcSessId
            // parameters of the INSERT text.
            Assert.Contains($"@ContainerId, {(int)Protected<Processes>(ocr, "OcrProcessType")}, @ProcSessId", sql);
        }

        [Fact]
        public void Each_job_is_taken_under_its_queued_name_by_the_process_the_agent_starts()
        {
            // One config with an agent uid is shared by the writer runs.
            var config = new ProcessConfig { AgentUid = "agent" };
            // analysis fails here (no case database) and still queues its finalization
            Assert.Equal(JobAddedBy(c => Run(ProcessFactory.CreateProcess(Activities.Analysis, c, config))), JobTakenBy(Activities.FinalizeAnalysis));
            // AnyInQueue returning true for Index with argument 0 reports queued index work. The
            // pairing depends on PrepareIndexes adding a job, since JobAddedBy throws when no job
            // is added.
            Assert.Equal(JobAddedBy(c =>
            {
                Mock.Get(c.IndexerQueueModel).Setup(q => q.AnyInQueue(IndexOperation.Index, 0)).Returns(true);
                new IndexerProcessor { EdaCase = c }.PrepareIndexes();
            }), JobTakenBy(Activities.FinalizeIndexing));
            // The re-filtering flag true and argument 0 are the only inputs; the queued job must
            // be the one the Nist agent takes.
            Assert.Equal(JobAddedBy(c => new ExceptionManager(c).QueueForReFiltering(true, 0)), JobTakenBy(Activities.Nist));
            // ExportModel is real and its repository is a recursive mock, so QueueExportJob runs
            // its own logic and reaches AddJob on the case's mocked jobs model.
            Assert.Equal(JobAddedBy(c => new ExportModel(new Mock<IEdaCaseRepository> { DefaultValue = DefaultValue.Mock }.Object, c).QueueExportJob(new Export { ID = 7, Type = ExportType.IXVARODirect }, false, 5)),
                JobTakenBy(Activities.GenerateExport));
        }

        [Fact]
        public void A_cancelled_indexer_commits_only_the_items_it_handed_to_the_engine()
        {
            // Case properties are a real CaseProperties object, so the attempt limit set below is
            // read back by the indexer source.
            var edaCase = Case();
            edaCase.Object.Properties.MaxIndexerAttempts = 1; // an item not indexed on its first try fails
            // Each lookup returns a single entry keyed 1, which matches the CustodianID, SourceId
            // and DirectoryID given to both queued items.
            Mock.Get(edaCase.Object.CustodianModel).Setup(m => m.GetAllCustodianNamesWithId()).Returns(new SortedList<int, string> { { 1, "c" } });
            Mock.Get(edaCase.Object.SourceModel).Setup(m => m.GetAllSourceLabels()).Returns(new SortedList<int, string> { { 1, "s" } });
            Mock.Get(edaCase.Object.ImportSessionsModel).Setup(m => m.GetSessionLabelsBySource()).Returns(new SortedList<int, string> { { 1, "i" } });
            Mock.Get(edaCase.Object.DirectoryEntryModel).Setup(m => m.GetDirectoryEntries(It.IsAny<IEnumerable<int>>())).Returns(new[] { new DirectoryEntry { Id = 1, Path = "d" } });
            Mock.Get(edaCase.Object.InventoryItemLanguageModel).Setup(m => m.GetLanguagesForDocuments(It.IsAny<IEnumerable<int>>())).Returns(new InventoryItemLanguage[0]);
            // Two items, ids 1 and 2, are returned for this exact request, both with text content.
            Mock.Get(edaCase.Object.IndexerQueueModel).Setup(m => m.GetItemDataToBeIndexed(5, 0, 1, It.IsAny<int>())).Returns(new[] { 1, 2 }
                .Select(id => new IndexerItem { InventoryId = id, CustodianID = 1, SourceId = 1, DirectoryID = 1, Content = "text" }).ToList());
            var failed = new List<ExceptionItem>();
            // Every exception item the source reports as failed is collected, so an empty list
            // means no item was failed.
            Mock.Get(edaCase.Object.ExceptionsModel).Setup(m => m.AddExceptions(It.IsAny<IEnumerable<ExceptionItem>>())).Callback<IEnumerable<ExceptionItem>>(failed.AddRange);

            // The first GetNextDoc hands item 1 to the engine and must report that a document is
            // available.
            var source = new IndexerDataSource(edaCase.Object, 5, 1, 0);
            Assert.True(source.GetNextDoc());
            // DocId is a property of the dtSearch DataSource base class, set through reflection to
            // stand for the engine having accepted the handed-over item.
            typeof(dtSearch.Engine.DataSource).GetProperty("DocId").SetValue(source, 10); // the engine indexed item 1
            source.Cancel();
            try { source.GetNextDoc(); } catch (Exception) { } // no case database takes the commit here

            // item 2 was never handed to the engine: it stays queued and is not failed
            Assert.Empty(failed);
        }

        [Fact]
        public void An_IXVARO_direct_export_is_finalized_through_its_IXVARO_case()
        {
            // The export's IXVARO case file path lies under HomeDir, which is never created, so
            // opening that case fails.
            var edaCase = Case();
            var exports = Mock.Get(edaCase.Object.ExportModel);
            var config = new ExportConfig { IxvaroCaseIni = Path.Combine(edaCase.Object.HomeDir, "project.ini") };
            // The export row stores the serialized ExportConfig in InnerConfig, which the
            // finalizer reads back to find the case file.
            exports.Setup(m => m.GetExport(3)).Returns(new Export { ID = 3, Type = ExportType.IXVARODirect, InnerConfig = ExportConfig.Serialize(config) });

            new FinalizeExportProcessor { EdaCase = edaCase.Object, ExportId = 3 }.Execute();

            // the type the exports table stores by name (048 reads it back as 'IXVARODirect') takes
            // the IXVARO branch: it opens the case to complete the session, which is missing here
            exports.Verify(m => m.ExportFailed(3, It.IsAny<Exception>()));
            // A failed export must not also be marked complete.
            exports.Verify(m => m.UpdateState(3, ExportState.Complete), Times.Never);
            // No setup or verification touches the export items model, so this asserts that
            // finalization made no call to it at all.
            Mock.Get(edaCase.Object.ExportItemsModel).VerifyNoOtherCalls();
        }
    }
}
