using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Norbenor.Transfer;
using Xunit;

namespace Norbenor.Transfer.Tests
{
    public class FaspManagerTests : IDisposable
    {
        /// <summary>
        /// Records each event as its name. For events whose name starts with FILE it also appends
        /// the file name and state, e.g. "FILE_STOP a.bin FINISHED". Its two wait handles let a
        /// test block until the first file starts or the session ends.
        /// </summary>
        private sealed class Recorder : FileTransferListener
        {
            public readonly List<string> Events = new List<string>();
            public readonly ManualResetEvent FileStarted = new ManualResetEvent(false);
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public void fileSessionEvent(TransferEvent evnt, SessionStats sessionStats, FileStats fileStats)
            {
                // The list is locked while it grows; the tests read it only after Ended has been
                // set.
                lock (Events)
                {
                    // Progress events are dropped because their count depends on timing and would
                    // break the exact sequences asserted below.
                    if (evnt != TransferEvent.PROGRESS)
                        Events.Add(evnt + (fileStats != null && evnt.ToString().StartsWith("FILE") ? " " + Path.GetFileName(fileStats.name) + " " + fileStats.state : ""));
                }
                if (evnt == TransferEvent.FILE_START) FileStarted.Set();
                // A normal stop and an error both count as an end, so the cancel test can wait on
                // the same handle as the success test.
                if (evnt == TransferEvent.SESSION_STOP || evnt == TransferEvent.SESSION_ERROR) Ended.Set();
            }
        }

        /// <summary>
        /// Session subclass that passes false to the base constructor and ignores crashes; it is
        /// used only to read getStartTime without running a transfer.
        /// </summary>
        private sealed class BareSession : Session
        {
            public BareSession() : base(false) { }
            public override void handleAscpCrash() { }
        }

        /// <summary>
        /// The Guid in "N" format gives 32 hex digits with no hyphens, so each test instance works
        /// in a folder of its own.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "norbenor-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string outDir;
        private readonly FaspManager fm;

        public FaspManagerTests()
        {
            outDir = Path.Combine(work, "out");
            Directory.CreateDirectory(outDir);
            Norbenor.Transfer.Environment.setFaspScpPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ascp.exe"));
            fm = FaspManager.getInstance();
            // Finished transfers keep their reference, so getSessionStats and
            // removeTransferReference still find the job after SESSION_STOP.
            fm.AutoRemoveCompletedTransferReferences = false;
        }

        public void Dispose()
        {
            FaspManager.destroy();
            // Cleanup ignores IOException, e.g. when a file in the folder is still held open.
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        private string MakeFile(string name, int size)
        {
            string path = Path.Combine(work, name);
            var data = new byte[size];
            // Seeding with the size makes the content repeat from run to run, and files of
            // different sizes get different bytes.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private JobOrder Order(int rateKbps, params string[] files)
        {
            var source = new LocalFileLocation();
            foreach (string file in files) source.addPath(file);
            var destination = new RemoteFileLocation("127.0.0.1", "tester", "pw");
            destination.addPath(outDir);
            return new JobOrder(source, destination, new XferParams { targetRateKbps = rateKbps });
        }

        [Fact]
        public void TransferReportsSessionAndFileEventsTakesARateChangeAndCopiesTheFiles()
        {
            string a = MakeFile("a.bin", 40000), b = MakeFile("b.bin", 20000);
            var recorder = new Recorder();
            // The job starts at 1000 Kbps and the rate is raised only after a.bin starts, which is
            // why RATE_MODIFICATION follows "FILE_START a.bin" in the expected list.
            string id = fm.startTransfer(Order(1000, a, b), recorder);
            Assert.True(recorder.FileStarted.WaitOne(20000));
            fm.setRate(id, 8000, 10, Policy.FIXED);
            Assert.True(recorder.Ended.WaitOne(30000));

            // The exact order shows the two files are sent one after the other, in the order they
            // were added to the source.
            Assert.Equal(new[] { "CONNECTING", "SESSION_START", "FILE_START a.bin TRANSFERRING", "RATE_MODIFICATION",
                "FILE_STOP a.bin FINISHED", "FILE_START b.bin TRANSFERRING", "FILE_STOP b.bin FINISHED", "SESSION_STOP" }, recorder.Events);
            SessionStats stats = fm.getSessionStats(id);
            Assert.Equal(SessionState.FINISHED, stats.State);
            Assert.Equal(2UL, stats.FilesComplete);
            // 40000 bytes of a.bin plus 20000 of b.bin gives 60000.
            Assert.Equal(60000UL, stats.TotalTransferredBytes);
            Assert.Equal(8000UL, stats.TargetRateKbps);
            Assert.Equal(Policy.FIXED, stats.Policy);
            Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(outDir, "a.bin")));
            Assert.True(fm.removeTransferReference(id));
            // The second removal returns false because the first one already dropped the
            // reference.
            Assert.False(fm.removeTransferReference(id));
        }

