using System;
using System.IO;
using System.Reflection;
using System.Text;
using dtSearch.Engine;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.EdaCommon;

namespace IXVARO.Dps.Content
{
    /// <summary>
    /// Extracts text with the dtSearch file converter. Every entry point first detects the file
    /// type and silently returns without output when the type is on the exclusion list.
    /// </summary>
    public class DtSearchFileConverter : IContentProvider
    {
        /// <summary>
        /// Starts empty so the constructor's Configure call saves options without a home directory
        /// until ConfigDir is set.
        /// </summary>
        private string _configDir = string.Empty;

        public DtSearchFileConverter()
        {
            IncludeMetadata = false;
            MaxContentBuffer = 0;
            // Options are saved here and again whenever ConfigDir changes, so the engine always
            // carries the latest directory.
            this.Configure();
        }

        public string ConfigDir
        {
            get { return _configDir; }
            set
            {
                // Comparison ignores case and a trailing backslash, so "C:\Cfg\" and "c:\cfg"
                // count as the same and do not reconfigure. A null value throws here.
                if (value.ToLower().StripBackslash() == _configDir.ToLower().StripBackslash())
                    return;

                _configDir = value;
                Configure();
            }
        }


        /// <summary>
        /// Gets the version of the underlying dtSearch engine being used (ie 7.19.22.0)
        /// </summary>
        public static Version DtEngineVersion
        {
            get
            {
                // Read from the assembly that defines Server, so it reports the engine assembly
                // actually loaded.
                var aAssembly = Assembly.GetAssembly(typeof(Server));
                var aName = aAssembly.GetName();
                var aVersion = aName.Version;

                return aVersion;
            }
        }

        public bool IncludeMetadata { get; set; }
        /// <summary>
        /// Zero means ExtractToItemFile never keeps content in memory, because no file length is
        /// below zero.
        /// </summary>
        public int MaxContentBuffer { get; set; }

        public void FromFile(string inputFile, string outputFile)
        {
            // Without an override here, the type comes only from content detection.
            var type = this.DetectType(inputFile);
            if (ExcludeType(type))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputFile = inputFile;
                ExtractToFile(fc, outputFile);
            }
        }

