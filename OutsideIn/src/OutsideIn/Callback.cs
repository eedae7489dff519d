using System.Linq;
using OutsideIn.Options;
using System.IO;

using OILink.API;

namespace OutsideIn
{
    /*!
     * \brief This is an optional class that can be derived from to facilitate handling callbacks in the
     * application.
     * 
     * All of the methods are virtual to allow the owner of the class that inherits from this class to
     * customize the callbacks if desired.
     */
    public class Callback
    {
        /*!
         * \brief Return the values for a NewFileAssociation enumeration.
         */
        public enum AssociationValue
        {
            /// <summary>
            /// The numeric values must match the engine's association codes, because the callback
            /// handler converts between the two enums by casting.
            /// </summary>
            Root = 1,
            Sibling = 2,
            Child = 3,
            Copy = 4,
            RequiredName = 5
        }

        /*!
         * \brief Return the values for the OpenFile callback FileType parameter.
         */
        public enum FileTypeValue
        {
            /// <summary>
            /// Converted from the engine's file type by numeric cast, so these values must stay in
            /// step with it.
            /// </summary>
            Input = 1,
            Template = 2,
            Other = 3,
            Path = 4
        }

        /*!
         * \brief Called to get notification of a new file output.
         * This method is called whenever the conversion has a new output file. Since OILink does not
         * guarantee the existence of output files at the time of the call, only the location data is
         * supplied. A client wishing to monitor output files may construct a FileInfo object from the
         * supplied location information.

         * \param ParentOutputId
         * The format id of the containing (parent) file.
         * \param OutputId
         * The format id of the file output.
         * \param Association
         * The relative association between this image and its containing file.
            AssociationValue.Root = signifies the root file of the conversion, that is, the data that is being processed.
            AssociationValue.Sibling = signifies a data sibling, that is, part of the unformatted HTML file. 
            AssociationValue.Child = signifies a data child or sub-part, that is data from within the file contents.
            AssociationValue.Copy = signifies a copy of a (usually intact) output file appearing delivered as part of the conversion.
         * \param path
         * The containing file-system path of the referenced file. For the root case, this will not be
         * an absolute path.
         *
         * \param Url
         * A fully resolved Url to the file referenced.
         */
        public virtual void NewFileInfo(FileFormat ParentOutputId, FileFormat OutputId, AssociationValue Association,
            string Path, string Url)
        {

        }

        /*!
         * \brief Called to create a new file.
         * This callback occurs whenever OILink needs to create a file. If the method returns null OILink
         * will generate a temporary file internally, subject to the temporary file path settings.
         *
         * \param ParentOutputId
         * The format id of the containing (parent) file.
         *
         * \param OutputId
         * The format id of the file output.
         *
         * \param Association
         * The relative association between this image and its containing file. The possible values are:
            AssociationValue.Root = signifies the root file of the conversion, that is, the data that is being processed.
            AssociationValue.Sibling = signifies a data sibling, that is, part of the unformatted HTML file.
            AssociationValue.Child = signifies a data child or sub-part, that is data from within the file contents.
            AssociationValue.Copy = signifies a copy of a (usually intact) output file appearing delivered as part of the conversion.
         *
         * \param FilePath
         * The containing file-system path of the referenced file. For the root case, this will not be
         * an absolute path.
         *
         * \returns A CreateNewFileResponse object that contains the newly created file or stream, or null.
         */
        public virtual CreateNewFileResponse CreateNewFile(
            FileFormat ParentOutputId,
            FileFormat OutputId,
            AssociationValue Association,
            string FilePath)
        {
            return null;
        }

        /*!
         * \brief Called to open a file
         * This callback occurs upon the opening of a file. The client may modify name, but must return a valid,
         * absolute (fully-resolved) or document-relative path.
         *
         * \param fileType
         * \param fileName
         * This is either an absolute, or relative to the URL/client supplied path of the file to
         * be opened.
         *
         * \returns An OpenFileResponse containing the file to be opened.
         */
        public virtual OpenFileResponse OpenFile(FileTypeValue fileType, string fileName)
        {
            // Default resolves the name to a FileInfo without checking that it exists; a relative
            // name resolves against the current directory. A null or invalid name makes the
            // FileInfo constructor throw.
            return new OpenFileResponse(new FileInfo(fileName));
        }

        public virtual NewPageResponse PrepareNewPage(long PageNumber)
        {
            // Null means no margin text for the page.
            return null;
        }

        public virtual void PageInfoSlideNotes(long PageNumber, string[] SlideNotes)
        {

        }

        public virtual void PageInfoVisibility(long PageNumber, bool IsVisible)
        {

        }

        public virtual CreateTempFileResponse CreateTempFile()
        {
            // Null leaves temp-file handling to the engine.
            return null;
        }

        /// <summary>
        /// Exactly one of Sink or SinkStream is set, and UsesStreams says which; the other stays
        /// null.
        /// </summary>
        public class CreateNewFileResponse
        {
            public bool CloseFileOnCompletion { get; private set; }
            public Stream SinkStream { get; private set; }
            public bool UsesStreams { get; private set; } = false;
            public FileInfo Sink { get; private set; }
            public string Url { get; private set; }

            /// <summary>
            /// The close flag is stored here too, but the callback handler ignores it for FileInfo
            /// sinks.
            /// </summary>
            public CreateNewFileResponse(FileInfo file, string url, bool closeFileOnCompletion = false)
            {
                this.Sink = file;
                this.Url = url;
                this.UsesStreams = false;
                this.CloseFileOnCompletion = closeFileOnCompletion;
            }
            public CreateNewFileResponse(Stream file, string url, bool closeFileOnCompletion = false)
            {
                this.SinkStream = file;
                this.Url = url;
                this.UsesStreams = true;
                this.CloseFileOnCompletion = closeFileOnCompletion;
            }
        }

        /// <summary>
        /// As with CreateNewFileResponse, UsesStreams selects which of Sink or SinkStream holds the
        /// value.
        /// </summary>
        public class OpenFileResponse
        {
            public Stream SinkStream { get; private set; }
            public bool UsesStreams { get; private set; } = false;
            public FileInfo Sink { get; private set; }
            public OpenFileResponse(FileInfo file)
            {
                this.Sink = file;
                this.UsesStreams = false;
            }
            public OpenFileResponse(Stream file)
            {
                this.SinkStream = file;
                this.UsesStreams = true;
            }
        }

        public class NewPageResponse
        {
            public MarginText marginText { get; private set; }

            public NewPageResponse(MarginText marginText)
            {
                this.marginText = marginText;
            }
        }

        public class CreateTempFileResponse
        {
            public CreateTempFileResponse(Stream stream)
            {
                this.SinkStream = stream;
            }
            /// <summary>
            /// Internal getter, so host code can supply the stream but cannot read it back.
            /// </summary>
            internal Stream SinkStream { get; private set; }
        }
    }
}
