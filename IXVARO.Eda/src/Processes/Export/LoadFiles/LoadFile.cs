using System;
using System.Linq;
using System.Collections.Generic;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;

namespace IXVARO.Eda.Processes.Export.LoadFiles
{
    /// <summary>
    /// Base for load file writers: call Setup once, then WriteDocument per document, then Close,
    /// which lets subclasses finish and release their writers.
    /// </summary>
    public abstract class LoadFile : IDisposable
    {
        private readonly IEdaCase _parentCase;
        private readonly IXVARO.EdaData.Exports.Export _export;
        private readonly string _targetFileName;
        private readonly ExportField[] _exportFields;

        private bool _isDisposed;
        /// <summary>
        /// Gets the name of the format.
        /// </summary>
        /// <value>The name of the format.</value>
        public abstract string FormatName { get; }
        /// <summary>
        /// Gets the export.
        /// </summary>
        /// <value>The export.</value>
        public IXVARO.EdaData.Exports.Export Export { get { return _export; } }
        /// <summary>
        /// Gets a value indicating if this loadfile has been closed.
        /// </summary>
        /// <value><c>true</c> if closed; otherwise, <c>false</c>.</value>
        public bool IsClosed { get { return _isDisposed; } }
        /// <summary>
        /// Gets the name of the target file.
        /// </summary>
        /// <value>The name of the target file.</value>
        public string TargetFileName { get { return _targetFileName; } }
        /// <summary>
        /// Gets the export fields.
        /// </summary>
        /// <value>The export fields.</value>
        public IEnumerable<ExportField> ExportFields { get { return _exportFields; } }
        /// <summary>
        /// Gets the parent case.
        /// </summary>
        /// <value>The parent case.</value>
        public IEdaCase ParentCase { get { return _parentCase; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadFile" /> class.
        /// </summary>
        /// <param name="parentCase">The parent case.</param>
        /// <param name="targetFileName">Name of the target file.</param>
        public LoadFile(IEdaCase parentCase, IXVARO.EdaData.Exports.Export export, string targetFileName)
        {
            _parentCase = parentCase;
            _export = export;
            _targetFileName = targetFileName;
            // Fields are fixed at construction in ascending Order; all column and tag order
            // depends on this.
            _exportFields = export.GetExportConfig().ExportFields.OrderBy(f => f.Order).ToArray();
        }

        /// <summary>
        /// Writes a document to the load file.
        /// </summary>
        /// <param name="document">The document.</param>
        public void WriteDocument(ExportLoadFileDocument document)
        {
            AssertNotDisposed();
            OnWriteDocument(document);
        }

        /// <summary>
        /// Performs the setup.
        /// </summary>
        public void Setup()
        {
            AssertNotDisposed();
            OnSetup();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Close, IDisposable.Dispose and the finalizer share Dispose(bool); after closing,
            // Setup and WriteDocument throw ObjectDisposedException.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        ~LoadFile()
        {
            // From the finalizer disposing is false, so subclasses do not touch their writers.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        protected void AssertNotDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        protected abstract void OnWriteDocument(ExportLoadFileDocument document);
        protected abstract void OnSetup();
    }
}
