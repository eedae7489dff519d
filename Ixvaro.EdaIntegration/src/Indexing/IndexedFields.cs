/*
 * Holds one include flag per indexable item field, where true means the field is indexed. Every
 * setter stores its value and sets IndexedFieldsChanged, even when the value is unchanged, so the
 * flag records that a setter ran rather than that a value differs. IndexProperties.CopyFrom builds
 * an instance from the case's excluded-field mask and clears the flag last. IndexProperties.CopyTo
 * uses the flag, together with its own replaced marker, to decide whether to write the mask back.
 */
namespace Ixvaro.EdaIntegration.Indexing
{
    /// <summary>
    /// A new instance has every flag false. If a caller assigns new IndexedFields { To = true } to
    /// IndexProperties.IndexedFields, CopyTo writes a mask that excludes every listed field except
    /// To.
    /// </summary>
    public class IndexedFields
    {
        /// <summary>
        /// Setting this property, even to its current value, marks the whole set as changed. The
        /// same holds for every public setter in this class.
        /// </summary>
        public bool BCC 
        {
            get { return _bcc; }
            set { _bcc = value; IndexedFieldsChanged = true; }
        }
        public bool CC 
        {
            get { return _cc; } 
            set { _cc = value; IndexedFieldsChanged = true; }
        }
        public bool ContainerPath 
        {
            get { return _containerPath; }
            set { _containerPath = value; IndexedFieldsChanged = true; }
        }
        public bool Custodian 
        {
            get { return _custodian; }
            set { _custodian = value; IndexedFieldsChanged = true; }
        }
        public bool DateLowerBound 
        {
            get { return _dateLowerBound; }
            set { _dateLowerBound = value; IndexedFieldsChanged = true; }
        }
        public bool DateUpperBound 
        {
            get { return _dateUpperBound; }
            set { _dateUpperBound = value; IndexedFieldsChanged = true; }
        }
        public bool Directory 
        {
            get { return _directory; }
            set { _directory = value; IndexedFieldsChanged = true; }
        }

        public bool DocApplicationName 
        {
            get { return _docApplicationName; }
            set { _docApplicationName = value; IndexedFieldsChanged = true; }
        }

        public bool DocAuthor 
        {
            get { return _docAuthor; }
            set { _docAuthor = value; IndexedFieldsChanged = true; }
        }
        public bool DocCategory 
        {
            get { return _docCategory; }
            set { _docCategory = value; IndexedFieldsChanged = true; }
        }
        public bool DocComments 
        {
            get { return _docComments; }
            set { _docComments = value; IndexedFieldsChanged = true; }
        }

        public bool DocCreated 
        {
            get { return _docCreated; }
            set { _docCreated = value; IndexedFieldsChanged = true; }
        }

        public bool DocKeywords 
        {
            get { return _docKeywords; }
            set { _docKeywords = value; IndexedFieldsChanged = true; }
        }
        public bool DocLastAuthor 
        {
            get { return _docLastAuthor; }
            set { _docLastAuthor = value; IndexedFieldsChanged = true; }
        }
        public bool DocLastMod 
        {
            get { return _docLastMod; }
            set { _docLastMod = value; IndexedFieldsChanged = true; }
        }
        public bool DocLastPrint 
        {
            get { return _docLastPrint; }
            set { _docLastPrint = value; IndexedFieldsChanged = true; }
        }
        public bool DocOrganization 
        {
            get { return _docOrganization; }
            set { _docOrganization = value; IndexedFieldsChanged = true; }
        }
        public bool DocSubject 
        {
            get { return _docSubject; }
            set { _docSubject = value; IndexedFieldsChanged = true; }
        }
        public bool DocTitle 
        {
            get { return _docTitle; }
            set { _docTitle = value; IndexedFieldsChanged = true; }
        }

        public bool Filename 
        {
            get { return _filename; }
            set { _filename = value; IndexedFieldsChanged = true; }
        }

        public bool FileType 
        {
            get { return _fileType; }
            set { _fileType = value; IndexedFieldsChanged = true; }
        }
        public bool From 
        {
            get { return _from; }
            set { _from = value; IndexedFieldsChanged = true; }
        }
        public bool FromDomain 
        {
            get { return _fromDomain; }
            set { _fromDomain = value; IndexedFieldsChanged = true; }
        }

