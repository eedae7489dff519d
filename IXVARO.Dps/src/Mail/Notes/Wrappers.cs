/*
 * Opens Notes databases through one process-wide COM session and wraps single Notes documents with
 * lazily computed views of their content. NotesDatabaseManager creates and initializes the shared
 * session on first use under a lock, then opens a database on it. NoteWrapper takes a session plus
 * a document, exports the document to DXL XML on first access, and answers attachment questions by
 * evaluating a Notes formula or by XPath queries over the DXL. QueryDxl must run before
 * ContentFromAttachmentNode, because only QueryDxl sets the namespace manager used to resolve the
 * dxl prefix.
 */
using Domino;
using VELMELIA.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace IXVARO.Dps.Mail.Notes
{
    public class NotesDatabaseManager : IDisposable
    {
        /// <summary>
        /// Shared by every instance; once created it is reused by all later OpenDatabase calls, so
        /// the password and convertMime passed after the first call have no effect.
        /// </summary>
        private static NotesSession _session;
        private static object _notesSessionLock = new object();
        private NotesDatabase _db;
        
        /// <summary>
        /// Message fragments that mark an opening failure as retryable rather than permanent.
        /// </summary>
        private static readonly string[] IdFileExceptionStrings = { @"Could not open the ID file", @"The ID file is locked" };

        public NotesDatabase NotesDb => _db;
        public static NotesSession Session { get => _session; }

        public void OpenDatabase(string fileName, string password = "", bool convertMime = true)
        {

            try
            {
                // The lock makes concurrent first calls create and initialize only one session;
                // the database open itself runs outside the lock.
                lock (_notesSessionLock)
                {
                    if (_session == null)
                    {
                        _session = (NotesSession)Activator.CreateInstance(Type.GetTypeFromProgID("Lotus.NotesSession", true));
                        _session.Initialize(password);
                        _session.ConvertMime = convertMime;
                    }
                }
                _db = _session.GetDatabase("", fileName, false);
            }
            catch (Exception e)
            {
                // Matching is by substring of the exception message. An ID file error becomes a
                // RetryableFileAccessException with RetryLimit set to 3. Any other failure becomes
                // a FileAccessException naming the file.
                if (IdFileExceptionStrings.Any(p => e.Message.Contains(p)))
                {
                    throw new RetryableFileAccessException(@"The ID file is locked or inaccessible", e) { RetryLimit = 3 };
                }
                throw new FileAccessException(@"Error opening '" + fileName + @"'. Make sure that Notes is installed in 'Single User' mode so the Notes ID file is stored in the installation folder.", e);
            }
            // A null database returned without an exception is reported separately, as the file
            // being in use.
            if (_db == null)
                throw new FileAccessException(@"'" + fileName + @"' may be in use by another person or process, and cannot be accessed at this time.");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NotesDatabaseManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose call releases the COM database reference; the finalizer path
        /// passes false and releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_db != null)
                {
                    Marshal.ReleaseComObject(_db);
                    _db = null;
                    GC.Collect();
                }
            }
        }
    }


    public class NoteWrapper : IDisposable
    {
        public const string NsfAttachmentFormula = "@AttachmentNames(0)";
        const string DxlNamespaceUri = "http://www.lotus.com/dxl";
        const string DxlNamespacePrefix = "dxl";

        private NotesSession _session;
        private NotesDocument _note;
        /// <summary>
        /// Records that an export was attempted, so a failed export, which leaves _dxlDoc null, is
        /// not repeated on every access.
        /// </summary>
        private bool _dxlRequested;
        private XmlDocument _dxlDoc;
        private XmlNamespaceManager _xmlns;
        private IEnumerable<string> _attachmentFormulaNames;
        private bool? _hasAttachments;
        private XmlNodeList _attachmentNodes;

        public XmlNamespaceManager NamespaceManager => _xmlns;

        internal NotesDocument Note => _note;

        public XmlDocument DxlDocument
        {
            get
            {
                if (_dxlDoc == null && !_dxlRequested)
                {
                    _dxlRequested = true;
                    _dxlDoc = GetDxl(_session, _note);
                }
                return _dxlDoc;
            }
        }

        public IEnumerable<string> AttachmentFormulaNames
        {
            get
            {
                try
                {
                    // The names are cached after the first evaluation; a document without embedded
                    // objects caches an empty list without evaluating the formula.
                    if (_attachmentFormulaNames == null)
                    {
                        List<string> list = new List<string>();
                        if (_note.HasEmbedded)
                        {
                            // Evaluate returns an object array here, and each element is turned
                            // into text with ToString.
                            foreach (var name in (object[])_session.Evaluate(NsfAttachmentFormula, _note))
                                list.Add(name.ToString());
                        }
                        _attachmentFormulaNames = list;
                    }
                    return _attachmentFormulaNames;
                }
                catch(NullReferenceException e)
                {
                    Log.Warning("Error retrieving attachment formula names for Notes document: " + e);
                    return new List<string>();
                }
            }
        }

        public bool HasAttachments
        {
            get
            {
                if (!_hasAttachments.HasValue)
                {
                    // Derived from the formula names, not the DXL, so it can be true while
                    // AttachmentNodes is empty after a failed export.
                    _hasAttachments = AttachmentFormulaNames.Any();
                }

                return _hasAttachments.Value;
            }
        }

        public XmlNodeList AttachmentNodes
        {
            get
            {
                // When the export failed the query is skipped, and an empty DummyXmlNodeList is
                // cached instead of null, so callers can iterate without a null check.
                if (DxlDocument != null && _attachmentNodes == null)
                {
                    _attachmentNodes = QueryDxl("//dxl:file");
                }
                return _attachmentNodes ?? (_attachmentNodes = new DummyXmlNodeList());
            }
        }
        /// <summary>
        /// An XmlNodeList that is empty in every respect: Count is 0, enumeration yields nothing
        /// and Item returns null for any index.
        /// </summary>
        private class DummyXmlNodeList : XmlNodeList
        {
            public override int Count => 0;

            public override System.Collections.IEnumerator GetEnumerator()
            {
                return Enumerable.Empty<XmlNode>().GetEnumerator();
            }

            public override XmlNode Item(int index)
            {
                return null;
            }
        }

        internal NoteWrapper(NotesSession session, NotesDocument doc)
        {
            _session = session;
            _note = doc;
            _dxlRequested = false;
            _dxlDoc = null;
        }

        public XmlNodeList QueryDxl(string expression)
        {
            var doc = DxlDocument;
            if (doc == null)
                return null;

            // A new namespace manager is built on each query from the document's name table and
            // replaces the one exposed by NamespaceManager.
            _xmlns = new XmlNamespaceManager(doc.CreateNavigator().NameTable);
            _xmlns.AddNamespace(DxlNamespacePrefix, DxlNamespaceUri);

            return doc.SelectNodes(expression, _xmlns);
        }

        public static string FileNameFromAttachmentNode(XmlNode node)
        {
            // Expects a dxl:file node carrying a name attribute; a name that is empty or
            // whitespace is replaced by a fixed default.
            string fileName = node.Attributes[@"name"].Value;
            fileName = string.IsNullOrWhiteSpace(fileName) ? @"Untitled Attachment" : fileName;

            return fileName;
        }

        public static void GetDatesFromAttachmentNode(XmlNode node, out DateTime created, out DateTime modified)
        {
            // Both outputs start at default(DateTime) and stay there when the child element is
            // missing or blank; TryParseExact also writes default when the text does not match the
            // pattern.
            created = default(DateTime);
            modified = default(DateTime);

            string dateString = node[@"created"]?[@"datetime"]?.InnerText;
            if (!string.IsNullOrWhiteSpace(dateString))
            {
                // The pattern is date digits, a literal T, time digits, a comma, two
                // fractional-second digits and an hour offset.
                DateTime.TryParseExact(dateString, @"yyyyMMdd'T'HHmmss,ffzz", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out created);
            }

            dateString = node[@"modified"]?[@"datetime"]?.InnerText;
            if (!string.IsNullOrWhiteSpace(dateString))
            {
                DateTime.TryParseExact(dateString, @"yyyyMMdd'T'HHmmss,ffzz", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out modified);
            }
        }

        public string ContentFromAttachmentNode(XmlNode node)
        {
            // Returns the filedata child's text, or null when that child is absent or empty;
            // NamespaceManager must already be set by QueryDxl, as it is for nodes taken from
            // AttachmentNodes.
            if (node.SelectSingleNode(@"dxl:filedata", NamespaceManager) is XmlNode fileDataNode)
            {
                var text = fileDataNode.InnerText;
                return string.IsNullOrEmpty(text) ? null : text;
            }

            return null;
        }
        
        internal static XmlDocument GetDxl(NotesSession session, NotesDocument notesDoc)
        {
            try
            {
                // Exporter settings: bitmaps are converted to GIF, no DOCTYPE is written, and the
                // export stops at the first fatal error, which then surfaces as an exception
                // handled below.
                NotesDXLExporter dxlExporter = session.CreateDXLExporter();
                dxlExporter.ConvertNotesbitmapsToGIF = true;
                dxlExporter.ForceNoteFormat = false;
                dxlExporter.OutputDOCTYPE = false;
                dxlExporter.ExitOnFirstFatalError = true;
                var stringReader = new StringReader(dxlExporter.Export(notesDoc));
                var dxlReader = new XmlTextReader(stringReader);
                // Clearing XmlResolver stops the reader from fetching external entities or DTDs
                // while the export is loaded.
                dxlReader.XmlResolver = null;

                var dxlDoc = new XmlDocument();
                dxlDoc.Load(dxlReader);
                return dxlDoc;
            }
            catch(Exception e)
            {
                // Any failure, including a null session or document, is logged and gives null,
                // which the DxlDocument property then keeps as its final value.
                Log.Warning(@"Error exporting DXL content from Notes Document ID " + notesDoc?.NoteID + @": " + e);
                return null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NoteWrapper()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only drops the references, without releasing the underlying COM objects.
            if (disposing)
            {
                _session = null;
                _note = null;
            }
        }
    }
}
