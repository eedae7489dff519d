namespace Domino {

    /// <summary>
    /// Item type constants of the Notes type library (NotesItem.Type).
    /// </summary>
    public enum IT_TYPE {

        MIME_PART = 25,

        RICHTEXT = 1,

        Text = 1280,

        HTML = 1084,
    }

    /// <summary>
    /// Coclass interfaces of the embedded Notes interop fragment: each names the COM class the
    /// callers hold and carries the members of the interface it implements.
    /// </summary>
    public interface NotesSession : ISession {
    }

    public interface NotesDatabase : IDatabase {
    }

    public interface NotesDocument : IDocument {
    }

    public interface NotesView : IView {
    }

    public interface NotesEmbeddedObject : IEmbeddedObject {
    }

    public interface NotesItem {

        string Text { get; }

        int ValueLength { get; }

        IT_TYPE type { get; }
    }

    public interface NotesDocumentCollection {

        int Count { get; }

        NotesDocument GetFirstDocument();

        NotesDocument GetNextDocument(NotesDocument pDoc);
    }

    public interface NotesDXLExporter {

        bool ConvertNotesbitmapsToGIF { get; set; }

        bool ForceNoteFormat { get; set; }

        bool OutputDOCTYPE { get; set; }

        bool ExitOnFirstFatalError { get; set; }

        string Export(object pInput);
    }
}
