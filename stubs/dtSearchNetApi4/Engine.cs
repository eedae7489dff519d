// Stand-in for the dtSearch Engine .NET API (native engine, not served by any registry). A plain
// stand-in: FileConverter detects only plain text, HTML and RTF by their first bytes and hands
// their text back as it is; every other input is reported through Errors as not convertible,
// as the engine does for a type it cannot read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace dtSearch.Engine
{
    public enum TypeId
    {
        None = 0, Ole, TxtHtml, TxtRtf, it_HTML, it_RTF, Image, Rar, RarEncrypted, SevenZip, SevenZipEncrypted,
        UnixCompress, XorEncrypted, ZipEncrypted, Ttf, Midi, Mp3, Mpeg, MicrosoftWindowsMedia, CursorTabletFormat,
        EDbExchange, GifUnsupported, JpegUnsupported, PngUnsupported, it_Ansi, it_Unicode, it_Utf8,
        Parser_GpsLocations, Parser_IPhoneAddress, Parser_IPhoneFaceBook, Parser_IPhoneFlurry, Parser_IPhonePlist,
        Parser_IPhoneTwitter, Parser_IPhoneVMail, Parser_IPhoneWebScale, Parser_IPhone_imessages,
        Parser_IPhonecall_history, Parser_IPhonefb_credentials, Parser_IPhonefb_friends, Parser_IPhonefb_traffic,
        Parser_IPhonefsq_checkins, Parser_IPhonefsq_credentials, Parser_IPhonefsq_venues, Parser_IPhonegoog_credentials,
        Parser_IPhonekik_credentials, Parser_IPhonekik_friends, Parser_IPhonekik_fssearchresult, Parser_IPhonekik_grpmembers,
        Parser_IPhonekik_grpprofile, Parser_IPhonekik_grpsettings, Parser_IPhonekik_kikscanresult,
        Parser_IPhonekik_storykik_messages, Parser_IPhonekik_userslocations, Parser_IPhoneotter_msg,
        Parser_IPhonesnapchat_app_state, Parser_IPhonesnapchat_cachemessages, Parser_IPhonesnapchat_friends,
        Parser_IPhonesnapchat_friendsfeed, Parser_IPhonesnapchat_login_signup, Parser_IPhonetwitt_credentials,
        Parser_IPhonetwitt_folllowers, Parser_IPhonetwitt_traffic, Parser_IPhonetwitt_tweets,
        Parser_IPhonewhatsapp_contacts, Parser_IPhonewhatsapp_msg, Parser_IPhonewhatsapp_registration,
        Parser_IXVAROTalkDatFile, Parser_IphoneTwitter2
    }

    public enum OutputFormats { Text = 0, TextUnicodeBigEndian = 1, Html = 2, Utf8 = 3 }

    [Flags]
    public enum ConvertFlags { None = 0, DetectOnly = 1 }

    public enum ErrorCodes { Ok = 0, NotFound = 1, Converting = 2, EncryptedFile = 3, EngineNotPresent = 4 }

    [Flags]
    public enum BinaryFilesSettings { Skip = 0, AutoDetect = 1, ByContent = 2, Filter = 4 }

    [Flags]
    public enum FieldFlags { None = 0, AdvancedFileConverterAndFilteringSettings = 1, FileConverterSupportNotSufficientMemory = 2 }

    public partial class JobErrorInfo
    {
        private readonly List<Tuple<int, string, string>> _items = new List<Tuple<int, string, string>>();
        public int Count => _items.Count;
        public int Code(int i) => _items[i].Item1;
        public string Arg1(int i) => _items[i].Item2;
        public string Arg2(int i) => _items[i].Item3;
        public string Message(int i) => ((ErrorCodes)_items[i].Item1) + ": " + _items[i].Item2;
        internal void Add(ErrorCodes code, string a1, string a2) => _items.Add(Tuple.Create((int)code, a1, a2));
    }

    public partial class Server
    {
        public static string EnginePath { get; private set; }
        public static void SetEnginePath(string path) { EnginePath = path; }
    }

    public partial class Options
    {
        public BinaryFilesSettings BinaryFiles { get; set; }
        public FieldFlags FieldFlags { get; set; }
        public string HomeDir { get; set; }
        public string FileTypeTableFile { get; set; }
        /// <summary>
        /// Saves nothing in this stub, whereas dtSearch applies the saved options to the engine.
        /// </summary>
        public void Save() { }
    }

    public partial class FileConverter : IDisposable
    {
        public string InputFile { get; set; }
        public byte[] InputBytes { get; set; }
        public int InputTypeId { get; set; }
        public int[] Hits { get; set; }
        public bool OutputToString { get; set; }
        public OutputFormats OutputFormat { get; set; }
        public int OutputStringMaxSize { get; set; }
        public string OutputFile { get; set; }
        public string OutputString { get; private set; }
        public ConvertFlags Flags { get; set; }
        public TypeId DetectedTypeId { get; private set; }
        public JobErrorInfo Errors { get; } = new JobErrorInfo();

        public void Execute()
        {
            byte[] data = InputBytes ?? (InputText != null ? Encoding.UTF8.GetBytes(InputText) : null);
            if (data == null)
            {
                if (InputFile == null || !File.Exists(InputFile)) { Errors.Add(ErrorCodes.NotFound, InputFile, null); return; }
                data = File.ReadAllBytes(InputFile);
            }
            DetectedTypeId = InputTypeId != 0 ? (TypeId)InputTypeId : Detect(data);
            if ((Flags & ConvertFlags.DetectOnly) != 0) return;
            if (DetectedTypeId != TypeId.TxtHtml && DetectedTypeId != TypeId.TxtRtf && DetectedTypeId != TypeId.it_HTML
                && DetectedTypeId != TypeId.it_RTF && DetectedTypeId != TypeId.it_Ansi && DetectedTypeId != TypeId.it_Utf8)
            {
                Errors.Add(ErrorCodes.Converting, InputFile, "the dtSearch engine is not present");
                return;
            }
            var text = Encoding.UTF8.GetString(data);
            if (OutputStringMaxSize > 0 && text.Length > OutputStringMaxSize) text = text.Substring(0, OutputStringMaxSize);
            // OutputFormat is ignored for string output and only picks the file encoding, whereas
            // dtSearch converts the input to the chosen format, such as HTML.
            if (OutputToString) OutputString = text;
            else if (OutputFile != null) File.WriteAllText(OutputFile, text, OutputFormat == OutputFormats.TextUnicodeBigEndian ? Encoding.BigEndianUnicode : Encoding.UTF8);
        }

        private static TypeId Detect(byte[] data)
        {
            var head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 256)).TrimStart().ToLowerInvariant();
            if (head.StartsWith("{\\rtf")) return TypeId.TxtRtf;
            if (head.StartsWith("<html") || head.StartsWith("<!doctype html")) return TypeId.TxtHtml;
            for (int i = 0; i < Math.Min(data.Length, 4096); i++)
                if (data[i] == 0 || (data[i] < 9)) return TypeId.None;
            return data.Length == 0 ? TypeId.None : TypeId.it_Utf8;
        }

        public void Dispose() { }
    }
}
