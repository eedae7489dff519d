// Stand-in for the native conversion engine (OILink.exe) that the OutsideIn client starts. It is
// not the engine: it answers the client's protocol messages over standard input/output from what
// it is sent. It identifies formats by signature (picking entries of the client's own FileFormat
// table), lists and extracts zip entries, and "exports" by writing plain text, HTML, XML or a
// one-page text PDF of the document's text, with redactions and area highlights applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Google.Protobuf;
using oilinkmessages;
using OutsideIn;

namespace OILinkStandIn
{
    internal class Doc
    {
        public byte[] Data;
        public string Name;
        public FileFormat Format;
    }

    internal class Export
    {
        public Doc Source;
        public FileFormat Format;
        public int IoId;
        public List<EXRedactText> Redactions = new List<EXRedactText>();
        public List<Hilite> Hilites = new List<Hilite>();
    }

    public static class Engine
    {
        private const byte PB_CODE_BYTE = 191;
        private static Stream _in;
        private static Stream _out;
        private static long _nextHandle = 1;
        private static readonly Dictionary<long, Doc> _docs = new Dictionary<long, Doc>();
        private static readonly Dictionary<long, Export> _exports = new Dictionary<long, Export>();
        private static int _pulses;

        public static int Main(string[] args)
        {
            _in = Console.OpenStandardInput();
            _out = Console.OpenStandardOutput();
            while (true)
            {
                ToNative msg = Read();
                if (msg == null || msg.Type == ToNative.Types.Type.Exit)
                    return 0;
                try
                {
                    Handle(msg);
                }
                catch (Exception e)
                {
                    Send(new ToClient { Type = ToClient.Types.Type.Errorresponse, ErrorResponse = new ErrorResponse { Code = 18, Error = e.GetType().Name, Message = e.Message } });
                }
            }
        }