        public bool FsCreated 
        {
            get { return _fsCreated; }
            set { _fsCreated = value; IndexedFieldsChanged = true; }
        }
        public bool FsLastMod 
        {
            get { return _fsLastMod; }
            set { _fsLastMod = value; IndexedFieldsChanged = true; }
        }
        public bool ImportSession 
        {
            get { return _importSession; }
            set { _importSession = value; IndexedFieldsChanged = true; }
        }
        /// <summary>
        /// The setter is internal, so code outside this assembly can read this flag but not change
        /// it. IndexProperties.CopyFrom still fills it from the case mask, and CopyTo writes it
        /// back.
        /// </summary>
        public bool InventoryId 
        {
            get { return _inventoryId; }
            internal set { _inventoryId = value; IndexedFieldsChanged = true; }
        }
        public bool IsCompound 
        {
            get { return _isCompound; }
            set { _isCompound = value; IndexedFieldsChanged = true; }
        }
        /// <summary>
        /// Like the other flags, setting this raises IndexedFieldsChanged so the change is saved
        /// to the case.
        /// </summary>
        public bool IsCompoundChild 
        {
            get { return _isCompoundChild; }
            set { _isCompoundChild = value; IndexedFieldsChanged = true; }
        }

        public bool Languages 
        {
            get { return _languages; }
            set { _languages = value; IndexedFieldsChanged = true; }
        }
        public bool MessageClass 
        {
            get { return _messageClass; }
            set { _messageClass = value; IndexedFieldsChanged = true; }
        }
        public bool MessageHeaders 
        {
            get { return _messageHeaders; }
            set { _messageHeaders = value; IndexedFieldsChanged = true; }
        }
        public bool Sent 
        {
            get { return _sent; }
            set { _sent = value; IndexedFieldsChanged = true; }
        }
        public bool Size 
        {
            get { return _size; }
            set { _size = value; IndexedFieldsChanged = true; }
        }
        public bool Source 
        {
            get { return _source; }
            set { _source = value; IndexedFieldsChanged = true; }
        }
        public bool Subject 
        {
            get { return _subject; }
            set { _subject = value; IndexedFieldsChanged = true; }
        }
        public bool To 
        {
            get { return _to; }
            set { _to = value; IndexedFieldsChanged = true; }
        }

        /// <summary>
        /// Outside code cannot clear this. Each public setter sets it, and the object initializer
        /// in IndexProperties.CopyFrom sets it to false after all the flags. IndexProperties.CopyTo
        /// reads it and leaves it set.
        /// </summary>
        internal bool IndexedFieldsChanged { get; set; }

        /// <summary>
        /// The backing fields default to false, meaning not indexed, until they are assigned. Each
        /// flag is matched to its IndexItemFields bit by name in both IndexProperties.CopyFrom and
        /// IndexProperties.CopyTo, so a new flag needs an entry in both places.
        /// </summary>
        private bool _bcc;
        private bool _cc;
        private bool _containerPath;
        private bool _custodian;
        private bool _dateLowerBound;
        private bool _dateUpperBound;
        private bool _directory;
        private bool _docAuthor;
        private bool _docApplicationName;
        private bool _docCategory;
        private bool _docComments;
        private bool _docCreated;
        private bool _docKeywords;
        private bool _docLastAuthor;
        private bool _docLastMod;
        private bool _docLastPrint;
        private bool _docOrganization;
        private bool _docSubject;
        private bool _docTitle;
        private bool _filename;
        private bool _fileType;
        private bool _from;
        private bool _fromDomain;
        private bool _fsCreated;
        private bool _fsLastMod;
        private bool _importSession;
        private bool _inventoryId;
        private bool _isCompound;
        private bool _isCompoundChild;
        private bool _languages;
        private bool _messageClass;
        private bool _messageHeaders;
        private bool _sent;
        private bool _size;
        private bool _source;
        private bool _subject;
        private bool _to;
    }
}
