using System;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.Files;
using IXVARO.IxvaroInterop.Pages;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// This class represents a IXVARO document in the database.
    /// </summary>
    public sealed class ConcreteIxvaroDocument : IxvaroDocument
    {


        /// <summary>
        /// Identity of the document; Equals and GetHashCode use only this value, so two instances
        /// with the same id compare equal whatever their fields hold.
        /// </summary>
        private readonly int _id;
        private readonly FileManager _files;
        private PageManager _pages;

        /// <summary>
        /// Instantiate a IXVARO document using the given fields.
        /// </summary>
        /// <param name="id">The IXVARO ID for the document</param>
        /// <param name="fields">The fields retrived from the database</param>
        /// <param name="files">The files retrieved from the database</param>
        /// <param name="pages">The pages retrieved from the database</param>
        public ConcreteIxvaroDocument(int id, FieldCollection fields, FileManager files, PageManager pages)
            : base(fields)
        {
            if (files == null)
                throw new ArgumentNullException("files");

            if (pages == null)
                throw new ArgumentNullException("pages");

            _id = id;
            _files = files;
            _pages = pages;

            // We've just read the document from a database.
            // It cannot be modified at this point.
            ResetModificationFlags();
        }

        /// <summary>
        /// Gets the IXVARO ID of the container of this document, if this document 
        /// is an attachment.  Returns null if this document is not an attachment,
        /// or determines no container.
        /// </summary>
        public int? AttachmentParentID
        {
            get { return ((NumericField)Fields["AttachPID"]).Value; }
        }

        /// <summary>
        /// Gets the IXVARO ID for this document.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// Gets a value indicating whether this document is an attachment.
        /// </summary>
        public bool IsAttachment
        {
            // A null attachment level counts as 0, so a document with no level recorded is treated
            // as top level rather than an attachment.
            get { return (((TinyIntField)Fields["AttachLvl"]).Value ?? 0) > 0; }
        }

        /// <summary>
        /// Gets file manager for this document
        /// </summary>
        public FileManager Files
        {
            get { return _files; }
        }

        /// <summary>
        /// Gets pagemanager for this document
        /// </summary>
        public PageManager Pages
        {
            get
            {
                return _pages;
            }
            set
            {
                _pages = value;
            }
        }

        /// <inheritdoc /> 
        public override bool Equals(object obj)
        {
            return obj != null && obj is ConcreteIxvaroDocument && Equals((ConcreteIxvaroDocument)obj);
        }

        /// <summary>
        /// A document with no time zone id stored is read as UTC rather than raising an error.
        /// </summary>
        public TimeZoneInfo GetTimeZoneInfo()
        {
            var value = (LookupField)Fields["TimeZoneID"];
            var timeZoneId = value.Value;
            if (!timeZoneId.HasValue) return TimeZoneInfo.Utc;

            return TimeZones.TimeZoneManager.GetTimeZoneInfoForId(timeZoneId.Value);
        }

        public void SetTimeZoneId(TimeZoneInfo timeZoneInfo)
        {
            // The info is turned back into the stored lookup id, so only zones known to the time
            // zone manager round-trip through the field.
            var timeZoneID = TimeZones.TimeZoneManager.GetTimeZoneIdForInfo(timeZoneInfo);
            var value = (LookupField)Fields["TimeZoneID"];
            value.Value = timeZoneID;
        }

        /// <summary>
        /// Clears the modified flag on the concrete fields only; extended fields keep their flags
        /// until ResetExtendedFields is called.
        /// </summary>
        internal void ResetModificationFlags()
        {
            foreach (IField field in Fields.ConcreteFields)
            {
                ResetField(field);
            }
        }

        public void ResetExtendedFields()
        {
            foreach (IField field in Fields.ExtendedFields)
            {
                ResetField(field);
            }
        }

        private static void ResetField(IField f)
        {
            // Fields that do not implement IFieldInternal carry no modified flag and are skipped.
            var fi = f as IFieldInternal;

            if (fi != null)
                fi.IsModified = false;
        }
        #region Private Methods

        /// <summary>
        /// Callers have already checked the type; only the id is compared, matching GetHashCode.
        /// </summary>
        private bool Equals(ConcreteIxvaroDocument doc)
        {
            return doc.Id == _id;
        }

        #endregion Private Methods

        #region Methods: Public [Overrides]

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        #endregion
    }
}
