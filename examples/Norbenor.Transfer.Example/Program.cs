// Example for 058 Norbenor.Transfer: starts a transfer through FaspManager (which launches the
// ascp.exe stand-in from stubs/ascp), watches its session and file events, changes its rate, reads
// its stats, then starts a second, slow transfer and cancels it.
using System;
using System.IO;
using System.Threading;
using Norbenor.Transfer;

internal static class Program
{
    private sealed class PrintingListener : FileTransferListener
    {
        private readonly string label;
        /// <summary>
        /// ManualResetEvents stay set once set, so a wait that begins after the event still
        /// returns.
        /// </summary>
        public readonly ManualResetEvent Started = new ManualResetEvent(false);
        public readonly ManualResetEvent FileStarted = new ManualResetEvent(false);
        public readonly ManualResetEvent Ended = new ManualResetEvent(false);

        public PrintingListener(string label) => this.label = label;

        public void fileSessionEvent(TransferEvent evnt, SessionStats s, FileStats f)
        {
            // PROGRESS events are left out of the output but still reach the checks below.
            if (evnt != TransferEvent.PROGRESS)
            {
                Console.WriteLine($"[{label}] {evnt,-17} state={s.State,-12} rate={s.TargetRateKbps}kbps bytes={s.TotalTransferredBytes}" +
                    (f != null ? $" file={Path.GetFileName(f.name)} {f.writtenBytes}/{f.sizeBytes} {f.state}" : ""));
            }
            if (evnt == TransferEvent.SESSION_START) Started.Set();
            if (evnt == TransferEvent.FILE_START) FileStarted.Set();
            // Either a normal stop or an error ends the session wait.
            if (evnt == TransferEvent.SESSION_STOP || evnt == TransferEvent.SESSION_ERROR) Ended.Set();
        }
    }

    private static int Main()
    {
        string work = Path.Combine(Path.GetTempPath(), "norbenor-example-" + Guid.NewGuid().ToString("N"));
        string outDir = Path.Combine(work, "received");
        Directory.CreateDirectory(outDir);
        // 48 × 1024 = 49152 bytes, 32 × 1024 = 32768 bytes, 1024 × 1024 = 1048576 bytes.
        string a = WriteFile(work, "report.txt", 48 * 1024);
        string b = WriteFile(work, "scan.bin", 32 * 1024);
        string big = WriteFile(work, "archive.bin", 1024 * 1024);

        // The ascp path is set before the manager is first obtained.
        Norbenor.Transfer.Environment.setFaspScpPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ascp.exe"));
        FaspManager fm = FaspManager.getInstance();
        // References are kept after completion so getSessionStats still answers for an ended
        // session; each one is removed explicitly.
        fm.AutoRemoveCompletedTransferReferences = false;
        Console.WriteLine("FaspManager " + fm.getReleaseVersion() + " running: " + fm.isRunning());

        // 1. two files at 1000 kbps, raised to 4000 kbps once the first file has started
        var first = new PrintingListener("first");
        string id1 = fm.startTransfer(Order(outDir, 1000, a, b), first);
        // The wait result is ignored: after 10 s the rate is changed whether or not a file has
        // started.
        first.FileStarted.WaitOne(10000);
        fm.setRate(id1, 4000, 100, Policy.FIXED);
        if (!first.Ended.WaitOne(30000)) { Console.WriteLine("first transfer did not end"); return 1; }
        SessionStats s1 = fm.getSessionStats(id1);
        Console.WriteLine($"first: {s1.State}, files complete {s1.FilesComplete}, bytes {s1.TotalTransferredBytes}, target rate {s1.TargetRateKbps} kbps, policy {s1.Policy}");
        Console.WriteLine("copies: " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(outDir), f => Path.GetFileName(f) + " " + new FileInfo(f).Length)));
        fm.removeTransferReference(id1);

        // 2. one large file at 200 kbps, cancelled once it is under way
        var second = new PrintingListener("second");
        // At 200 kbps, the 1048576-byte file takes about 40 s, so the cancel lands mid-transfer.
        string id2 = fm.startTransfer(Order(outDir, 200, big), second);
        second.FileStarted.WaitOne(10000);
        // Lets some bytes be written before the cancel.
        Thread.Sleep(500);
        fm.cancelTransfer(id2);
        if (!second.Ended.WaitOne(30000)) { Console.WriteLine("second transfer did not end"); return 1; }
        SessionStats s2 = fm.getSessionStats(id2);
        Console.WriteLine($"second: {s2.State}, error {s2.ErrorCode} '{s2.ErrorDescription}', bytes {s2.TotalTransferredBytes} of {new FileInfo(big).Length}");

        // The manager is destroyed before its working files are deleted.
        FaspManager.destroy();
        Directory.Delete(work, true);
        return 0;
    }

    private static JobOrder Order(string outDir, int rateKbps, params string[] files)
    {
        var source = new LocalFileLocation();
        foreach (string file in files) source.addPath(file);
        var destination = new RemoteFileLocation("127.0.0.1", "example", "example-password");
        destination.addPath(outDir);
        var xfer = new XferParams { targetRateKbps = rateKbps, minimumRateKbps = 0 };
        return new JobOrder(source, destination, xfer);
    }

    private static string WriteFile(string dir, string name, int size)
    {
        string path = Path.Combine(dir, name);
        var data = new byte[size];
        // Seeding with the size gives the same bytes on every run for a given size.
        new Random(size).NextBytes(data);
        File.WriteAllBytes(path, data);
        return path;
    }
}
