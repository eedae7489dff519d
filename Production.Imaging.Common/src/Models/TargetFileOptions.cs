using Production.Imaging.Common.Enums;
using Production.Imaging.Common.Providers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Production.Imaging.Common.Models
{
    /// <summary>
    /// Where and how output files are written, and their names handed out in sequence.
    /// </summary>
    public class TargetFileOptions
    {
        private const int DefaultSequenceNumber = 1;
        /// <summary>
        /// Width used when a sequence has to start without one in the name: 1 becomes "0000000001".
        /// </summary>
        private const int DefaultSequenceNumberPadding = 10;

        /// <summary>
        /// Initializes a new instance of the TargetFileOptions class
        /// </summary>
        /// <param name="directory">Target file directory</param>
        /// <param name="fileName">Target file name</param>
        /// <param name="fileType">Target file type. TIF or PDF</param>
        /// <param name="pagesType">Target page type. Each Sourcefile will have one file if all pages.
        /// Otherwise produced of 1 TIFF file per source file</param>
        /// <param name="isColor">if true, produce a color image otherwise produce 1bit image.</param>
        /// <param name="timeZoneId">optional time zone</param>
        public TargetFileOptions(string directory, string fileName, TargetFileTypes fileType, TargetFilePagesType pagesType,
                                 ITargetFileNameProvider targetFileNameProvider,
                                 bool isColor=true,string timeZoneId=null, ICollection<string> passwords =null):
                                 this(directory,fileName, fileType, pagesType,  isColor, timeZoneId, passwords,false, targetFileNameProvider)
        {
           
        }

        private readonly ITargetFileNameProvider _targetFileNameProvider;
        /// <summary>
        /// 300x300 dpi, used when no resolution is set before validation.
        /// </summary>
        private readonly ImageResolution _defaultTargetResolution=new ImageResolution(300,300);
        /// <summary>
        /// Null means no sequence yet; GetFileName starts one valmenix.
        /// </summary>
        [JsonProperty]
        private ulong? _fileSeqNumber;
        [JsonProperty]
        private int _paddingLength;
        /// <summary>
        /// Only the write lock is ever taken, so it works as a plain mutual-exclusion lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _fileNameLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Initializes a new instance of the TargetFileOptions class
        /// </summary>
        /// <param name="directory">Target file directory</param>
        /// <param name="fileName">Target file name</param>
        /// <param name="fileType">Target file type. TIF or PDF</param>
        /// <param name="pagesType">Target page type. Each Sourcefile will have one file if all pages.
        /// Otherwise produced of 1 TIFF file per source file</param>
        /// <param name="isColor">if true, produce a color image otherwise produce 1bit image.</param>
        /// <param name="timeZoneId">optional time zone in pdf</param>
        /// <param name="burnRedactionTransparent">if done as image burnt/redation exist on targetfile otherwise
        /// transparent and exist on all redacted streams</param>
        public TargetFileOptions(string directory, string fileName, TargetFileTypes fileType, TargetFilePagesType pagesType,
                                 bool isColor = true, string timeZoneId = null, ICollection<string> passwords = null,
                                 bool burnRedactionTransparent = false,
                                 ITargetFileNameProvider targetFileNameProvider = null,
                                 PowerPointImagingTypes powerPointType=PowerPointImagingTypes.Slides)
        {
            Path = directory;
            FileType = fileType;
            PageType = pagesType;
            FileName = fileName;
            IsColor = isColor;
            BurnRedactionTransparent = burnRedactionTransparent;
            PdfImageType = PdfImageTypes.Rasterized;
            _targetFileNameProvider = targetFileNameProvider;
            TimeZoneId = timeZoneId;
            Passwords = passwords;
            PowerPointImagingType = powerPointType;


            // Runs after the fields are set, so an empty name throws before any sequence parsing.
            if (string.IsNullOrWhiteSpace(FileName))
                throw new Exception("Target file name cannot be empty");


            if (pagesType == TargetFilePagesType.SinglePage && !string.IsNullOrWhiteSpace(FileName))
            {
                // For single-page output, trailing digits become the counter and their count the
                // padding: "DOC0042" gives stem "DOC", number 42, width 4, so the next files are
                // DOC0042, DOC0043.
                var seqMatch= Regex.Match(FileName, @"\d+$").Value;
                if (!string.IsNullOrWhiteSpace(seqMatch))
                {
                    // ulong.Parse throws OverflowException on a digit run beyond ulong range.
                    _fileSeqNumber = ulong.Parse(seqMatch);
                    _paddingLength = seqMatch.Length;
                    FileName = FileName.Substring(0, FileName.Length - seqMatch.Length);
                }
            }
        }

        /// <summary>
        /// Used by JSON deserialization; no name check is done on this path.
        /// </summary>
        private TargetFileOptions()
        {
        }

        /// <summary>
        /// Redaction burns on the file.
        /// </summary>
        [JsonProperty]
        public bool BurnRedactionTransparent { get; private set; }

        /// <summary>
        /// Can be set for PDF FileTypes
        /// </summary>
        public ProductionImagingPixelFormat ColorBitDepth { get; set; }

        /// <summary>
        /// Target file name, if produces multiple files subsequent file name will appended with a sequence patters on the original names
        /// </summary>
        [JsonProperty]
        public string FileName { get; internal set; }

        /// <summary>
        /// Sets the target file type
        /// </summary>
        [JsonProperty]
        public TargetFileTypes FileType { get; private set; }

        /// <summary>
        /// if true, color image will be produced otherwise 1 bit black and white image.
        /// </summary>
        [JsonProperty]
        public bool IsColor { get; private set; }

        /// <summary>
        /// If we want one file for each page it self or we want one file for all pages
        /// </summary>
        [JsonProperty]
        public TargetFilePagesType PageType { get; private set; }

        public ICollection<string> Passwords { get; set; }

        [JsonProperty]
        public string Path { get; private set; }

        [JsonProperty]
        public PdfImageTypes PdfImageType { get; set; }

        [JsonProperty]
        public PowerPointImagingTypes PowerPointImagingType { get; set; }

        [JsonProperty]
        public ImageResolution Resolution { get; set; }

        public string TimeZoneId { get; set; }

        internal CancellationToken CancelToken { get; set; }

        /// <summary>
        /// Hands out the next target path; each call takes and advances the shared counter under
        /// the lock so threads never get the same name.
        /// </summary>
        internal string GetFileName(int maxValue)
        {
            try
            {
                _fileNameLock.EnterWriteLock();

                var path = FileName;

                if (_targetFileNameProvider != null)
                {
                    // A provider overrides the numbering entirely; the counter is neither read nor
                    // advanced.
                    path = _targetFileNameProvider.CreateFileName(Path, FileName, PageType);

                    if (string.IsNullOrWhiteSpace(path))
                        throw new Exception("File name cannot be null or empty");

                    return BuildFullPath(path);
                }

                // A positive maxValue asks for numbering even when the name had no digits; with 0
                // and no sequence the bare name is used.
                if (maxValue > 0 && !_fileSeqNumber.HasValue)
                {
                    _fileSeqNumber = DefaultSequenceNumber;
                    _paddingLength = DefaultSequenceNumberPadding;
                }

                // False when the counter is null, so no suffix is added.
                if (_fileSeqNumber >= 0)
                {
                    // Padding 0 only happens before a sequence is started; with a sequence set,
                    // width is at least 1.
                    if (_paddingLength > 0)
                        path += _fileSeqNumber.ToString().PadLeft(_paddingLength, '0');
                    else
                        path += _fileSeqNumber;

                    _fileSeqNumber = _fileSeqNumber + 1;
                }
                return BuildFullPath(path);
            }
            finally
            {
                _fileNameLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gives the bare name, unless the name already carried a sequence.
        /// </summary>
        internal string GetFileName()
        {
            return GetFileName(0);
        }

        internal void ValidateProperties()
        {
            // Txt output is refused for production.
            if (FileType == TargetFileTypes.Txt)
                throw new ArgumentException("Unsupported Target File type Txt");

            if (string.IsNullOrWhiteSpace(Path))
                throw new ArgumentNullException("Invalid Target Directory");

            if (!Directory.Exists(Path))
                Directory.CreateDirectory(Path);

            // Resolution is filled in here, so it is null until validation has run.
            if(Resolution==null)
                Resolution=_defaultTargetResolution;
        }

        private string BuildFullPath(string fileName)
        {
            // The extension is the enum name, e.g. "name.Pdf" or "name.Tif".
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(Path, $"{fileName}.{FileType}"));
        }
    }
}