        [Fact]
        public void CancelEndsARunningTransferAsFailedAndUnknownOrInvalidJobsAreRefused()
        {
            var recorder = new Recorder();
            // 400000 bytes at 100 Kbps is 3.2 million bits at 100000 bits per second, about 32 s,
            // so the cancel lands while the file is still moving.
            string id = fm.startTransfer(Order(100, MakeFile("big.bin", 400000)), recorder);
            Assert.True(recorder.FileStarted.WaitOne(20000));
            fm.cancelTransfer(id);
            Assert.True(recorder.Ended.WaitOne(30000));
            SessionStats stats = fm.getSessionStats(id);
            Assert.Equal(SessionState.FAILED, stats.State);
            Assert.Equal("SESSION_ERROR", recorder.Events[recorder.Events.Count - 1]);
            // Fewer bytes than the file holds confirms the session stopped partway rather than
            // finishing first.
            Assert.True(stats.TotalTransferredBytes < 400000UL);

            Assert.Throws<FaspManagerException>(() => fm.cancelTransfer("no-such-job"));
            Assert.Throws<FaspManagerException>(() => fm.setRate("no-such-job", 1, 0, Policy.FAIR));
            // A job whose source and destination are both remote is refused at start.
            Assert.Throws<FaspManagerException>(() => fm.startTransfer(new JobOrder(new RemoteFileLocation("h", "u", "p"), new RemoteFileLocation("h", "u", "p"), new XferParams()), null));
            var persistent = new JobOrder(new LocalFileLocation(), new RemoteFileLocation("h", "u", "p"), new XferParams { persist = true });
            // A job with persist set is refused when started with 2 as the second argument.
            Assert.Throws<FaspManagerException>(() => fm.startTransfer(persistent, 2));
        }

        [Fact]
        public void StartTimesOfSessionsMadeOneAndAHalfSecondsApartDifferByThat()
        {
            int first = new BareSession().getStartTime();
            Thread.Sleep(1500);
            // The 1500 ms sleep must show up as a difference of 1400 to 10000, which reads the
            // start time as milliseconds and allows for a slightly early wake or a slow machine.
            Assert.InRange(new BareSession().getStartTime() - first, 1400, 10000);
        }

        [Fact]
        public void ArgumentsAreQuotedOnlyWhereNeeded()
        {
            // Following Windows command-line rules, "plain" stays bare. "a b" is quoted for its
            // space and the empty string becomes a pair of quotes. In a\"b the backslash is
            // doubled and the quote escaped, and in "c d\" the trailing backslash is doubled so it
            // does not escape the closing quote.
            Assert.Equal(@"plain ""a b"" """" ""a\\\""b"" ""c d\\""", FileTransferSession.EscapeArguments("plain", "a b", "", "a\\\"b", "c d\\"));
            // An argument containing a newline cannot be expressed and is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => FileTransferSession.EscapeArguments("a\nb"));
        }
    }
}