        private static void Handle(ToNative m)
        {
            switch (m.Type)
            {
                case ToNative.Types.Type.Starting:
                    Send(new ToClient { Type = ToClient.Types.Type.Imhere, ImHere = new ImHere { ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id } });
                    break;
                case ToNative.Types.Type.Ready:
                    Send(new ToClient { Type = ToClient.Types.Type.Ready });
                    break;
                case ToNative.Types.Type.Coreversioninfo:
                    Send(new ToClient { Type = ToClient.Types.Type.Coreversionresponse, VersionInformation = new CoreVersionInfo { StrVersion = "2024.1.0", BuildDate = "2024-01-15", BuildTime = "12:00:00" } });
                    break;
                case ToNative.Types.Type.Protofileversioninfo:
                    Send(new ToClient
                    {
                        Type = ToClient.Types.Type.Protofileversionresponse,
                        ProtoFileVersionInformation = new ProtoFileVersionInfo
                        {
                            ProtoFileVersion = (int)ProtoFileVersion.Types.VersionId.Protofileversionid,
                            MaxToClientMsgs = Enum.GetValues(typeof(ToClient.Types.Type)).Cast<int>().Max(),
                            MaxToNativeMsgs = Enum.GetValues(typeof(ToNative.Types.Type)).Cast<int>().Max()
                        }
                    });
                    break;
                case ToNative.Types.Type.Figetfileid:
                    Send(new ToClient { Type = ToClient.Types.Type.Figetfileidresponse, FiGetFileIdResponse = new FIGetFileIdResponse { FileId = Identify(ReadSource(m.FiGetFileId.IoId)).GetId() } });
                    break;
                case ToNative.Types.Type.Figetfileidviapath:
                    Send(new ToClient { Type = ToClient.Types.Type.Figetfileidresponse, FiGetFileIdResponse = new FIGetFileIdResponse { FileId = Identify(File.ReadAllBytes(m.FiGetFileIdViaPath.Path)).GetId() } });
                    break;
                case ToNative.Types.Type.Daopendocument:
                    SendHandle(ToClient.Types.Type.Daopendocumentresponse, NewDoc(ReadSource(m.DaOpenDocument.IoId), null));
                    break;
                case ToNative.Types.Type.Dagetfileid:
                {
                    int id = _docs[m.JustHandle.Handle].Format.GetId();
                    Send(new ToClient { Type = ToClient.Types.Type.Dagetfileidresponse, DaGetFileIdResponse = new DAGetFileIdResponse { FileId = id, RawFileId = id } });
                    break;
                }
                case ToNative.Types.Type.Dagettree:
                {
                    var tree = new DAGetTreeResponse();
                    foreach (var entry in Entries(_docs[m.JustHandle.Handle]))
                        tree.TreeNodes.Add(Node(entry));
                    Send(new ToClient { Type = ToClient.Types.Type.Dagettreeresponse, DaGetTreeResponse = tree });
                    break;
                }
                case ToNative.Types.Type.Daopentreerecord:
                {
                    var entry = Entries(_docs[m.DaOpenTreeRecord.Handle])[m.DaOpenTreeRecord.Record];
                    SendHandle(ToClient.Types.Type.Daopentreerecordresponse, NewDoc(ReadEntry(entry), entry.FullName));
                    break;
                }
                case ToNative.Types.Type.Daopensubdocumentbyid:
                {
                    var entry = Entries(_docs[m.DaOpenSubdocumentById.Handle])[m.DaOpenSubdocumentById.Id];
                    SendHandle(ToClient.Types.Type.Daopensubdocumentbyidresponse, NewDoc(ReadEntry(entry), entry.FullName));
                    break;
                }
                case ToNative.Types.Type.Dasavetreerecord:
                {
                    var entry = Entries(_docs[m.DaSaveTreeRecord.Handle])[m.DaSaveTreeRecord.Record];
                    WriteSink(m.DaSaveTreeRecord.IoId, ReadEntry(entry));
                    Send(new ToClient { Type = ToClient.Types.Type.Ok, DaTreeNode = Node(entry) });
                    break;
                }
                case ToNative.Types.Type.Dasaveinputobject:
                    WriteSink(m.DaSaveInputObject.IoId, _docs[m.DaSaveInputObject.Handle].Data);
                    Ok();
                    break;
                case ToNative.Types.Type.Exopenexport:
                {
                    var export = new Export { Source = _docs[m.ExOpenExport.Handle], Format = FileFormat.ForId(m.ExOpenExport.Format), IoId = m.ExOpenExport.IoId };
                    long handle = _nextHandle++;
                    _exports[handle] = export;
                    SendHandle(ToClient.Types.Type.Exopenexportresponse, handle);
                    break;
                }
                case ToNative.Types.Type.Exredacttext:
                    _exports[m.ExRedactText.Handle].Redactions.Add(m.ExRedactText);
                    Ok();
                    break;
                case ToNative.Types.Type.Sethilites:
                    if (_exports.TryGetValue(m.Hilites.Handle, out Export hx))
                        hx.Hilites.AddRange(m.Hilites.HiliteList);
                    Ok();
                    break;
                case ToNative.Types.Type.Exrunexport:
                    RunExport(_exports[m.ExRunExport.Handle]);
                    break;
                case ToNative.Types.Type.Excountpages:
                {
                    Doc doc = _exports.TryGetValue(m.ExCountPages.Handle, out Export ex) ? ex.Source : _docs[m.ExCountPages.Handle];
                    Send(new ToClient { Type = ToClient.Types.Type.Excountpagesresponse, ExCountPagesResponse = new EXCountPagesResponse { DwPageCount = CountPages(doc) } });
                    break;
                }
                case ToNative.Types.Type.Gettoggleslist:
                    Send(new ToClient { Type = ToClient.Types.Type.Gettoggleslistresponse, TogglesListInfo = new TogglesListInfo() });
                    break;
                case ToNative.Types.Type.Acknowledge:
                    break;
                case ToNative.Types.Type.Excloseexport:
                    _exports.Remove(m.JustHandle.Handle);
                    Ok();
                    break;
                case ToNative.Types.Type.Daclosedocument:
                case ToNative.Types.Type.Daclosetreerecord:
                    _docs.Remove(m.JustHandle.Handle);
                    Ok();
                    break;
                default:
                    // options, key/value pairs, stamp images, JSON highlights: taken and kept no further
                    Ok();
                    break;
            }
        }