        public void FromBuffer(byte[] inputBuffer, string outputFile)
        {
            var type = this.DetectType(inputBuffer);
            if (ExcludeType(type))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputBytes = inputBuffer;
                ExtractToFile(fc, outputFile);
            }

        }

        
        /// <summary>
        /// Type exclusion honours the document's type override and records the excluded type on the
        /// document.
        /// </summary>
        public void FromFile(DpsDocument doc, string inputFile)
        {
            if (this.ExcludeType(doc, inputFile))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputFile = inputFile;

                ExtractToItem(fc, doc);
            }
        }

        public void FromFile(DpsDocument doc, string inputFile, string outputFile)
        {
            if (this.ExcludeType(doc, inputFile))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputFile = inputFile;

                ExtractToItemFile(fc, doc, outputFile);
            }
        }

        public void FromBuffer(DpsDocument doc, byte[] inputBuffer)
        {
            if (this.ExcludeType(doc, inputBuffer))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputBytes = inputBuffer;
                ExtractToItem(fc, doc);
            }
        }

        public void FromBuffer(DpsDocument doc, byte[] inputBuffer, string outputFile)
        {
            if (this.ExcludeType(doc, inputBuffer))
                return;

            using (var fc = new FileConverter())
            {
                fc.InputBytes = inputBuffer;
                ExtractToItemFile(fc, doc, outputFile);
            }
        }

        private void ExtractToItem(FileConverter fc, DpsDocument doc)
        {
            // The converter is given a one-element hit array in every extraction path.
            fc.Hits = new int[1];
            fc.OutputToString = true;
            fc.OutputFormat = OutputFormats.TextUnicodeBigEndian;
            // Caps the string output length; with the default of zero the converter receives a
            // zero limit.
            fc.OutputStringMaxSize = MaxContentBuffer;

            // The override forces the converter's input type instead of letting it detect one.
            if (doc.DtSearchFileTypeOverride != TypeId.None)
                fc.InputTypeId = (int) doc.DtSearchFileTypeOverride;

            fc.Execute();

            // Whitespace-only output counts as no valid content. This flag also decides whether
            // encryption errors are ignored.
            doc.HasValidContent = !string.IsNullOrWhiteSpace(fc.OutputString);

            // Content is stored even when the converter later reports errors, so the document
            // keeps partial text if an exception is thrown.
            SetContentInItem(fc.OutputString, doc);


            if (fc.Errors.Count > 0)
                EvalConverterExceptions(fc, doc.HasValidContent);
        }

        /// <summary>
        /// With IncludeMetadata the headers go inside the content. Otherwise they are kept apart,
        /// and emails get no separate headers assigned here.
        /// </summary>
        private void SetContentInItem(string content, DpsDocument doc)
        {
            doc.Content = content;

            if (IncludeMetadata)
            {
                doc.Content = ContentHeaders.AddHeaderToContent(doc.Content, ContentHeaders.GetContentHeaders(doc));
            }
            else
            {
                if (!(doc is DpsEmail))
                    doc.ContentHeaders = ContentHeaders.GetContentHeaders(doc);
            }
            // Size is measured after headers are added, so it counts the header text too.
            doc.ContentSize = doc.Content.Length;
            doc.IsContentInStorage = false;
        }

        private void ExtractToItemFile(FileConverter fc, DpsDocument doc, string outputFile)
        {
            fc.Hits = new int[1];
            // Any older output file is removed first so the converter writes into a new file.
            Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
            if (File.Exists(outputFile))
                File.Delete(outputFile);

            fc.OutputToString = false;
            fc.OutputFormat = OutputFormats.TextUnicodeBigEndian;

            if (doc.DtSearchFileTypeOverride != TypeId.None)
                fc.InputTypeId = (int) doc.DtSearchFileTypeOverride;

            // Headers are computed before conversion so they exist for the storage path whichever
            // branch runs.
            string meta = ContentHeaders.GetContentHeaders(doc);
            string tempfile = string.Empty;
            if (IncludeMetadata)
            {
                // write file content to a temp location first
                tempfile = Path.Combine(PathUtils.GetTempPath(), Path.GetRandomFileName());
                fc.OutputFile = tempfile;
            }
            else
            {
                fc.OutputFile = outputFile;
            }

            fc.Execute();

            // Checked before the file is read or moved. The file is fc.OutputFile, which is the
            // temp file when metadata is included.
            doc.HasValidContent = ValidateExtractedContentFile(fc.OutputFile);

            var fi = new FileInfo(fc.OutputFile);

            // Files smaller than MaxContentBuffer bytes are kept in memory and the file is
            // removed. Larger ones, or any file when the limit is 0, go to storage.
            if (fi.Length < MaxContentBuffer)
            {
                var content = File.ReadAllText(fc.OutputFile);
                SetContentInItem(content, doc);

                // A failed delete is ignored because the content is already on the document.
                try
                {
                    File.Delete(fc.OutputFile);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                SetContentInFile(doc, outputFile, meta, tempfile);
            }

            if (fc.Errors.Count > 0)
                EvalConverterExceptions(fc, doc.HasValidContent);
        }

        /// <summary>
        /// Moves extracted text to outputFile. When metadata is wanted, the headers are prepended
        /// from the temp file. Headers are stored separately only when they were not embedded.
        /// </summary>
        private void SetContentInFile(DpsDocument doc, string outputFile, string meta, string tempFile)
        {
            if (IncludeMetadata)
            {
                if (meta.Length > 0)
                {
                    using (var inFs = new FileStream(tempFile, FileMode.Open, FileAccess.Read,  FileShare.Read))
                    {
                        // OpenOrCreate does not truncate, but ExtractToItemFile deleted any
                        // existing outputFile beforehand.
                        using (var outFs = new FileStream(outputFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                        {
                            ContentHeaders.AddHeaderToContentFile(outFs, inFs, meta);
                        }
                    }
                    File.Delete(tempFile);
                }
                else
                    File.Move(tempFile, outputFile);

                doc.ContentHeaders = string.Empty;
            }
            else
            {
                doc.ContentHeaders = meta;
            }

            doc.IsContentInStorage = true;
            doc.ContentStorage = outputFile;
            // Size here is in bytes of the stored file, unlike the character count used for
            // in-memory content.
            doc.ContentSize = new FileInfo(outputFile).Length;
        }

        private static void ExtractToFile(FileConverter fc, string outputFile)
        {
            fc.Hits = new int[1];

            // Creates the parent folder, because the converter writes to outputFile directly.
            var outDir = Directory.GetParent(outputFile);
            Directory.CreateDirectory(outDir.ToString());

            fc.OutputToString = false;
            fc.OutputFormat = OutputFormats.TextUnicodeBigEndian;
            fc.OutputFile = outputFile;

            fc.Execute();

            if (fc.Errors.Count > 0)
                EvalConverterExceptions(fc);
        }

        /// <summary>
        /// Joins the converter errors into one exception. NotFound and Converting entries are
        /// skipped. An encryption error throws its own exception at once unless valid content was
        /// still extracted.
        /// </summary>
        private static void EvalConverterExceptions(FileConverter fc, bool ignoreEncryptionErrors = false)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < fc.Errors.Count; i++)
            {
                switch ((ErrorCodes) fc.Errors.Code(i))
                {
                    case ErrorCodes.NotFound: continue; //converter.errors.arg1 will contain the name of the file we skipped. example: backup.dbf

                    case ErrorCodes.EncryptedFile:
                        // The first encryption error throws before any later errors are collected.
                        if (!ignoreEncryptionErrors) throw new EncryptedFileException(ErrorCodes.EncryptedFile.ToString());
                        continue;

                    case ErrorCodes.Converting: continue; //not a true error. a cab file or zip file may contain this error. just discard.
                }
                // An ignored encryption error is skipped above and is not reported as an
                // error.
                sb.AppendLine($"Code: {((ErrorCodes) fc.Errors.Code(i)).ToString()}, Arg1: {fc.Errors.Arg1(i)}, Arg2: {fc.Errors.Arg2(i)}");
            }

            if (sb.Length > 0)
                throw new ContentExtractonException(sb.ToString());
        }

        private bool ExcludeType(DpsDocument doc, string inputFile)
        {
            // An override takes precedence over detection so the same type drives exclusion and
            // conversion.
            var fileType = doc.DtSearchFileTypeOverride != TypeId.None ? doc.DtSearchFileTypeOverride : DetectType(inputFile);

            if (ExcludeType(fileType))
            {
                // Records which type caused the skip, so callers can tell excluded documents from
                // empty ones.
                doc.FileContentExcludeFilter = (int) fileType;
                return true;
            }

            return false;
        }

        private bool ExcludeType(DpsDocument doc, byte[] inputBuffer)
        {
            var fileType = doc.DtSearchFileTypeOverride != TypeId.None ? doc.DtSearchFileTypeOverride : DetectType(inputBuffer);

            if (ExcludeType(fileType))
            {
                doc.FileContentExcludeFilter = (int) fileType;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Types for which no text is extracted: encrypted or unsupported archives, media, images,
        /// fonts and parser-specific data formats.
        /// </summary>
        private static bool ExcludeType(TypeId typeId)
        {
            switch (typeId)
            {
                case TypeId.ZipEncrypted:
                case TypeId.Rar:
                case TypeId.RarEncrypted:
                case TypeId.SevenZip:
                case TypeId.SevenZipEncrypted:
                case TypeId.XorEncrypted:
                case TypeId.EDbExchange:
                case TypeId.MicrosoftWindowsMedia:
                case TypeId.Ttf:
                case TypeId.Ole:
                case TypeId.Mp3:
                case TypeId.UnixCompress:
                case TypeId.Midi:
                case TypeId.PngUnsupported:
                case TypeId.JpegUnsupported:
                case TypeId.GifUnsupported:
                case TypeId.Mpeg:
                case TypeId.Image:
                case TypeId.Parser_IXVAROTalkDatFile:
                case TypeId.Parser_IPhoneVMail:
                case TypeId.Parser_IPhoneAddress:
                case TypeId.Parser_IPhonePlist:
                case TypeId.Parser_IPhoneTwitter:
                case TypeId.Parser_IPhoneFlurry:
                case TypeId.Parser_IPhoneWebScale:
                case TypeId.Parser_IPhoneFaceBook:
                case TypeId.Parser_IPhonefb_traffic:
                case TypeId.Parser_IPhonefb_friends:
                case TypeId.Parser_IPhonefb_credentials:
                case TypeId.Parser_IPhonefsq_credentials:
                case TypeId.Parser_IPhonefsq_venues:
                case TypeId.Parser_IPhonefsq_checkins:
                case TypeId.Parser_IPhonetwitt_credentials:
                case TypeId.Parser_IPhonetwitt_tweets:
                case TypeId.Parser_IPhonetwitt_folllowers:
                case TypeId.Parser_IPhonetwitt_traffic:
                case TypeId.Parser_IPhonegoog_credentials:
                case TypeId.Parser_IPhone_imessages:
                case TypeId.Parser_IPhonekik_credentials:
                case TypeId.Parser_IPhonekik_friends:
                case TypeId.Parser_IPhonekik_storykik_messages:
                case TypeId.Parser_IPhonekik_grpprofile:
                case TypeId.Parser_IPhonekik_grpmembers:
                case TypeId.Parser_IPhonekik_grpsettings:
                case TypeId.Parser_IPhonekik_fssearchresult:
                case TypeId.Parser_IPhonekik_kikscanresult:
                case TypeId.Parser_IPhonekik_userslocations:
                case TypeId.Parser_IPhonesnapchat_cachemessages:
                case TypeId.Parser_IPhonesnapchat_friends:
                case TypeId.Parser_IPhonesnapchat_friendsfeed:
                case TypeId.Parser_IPhonesnapchat_login_signup:
                case TypeId.Parser_IPhonesnapchat_app_state:
                case TypeId.Parser_IPhonewhatsapp_registration:
                case TypeId.Parser_IPhonewhatsapp_contacts:
                case TypeId.Parser_IPhonewhatsapp_msg:
                case TypeId.Parser_IPhoneotter_msg:
                case TypeId.Parser_IPhonecall_history:
                case TypeId.Parser_IphoneTwitter2:
                case TypeId.Parser_GpsLocations:
                case TypeId.CursorTabletFormat:
                    return true;
                default:
                    return false;
            }
        }

        private TypeId DetectType(string filename)
        {
            using (var fc = new FileConverter())
            {
                // DetectOnly runs type detection without producing converted output.
                fc.Flags = ConvertFlags.DetectOnly;
                fc.InputFile = filename;
                fc.Execute();
                return fc.DetectedTypeId;
            }
        }

        private TypeId DetectType(byte[] inputBuffer)
        {
            using (var fc = new FileConverter())
            {
                fc.Flags = ConvertFlags.DetectOnly;
                fc.InputBytes = inputBuffer;
                fc.Execute();
                
                return fc.DetectedTypeId;
            }
        }

        /// <summary>
        /// Sets the engine path first, then saves global converter options. The home directory and
        /// override table are set only if the configured directory exists, otherwise the defaults
        /// apply.
        /// </summary>
        private void Configure()
        {
            Util.SetDtSearchEnginePath();
            var opt = new Options
            {
                BinaryFiles = BinaryFilesSettings.AutoDetect | BinaryFilesSettings.ByContent,
                FieldFlags = FieldFlags.AdvancedFileConverterAndFilteringSettings | FieldFlags.FileConverterSupportNotSufficientMemory
            };

            if (Directory.Exists(_configDir))
            {
                opt.HomeDir = _configDir.AddBackslash();
                // The override table must be named TextExtractorOverrides.xml and sit in the
                // configured directory.
                opt.FileTypeTableFile = Path.Combine(opt.HomeDir, "TextExtractorOverrides.xml");
            }

            opt.Save();
        }

        /// <summary>
        /// True when the file has at least one line that is not whitespace. Reading stops at the
        /// first such line.
        /// </summary>
        internal static bool ValidateExtractedContentFile(string filepath)
        {
            using (var sr = File.OpenText(filepath))
            {
                string s;
                while ((s = sr.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(s))
                        continue;

                    return true;
                }
            }

            return false;
        }
    }
}
