using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DiscoveryPortal.Ixvaro;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Files;
using IXVARO.IxvaroInterop.Pages;
using IXVARO.IxvaroInterop.Repositories;
using VELMELIA.GenUtils.Sql;

namespace DiscoveryPortal.Ixvaro.Api.Tests
{
    /// <summary>The export store the portal keeps (032 in the program), held in memory.</summary>
    internal sealed class MemoryExportRepository : IIxvaroExportRepository
    {
        /// <summary>
        /// Keyed by export id alone. The case id is ignored, so every case shares one map.
        /// </summary>
        public readonly Dictionary<string, IxvaroExport> Exports = new Dictionary<string, IxvaroExport>();
        /// <summary>
        /// Counts UpdateExport calls, so a test can tell an update from a store.
        /// </summary>
        public int Updates;

        /// <summary>
        /// Returns every export, whatever the case.
        /// </summary>
        public IReadOnlyCollection<IxvaroExport> GetAllExportDefinitions(IxvaroCaseId ixvaroCaseId) => Exports.Values.ToList();
        public IxvaroExport GetExportDefinition(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId) =>
            Exports.TryGetValue((string)ixvaroExportId, out var export) ? export : null;
        public void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId) => Exports.Remove((string)ixvaroExportId);
        public void StoreExport(IxvaroCaseId ixvaroCaseId, IxvaroExport export) => Exports[(string)export.ExportId] = export;
        public IxvaroExport UpdateExport(IxvaroCaseId ixvaroCaseId, IxvaroExport export)
        {
            Updates++;
            Exports[(string)export.ExportId] = export;
            return export;
        }
    }

    /// <summary>
    /// Builds case documents the way the interop's document repository does after reading tblDoc
    /// and tblPage (its page and file managers have internal constructors, hence reflection).
    /// </summary>
    internal static class CaseDocuments
    {
        private sealed class Pages : IPageRepository
        {
            private readonly string[] files;
            public Pages(string[] files) { this.files = files; }
            /// <summary>
            /// One page per file, numbered from 1 in the order the names were given.
            /// </summary>
            public IList<Page> GetPagesForDocument(int docId) =>
                files.Select((f, i) => new Page(i + 1, f, 'N', null, null)).ToList();
            /// <summary>
            /// Writing pages is refused. These documents are only read.
            /// </summary>
            public IList<Page> SavePages(int docId, string imgExt, List<Page> pageList) => throw new NotSupportedException();
            public void DeletePages(int docId) => throw new NotSupportedException();
        }

        private sealed class CasePaths : IPathConfiguration
        {
            /// <summary>
            /// Fixed relative paths. Nothing here reads from them.
            /// </summary>
            public string HomeDirectory => "case";
            public string ImageDirectory => "case/images";
            public string NativeRoot => "case/natives";
            public string ImageArchiveDirectory => "case/archive";
            public string OcrDirectory => "case/ocr";
            public bool UseLegacyOcr => false;
            public bool UpdateDeduplicationStatus => false;
            public string FileTypeManagementDatabase { get; set; }
            public DatabaseEngine FileTypeManagementDbType { get; set; }
        }

        /// <summary>
        /// Each name in pageFiles becomes one page of the document.
        /// </summary>
        public static ConcreteIxvaroDocument Create(int id, string docId, string filename, params string[] pageFiles)
        {
            // The same TextPath field goes into the field collection and the FileManager, so both
            // see one text path.
            var textPath = new TextField(new FieldDefinition("TextPath", FieldType.Text));
            var fields = new FieldCollection(new IField[]
            {
                new TextField(new FieldDefinition("DocID", FieldType.Text)),
                new MemoField(new FieldDefinition("Filename", FieldType.Memo)),
                textPath,
            });
            const BindingFlags internalCtor = BindingFlags.NonPublic | BindingFlags.Instance;
            // The constructor is chosen by its (IPageRepository, int) signature. If the signature
            // changes, GetConstructor returns null and Invoke throws a NullReferenceException.
            var pages = (PageManager)typeof(PageManager)
                .GetConstructor(internalCtor, null, new[] { typeof(IPageRepository), typeof(int) }, null)
                .Invoke(new object[] { new Pages(pageFiles), id });
            // FileManager must have exactly one non-public constructor, or Single throws. The
            // arguments are passed by position, so their order must match it.
            var files = (FileManager)typeof(FileManager).GetConstructors(internalCtor).Single()
                .Invoke(new object[] { new CasePaths(), id, "Custodian\\Folder", pages, textPath, TextState.ExtractedText, "" });
            // DocID and Filename are set after construction, through the initializer.
            return new ConcreteIxvaroDocument(id, fields, files, pages) { DocID = docId, Filename = filename };
        }
    }
}
