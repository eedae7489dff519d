using System.IO;
using OutsideIn.Common;
using OutsideIn.Common.Interface;

namespace OutsideIn
{
    /// <summary>
    /// Where a new output file goes: a file or a stream, and the URL other outputs use for it.
    /// </summary>
    public class CreateNewFileResponse : ICreateNewFileResponse
    {
        private readonly IBasicIO _Sink;
        private readonly string _Url;

        public bool CloseFileOnCompletion { get; }

        public CreateNewFileResponse(Stream sink, string url, bool closeFileOnCompletion = false)
        {
            _Sink = new StreamToBasicIO(sink, null, closeFileOnCompletion);
            _Url = url;
            CloseFileOnCompletion = closeFileOnCompletion;
        }

        public CreateNewFileResponse(FileInfo sink, string url, bool closeFileOnCompletion = true)
        {
            _Sink = new FileToBasicIO(sink, true);
            _Url = url;
            CloseFileOnCompletion = closeFileOnCompletion;
        }

        public IBasicIO getSink()
        {
            return _Sink;
        }

        public string getUrl()
        {
            return _Url;
        }
    }

    /// <summary>
    /// A stream the engine may use as a temporary file.
    /// </summary>
    public class CreateTempFileResponse : ICreateTempFileResponse
    {
        private readonly IBasicIO _Sink;

        public CreateTempFileResponse(Stream sink)
        {
            _Sink = sink == null ? null : new StreamToBasicIO(sink, null, false);
        }

        public IBasicIO getSink()
        {
            return _Sink;
        }
    }

    /// <summary>
    /// A secondary file (e.g. a template or a linked file) the caller opened for the engine.
    /// </summary>
    public class CallbackOpenFileResponse : IOpenFileResponse
    {
        private readonly IBasicIO _Sink;

        public CallbackOpenFileResponse(Stream source)
        {
            _Sink = new StreamToBasicIO(source, null, false);
        }

        public CallbackOpenFileResponse(FileInfo source)
        {
            _Sink = new FileToBasicIO(source, false);
        }

        public IBasicIO getSink()
        {
            return _Sink;
        }
    }
}