        private static void RunExport(Export export)
        {
            Pulse();
            string text = Text(export.Source);
            foreach (EXRedactText r in export.Redactions)
            {
                int start = (int)Math.Min(r.StartACC, text.Length), end = (int)Math.Min(r.EndACC, text.Length);
                if (end > start)
                    text = text.Substring(0, start) + (string.IsNullOrEmpty(r.Label) ? new string('X', end - start) : "[" + r.Label + "]") + text.Substring(end);
            }
            var marks = new StringBuilder();
            foreach (Hilite h in export.Hilites.Where(h => h.Area != null))
                marks.AppendLine(string.Format("highlight area section {0} top {1} left {2} width {3} height {4} fill #{5:X2}{6:X2}{7:X2}",
                    h.Area.Section, h.Area.Top, h.Area.Left, h.Area.Width, h.Area.Height, h.Area.FillColor?.Red ?? 0, h.Area.FillColor?.Green ?? 0, h.Area.FillColor?.Blue ?? 0));
            byte[] output = Render(export.Format, text, marks.ToString());
            WriteSink(export.IoId, output);
            Pulse();
            Send(new ToClient
            {
                Type = ToClient.Types.Type.Exrunexportresponse,
                ExRunExportResponse = new EXRunExportResponse { BStatusInfoAvailable = true, DwPageCount = CountPages(export.Source) }
            });
        }

        private static byte[] Render(FileFormat format, string text, string marks)
        {
            string esc = System.Security.SecurityElement.Escape(text);
            if (format == FileFormat.FI_HTML5 || format == FileFormat.FI_HTML || format == FileFormat.FI_SEARCHHTML)
                return Encoding.UTF8.GetBytes("<!DOCTYPE html>\n<html><body><pre>" + esc + "</pre>" + (marks.Length > 0 ? "<!-- " + marks + "-->" : "") + "</body></html>\n");
            if (format.GetDescription().Contains("SEARCHML"))
                return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<searchml><p>" + esc + "</p></searchml>\n");
            if (format == FileFormat.FI_PDF)
                return Pdf(text + (marks.Length > 0 ? "\n" + marks : ""));
            return Encoding.UTF8.GetBytes(text + (marks.Length > 0 ? "\n" + marks : ""));
        }

