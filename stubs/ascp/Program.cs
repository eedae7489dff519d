// Stand-in for ascp.exe, the outside high-speed transfer client that Norbenor.Transfer's
// FaspManager starts (no registry serves it). It takes the same command line, connects to the
// manager's management port on 127.0.0.1 and speaks its message format (INIT, SESSION, STATS,
// STOP, FILEERROR, NOTIFICATION, ERROR, DONE; it obeys RATE, CANCEL, START and DONE). The
// "remote" side is this machine: each source file is copied to the destination folder, paced
// by the target rate, and reported as it goes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Ascp
{
    internal static class Program
    {
        private const int ChunkSize = 16 * 1024;

        private static readonly object sync = new object();
        private static Socket mgmt;
        private static string userStr = "";
        private static string direction = "Send";
        private static string host = "";
        private static string user = "";
        private static string adaptive = "Adaptive";
        private static long rateKbps = 10000;
        private static long minRateKbps = 0;
        private static bool keepalive;
        private static bool cancelled;
        private static bool doneRequested;
        private static readonly Queue<KeyValuePair<string, string>> pending = new Queue<KeyValuePair<string, string>>();
        private static long transferBytes;
        private static int attempted, passed, failed;
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        private static int Main(string[] args)
        {
            int port = 0;
            string fileList = null;
            bool pairs = false;
            string tags = "{}";
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a.StartsWith("-Ms")) port = int.Parse(a.Substring(3));
                else if (a.StartsWith("-M")) port = int.Parse(a.Substring(2));
                else if (a == "-u") userStr = args[++i];
                else if (a == "--mode") direction = args[++i] == "recv" ? "Receive" : "Send";
                else if (a == "--user") user = args[++i];
                else if (a == "--host") host = args[++i];
                else if (a == "--keepalive") keepalive = true;
                else if (a == "--tags64") tags = Encoding.UTF8.GetString(Convert.FromBase64String(args[++i]));
                else if (a.StartsWith("--file-pair-list=")) { fileList = a.Substring(17); pairs = true; }
                else if (a.StartsWith("--file-list=")) fileList = a.Substring(12);
                else if (a.StartsWith("-l")) rateKbps = long.Parse(a.Substring(2).TrimEnd('%'));
                else if (a.StartsWith("-m")) minRateKbps = long.Parse(a.Substring(2).TrimEnd('%'));
                else if (a.StartsWith("--policy=")) adaptive = a.Substring(9) == "fixed" ? "Fixed" : a.Substring(9) == "low" ? "Trickle" : "Adaptive";
                else if (a == "-C" || a == "-i" || a == "-L" || a == "-R" || a == "-c" || a == "-k" || a == "-E" || a == "--symbolic-links") i++;
                else if (!a.StartsWith("-")) rest.Add(a);
            }
            // The -C, -i, -L, -R, -c, -k, -E and --symbolic-links values are skipped unread above,
            // where the real client acts on them.
            string destRoot = rest.Count > 0 ? rest[rest.Count - 1] : "";

            if (port == 0)
            {
                Console.Error.WriteLine("ascp: no management port given (-M)");
                return 2;
            }

            if (fileList != null)
            {
                string[] lines = File.ReadAllLines(fileList);
                for (int i = 0; i < lines.Length; i++)
                {
                    string src = lines[i];
                    string dst = pairs && i + 1 < lines.Length ? lines[++i] : Path.GetFileName(src);
                    pending.Enqueue(new KeyValuePair<string, string>(src, dst));
                }
            }

            try
            {
                mgmt = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mgmt.Connect(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("ascp: cannot reach the management port " + port + ": " + e.Message);
                return 3;
            }

            var norbenor = (JObject.Parse(tags)["norbenor"] as JObject) ?? new JObject();
            string cookie = System.Environment.GetEnvironmentVariable("NORBENOR_SCP_COOKIE");
            Send("INIT",
                "UserStr", userStr,
                "XferId", (string)norbenor["xfer_id"] ?? Guid.Empty.ToString(),
                "XferRetry", ((int?)norbenor["xfer_retry"] ?? 0).ToString(),
                "Direction", direction,
                "Host", host,
                "User", user,
                "Cookie", cookie ?? "",
                "Tags", JObject.Parse(tags).ToString(Newtonsoft.Json.Formatting.None));

            var reader = new Thread(ReadManagerMessages) { IsBackground = true };
            reader.Start();

            Send("SESSION",
                "SessionId", Guid.NewGuid().ToString(),
                "Destination", destRoot,
                "Rate", rateKbps.ToString(),
                "MinRate", minRateKbps.ToString(),
                "Adaptive", adaptive,
                "Encryption", "No");

            while (true)
            {
                KeyValuePair<string, string> next;
                lock (sync)
                {
                    while (!cancelled && pending.Count == 0 && keepalive && !doneRequested)
                    {
                        Monitor.Wait(sync);
                    }
                    if (cancelled || pending.Count == 0)
                    {
                        break;
                    }
                    next = pending.Dequeue();
                }
                // Copies on this machine, unlike the real client, which sends to the remote host;
                // --host is only reported in INIT.
                CopyFile(next.Key, Path.Combine(destRoot, next.Value));
            }

            bool wasCancelled;
            lock (sync) wasCancelled = cancelled;
            if (wasCancelled)
            {
                Send("ERROR", "Code", "15", "Description", "Cancelled by the manager");
            }
            else
            {
                Send("DONE",
                    "TransferBytes", transferBytes.ToString(),
                    "FileBytes", transferBytes.ToString(),
                    "Elapsedusec", ElapsedUsec(),
                    "TransfersAttempted", attempted.ToString(),
                    "TransfersPassed", passed.ToString(),
                    "TransfersFailed", failed.ToString());
            }
            try { mgmt.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            mgmt.Close();
            return 0;
        }

        /// <summary>
        /// Copies one file in chunks, sleeping after each chunk as long as the current target rate
        /// asks for, and reports STATS per chunk and STOP at the end.
        /// </summary>
        private static void CopyFile(string source, string destination)
        {
            attempted++;
            long size;
            try
            {
                size = new FileInfo(source).Length;
                string dir = Path.GetDirectoryName(destination);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            }
            catch (Exception e)
            {
                failed++;
                Send("FILEERROR", "File", source, "Code", "2", "Description", e.Message);
                return;
            }

            long written = 0;
            var buffer = new byte[ChunkSize];
            try
            {
                using (var input = File.OpenRead(source))
                using (var output = File.Create(destination))
                {
                    Send("STATS", "File", source, "Size", size.ToString(), "StartByte", "0", "Written", "0", "Bytescont", "0",
                        "TransferBytes", transferBytes.ToString(), "FileBytes", transferBytes.ToString(), "Elapsedusec", ElapsedUsec());
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (sync)
                        {
                            if (cancelled) return;
                        }
                        output.Write(buffer, 0, n);
                        written += n;
                        transferBytes += n;
                        long rate;
                        lock (sync) rate = Math.Max(1, rateKbps);
                        // Sleeping stands in for the real client's rate control. Bits divided by
                        // kbps gives milliseconds, so a 16 KiB chunk at 10000 kbps waits 131072 /
                        // 10000 = 13 ms, capped at 5 s.
                        Thread.Sleep((int)Math.Min(5000, n * 8L / rate));
                        Send("STATS", "File", source, "Size", size.ToString(), "Written", written.ToString(), "Bytescont", written.ToString(),
                            "TransferBytes", transferBytes.ToString(), "FileBytes", transferBytes.ToString(), "Rate", rate.ToString(), "Elapsedusec", ElapsedUsec());
                    }
                }
            }
            catch (IOException e)
            {
                failed++;
                Send("FILEERROR", "File", source, "Code", "4", "Description", e.Message);
                return;
            }
            passed++;
            Send("STOP", "File", source, "Size", size.ToString(), "Written", written.ToString(), "Bytescont", written.ToString(),
                "TransferBytes", transferBytes.ToString(), "FileBytes", transferBytes.ToString(), "Elapsedusec", ElapsedUsec());
        }

        /// <summary>
        /// Reads the manager's messages (header line, "Key: value" lines, blank line) and acts on
        /// RATE, CANCEL, START and DONE.
        /// </summary>
        private static void ReadManagerMessages()
        {
            var buffer = new byte[8192];
            string text = "";
            try
            {
                int n;
                while ((n = mgmt.Receive(buffer)) > 0)
                {
                    text += Encoding.UTF8.GetString(buffer, 0, n);
                    int end;
                    while ((end = text.IndexOf("\n\n", StringComparison.Ordinal)) >= 0)
                    {
                        Handle(text.Substring(0, end));
                        text = text.Substring(end + 2);
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static void Handle(string message)
        {
            var fields = new Dictionary<string, string>();
            foreach (string line in message.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            fields.TryGetValue("Type", out string type);
            lock (sync)
            {
                switch (type)
                {
                    case "RATE":
                        if (fields.TryGetValue("Rate", out string r)) rateKbps = long.Parse(r);
                        if (fields.TryGetValue("MinRate", out string m)) minRateKbps = long.Parse(m);
                        if (fields.TryGetValue("Adaptive", out string p)) adaptive = p;
                        Send("NOTIFICATION", "Rate", rateKbps.ToString(), "MinRate", minRateKbps.ToString(), "Adaptive", adaptive);
                        break;
                    case "CANCEL":
                        cancelled = true;
                        break;
                    case "START":
                        fields.TryGetValue("Source", out string src);
                        fields.TryGetValue("Destination", out string dst);
                        pending.Enqueue(new KeyValuePair<string, string>(src, string.IsNullOrEmpty(dst) ? Path.GetFileName(src) : dst));
                        break;
                    case "DONE":
                        // "Operation: Linger" finishes what is queued first; a plain DONE stops now.
                        doneRequested = true;
                        if (!fields.TryGetValue("Operation", out string op) || op != "Linger") pending.Clear();
                        break;
                }
                Monitor.PulseAll(sync);
            }
        }

        private static string ElapsedUsec() => (clock.ElapsedTicks * 1000000L / Stopwatch.Frequency).ToString();

        private static void Send(string type, params string[] keyValues)
        {
            var text = new StringBuilder("FASPMGR 2\nType: " + type + "\n");
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                text.Append(keyValues[i]).Append(": ").Append(keyValues[i + 1]).Append('\n');
            }
            text.Append('\n');
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            lock (mgmt)
            {
                mgmt.Send(bytes);
            }
        }
    }
}
