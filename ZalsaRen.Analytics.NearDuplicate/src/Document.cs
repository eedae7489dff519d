using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// A Document represents a unique blob of information.
    /// </summary>
    /// <remarks>
    /// It does NOT contain the information, it only points at it through the HashId property.
    /// </remarks>
    public sealed class Document : IEquatable<Document>
    {
        private readonly int _id;
        private readonly string _docId;
        private readonly int _hashId;
        private readonly int _numBytes;
        private readonly DateTime? _sourceTimestamp;

        /// <summary>
        /// The Document Identifier property.
        /// </summary>
        /// <remarks>
        /// Allows applications using this library to inject
        /// a unique identifier that helps identify documents
        /// </remarks>
        public string DocId
        {
            get { return _docId; }
        }

        /// <summary>
        /// The internal document identifier.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The Identifier for the underlying hash code for this document.
        /// </summary>
        public int HashId
        {
            get { return _hashId; }
        }

        /// <summary>
        /// The timestamp of this document in its originating source, if available.
        /// </summary>
        public DateTime? SourceTimestamp
        {
            get { return _sourceTimestamp; }
        }

        /// <summary>
        /// A count of the number of bytes used to generate this document.
        /// </summary>
        public int NumBytes
        {
            get { return _numBytes; }
        }

        /// <summary>
        /// A constructor to create a new Document.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="docId"></param>
        /// <param name="hashId"></param>
        /// <param name="numBytes"></param>
        /// <param name="sourceTimestamp"></param>
        public Document(int id, string docId, int hashId, int numBytes, DateTime? sourceTimestamp)
        {
            // DocId is required and limited to 100 characters, the same width as the nvarchar(100)
            // docId column used for deletion. Empty is rejected too, although the exception names
            // only null.
            if (string.IsNullOrEmpty(docId)) { throw new ArgumentNullException("docId"); } else if (docId.Length > 100) { throw new ArgumentException("Value must be 100 characters or less", "docId"); }

            _id = id;
            _docId = docId;
            _hashId = hashId;
            _numBytes = numBytes;
            _sourceTimestamp = sourceTimestamp;
        }

        /// <summary>
        /// Overloaded and strongly typed version of IEquatable.Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Document other)
        {
            //Check for null
            if (other == null) { return false; }

            //Check whether the compared object references the same data
            if (ReferenceEquals(this, other)) { return true; }

            //This is a reference type, so compare using the DocId property
            return DocId == other.DocId;
        }

        /// <summary>
        /// Overloaded version of Object.Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            Document doc = obj as Document;
            return doc != null && Equals(doc);
        }

        /// <summary>
        /// Returns a hash code via this Document's DocId
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // DocId is never null after construction, so this never throws; Equals compares only
            // DocId, and this keeps the hash consistent with it.
            return DocId.GetHashCode();
        }
    }
}