        private static byte[] Pdf(string text)
        {
            string line = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", "").Replace("\n", ") Tj T* (");
            string content = "BT /F1 11 Tf 14 TL 72 720 Td (" + line + ") Tj ET";
            var objs = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objs.Length; i++)
            {
                offsets.Add(sb.Length);
                sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
            }
            int xref = sb.Length;
            sb.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int o in offsets)
                sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(sb.ToString());
        }

        private static FileFormat Identify(byte[] data)
        {
            if (data.Length == 0)
                return FileFormat.FI_ZERO_BYTE_FILE;
            if (StartsWith(data, "%PDF"))
                return FileFormat.FI_PDF;
            if (StartsWith(data, "PK\u0003\u0004"))
            {
                var names = ZipNames(data);
                if (names.Contains("word/document.xml"))
                    return FileFormat.FI_WINWORD2007;
                return FileFormat.FI_ZIP;
            }
            if (data.Length >= 8 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0)
                return FileFormat.FI_WINWORD97;
            if (StartsWith(data, "{\\rtf"))
                return FileFormat.FI_RTF;
            string head = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 512)).TrimStart().ToLowerInvariant();
            if (head.StartsWith("<!doctype html") || head.StartsWith("<html"))
                return FileFormat.FI_HTML;
            if (data.Any(b => b == 0 || (b < 0x20 && b != 9 && b != 10 && b != 13 && b != 12)))
                return FileFormat.UNMAPPEDSCCFI;
            return data.Any(b => b > 0x7F) ? FileFormat.FI_UTF8 : FileFormat.FI_TEXT;
        }

        private static bool StartsWith(byte[] data, string sig)
        {
            return data.Length >= sig.Length && Enumerable.Range(0, sig.Length).All(i => data[i] == (byte)sig[i]);
        }

        private static List<string> ZipNames(byte[] data)
        {
            using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                return zip.Entries.Select(e => e.FullName).ToList();
        }

        private static List<ZipArchiveEntry> Entries(Doc doc)
        {
            var zip = new ZipArchive(new MemoryStream(doc.Data), ZipArchiveMode.Read);
            return zip.Entries.ToList();
        }

        private static byte[] ReadEntry(ZipArchiveEntry entry)
        {
            using (var s = entry.Open())
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static DATreeNode Node(ZipArchiveEntry entry)
        {
            return new DATreeNode
            {
                Name = entry.FullName,
                Size = (int)entry.Length,
                Time = DosTime(entry.LastWriteTime.DateTime),
                IsDirectory = entry.FullName.EndsWith("/")
            };
        }

        /// <summary>
        /// The DOS packed date and time that archive nodes carry: years since 1980, month, day,
        /// hour, minute and seconds halved.
        /// </summary>
        private static int DosTime(DateTime t)
        {
            return ((t.Year - 1980) << 25) | (t.Month << 21) | (t.Day << 16) | (t.Hour << 11) | (t.Minute << 5) | (t.Second / 2);
        }

        private static string Text(Doc doc)
        {
            if (doc.Format == FileFormat.FI_WINWORD2007)
            {
                var entry = Entries(doc).First(e => e.FullName == "word/document.xml");
                string xml = Encoding.UTF8.GetString(ReadEntry(entry));
                var paragraphs = Regex.Split(xml, "</w:p>").Select(p => string.Concat(Regex.Matches(p, "<w:t(?: [^>]*)?>([^<]*)</w:t>").Cast<Match>().Select(x => x.Groups[1].Value)));
                return System.Net.WebUtility.HtmlDecode(string.Join("\n", paragraphs).TrimEnd('\n'));
            }
            if (doc.Format == FileFormat.FI_ZIP)
                return string.Join("\n", Entries(doc).Select(e => e.FullName));
            if (doc.Format == FileFormat.FI_PDF)
            {
                string raw = Encoding.GetEncoding("ISO-8859-1").GetString(doc.Data);
                return string.Join("\n", Regex.Matches(raw, @"\(((?:\\.|[^\\)])*)\)\s*Tj").Cast<Match>().Select(x => Regex.Replace(x.Groups[1].Value, @"\\(.)", "$1")));
            }
            return Encoding.UTF8.GetString(doc.Data);
        }

        private static long CountPages(Doc doc)
        {
            if (doc.Format == FileFormat.FI_PDF)
                return Math.Max(1, Regex.Matches(Encoding.GetEncoding("ISO-8859-1").GetString(doc.Data), @"/Type\s*/Page(?!s)").Count);
            string text = Text(doc);
            int pages = text.Split('\f').Sum(part => Math.Max(1, (part.Split('\n').Length + 49) / 50));
            return pages;
        }

        private static long NewDoc(byte[] data, string name)
        {
            long handle = _nextHandle++;
            _docs[handle] = new Doc { Data = data, Name = name, Format = Identify(data) };
            return handle;
        }

        private static void SendHandle(ToClient.Types.Type type, long handle)
        {
            Send(new ToClient { Type = type, JustHandle = new JustHandle { Handle = handle } });
        }

        private static void Ok()
        {
            Send(new ToClient { Type = ToClient.Types.Type.Ok });
        }

        private static void Pulse()
        {
            Send(new ToClient { Type = ToClient.Types.Type.Pulsemessage, PulseMessageInfo = new PulseMessageInfo { NumPulsesCollected = ++_pulses } });
            Expect(ToNative.Types.Type.Acknowledge);
        }

        /// <summary>Reads a whole source the client registered under ioId.</summary>
        private static byte[] ReadSource(int ioId)
        {
            Send(new ToClient { Type = ToClient.Types.Type.Iogetfilesize, JustIoId = new JustIoId { IoId = ioId } });
            long size = Expect(ToNative.Types.Type.Iogetfilesizeresponse).IoGetFileSizeResponse.Size;
            var ms = new MemoryStream();
            while (ms.Length < size)
            {
                int want = (int)Math.Min(0x8000, size - ms.Length);
                Send(new ToClient { Type = ToClient.Types.Type.Ioreadbytes, IoReadBytes = new IOReadBytes { IoId = ioId, Position = ms.Length, Count = want } });
                int got = Expect(ToNative.Types.Type.Iodata).IoData.Count;
                byte[] bytes = ReadRaw(got);
                ms.Write(bytes, 0, bytes.Length);
                if (got == 0)
                    break;
            }
            return ms.ToArray();
        }

        /// <summary>Writes data to a sink the client registered under ioId, then ends it.</summary>
        private static void WriteSink(int ioId, byte[] data)
        {
            Send(new ToClient { Type = ToClient.Types.Type.Ioopen, JustIoId = new JustIoId { IoId = ioId } });
            Expect(ToNative.Types.Type.Acknowledge);
            for (int pos = 0; pos < data.Length; pos += 0x8000)
            {
                int count = Math.Min(0x8000, data.Length - pos);
                Send(new ToClient { Type = ToClient.Types.Type.Iowritebytes, IoWriteBytes = new IOWriteBytes { IoId = ioId, Position = pos, Count = count } }, data, pos, count);
                Expect(ToNative.Types.Type.Acknowledge);
            }
            Send(new ToClient { Type = ToClient.Types.Type.Iodataeof, IoDataEof = new IODataEof { IoId = ioId } });
            Expect(ToNative.Types.Type.Acknowledge);
        }

        private static ToNative Expect(ToNative.Types.Type type)
        {
            ToNative m = Read();
            if (m == null)
                throw new EndOfStreamException("client closed the channel");
            if (m.Type != type)
                throw new InvalidDataException("expected " + type + ", got " + m.Type);
            return m;
        }

        private static ToNative Read()
        {
            byte[] header = ReadRaw(5);
            if (header.Length < 5)
                return null;
            if (header[0] != PB_CODE_BYTE)
                throw new InvalidDataException("bad message header");
            return ToNative.Parser.ParseFrom(ReadRaw(BitConverter.ToInt32(header, 1)));
        }

        private static byte[] ReadRaw(int count)
        {
            byte[] buf = new byte[count];
            int total = 0;
            while (total < count)
            {
                int n = _in.Read(buf, total, count - total);
                if (n <= 0)
                    break;
                total += n;
            }
            if (total < count)
                Array.Resize(ref buf, total);
            return buf;
        }

        private static void Send(ToClient m, byte[] raw = null, int offset = 0, int count = 0)
        {
            byte[] body = m.ToByteArray();
            byte[] header = new byte[5];
            header[0] = PB_CODE_BYTE;
            Array.Copy(BitConverter.GetBytes(body.Length), 0, header, 1, 4);
            _out.Write(header, 0, 5);
            _out.Write(body, 0, body.Length);
            if (raw != null)
                _out.Write(raw, offset, count);
            _out.Flush();
        }
    }
}
