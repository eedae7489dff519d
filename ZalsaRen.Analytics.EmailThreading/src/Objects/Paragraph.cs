using System;
using ZalsaRen.Analytics.EmailThreading.Data;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// A paragraph object wraps the string content of an email body.
    /// It serves to hold the raw content as well as a cleaned content ready to be passed to a tokenizer.
    /// Comparison between paragraph bodies will be based on the clean string content.
    /// </summary>
    public class Paragraph
    {
        /// <summary>
        /// Shared empty paragraph: clean text is "", original text is null.
        /// </summary>
        public static readonly Paragraph Empty = new Paragraph(0, null, string.Empty);

        private readonly int _id;
        private readonly string _originalText;
        private readonly string _cleanText;
        internal readonly Sha1Hash HashCode;

        public int Id
        {
            get { return _id; }
        }

        public string CleanText
        {
            get { return _cleanText; }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(_cleanText); }
        }

        public string OriginalText
        {
            get { return _originalText; }
        }

        /// <summary>
        /// The raw text is kept alongside the cleaned form; the hash and all comparisons use only
        /// the cleaned text.
        /// </summary>
        public Paragraph(string originalText)
            : this(-1, null, originalText.Clean())
        {
            _originalText = originalText;
        }

        /// <summary>
        /// A supplied hash is used as given and not checked against cleanText; otherwise it is
        /// computed from cleanText.
        /// </summary>
        internal Paragraph(int id, Sha1Hash hash, string cleanText)
        {
            _id = id;
            HashCode = hash ?? new Sha1Hash(cleanText);
            _cleanText = cleanText;
        }

        private bool Equals(Paragraph p)
        {
            // Ordinal, case-sensitive comparison of clean text only; Id and original text are
            // ignored.
            return _cleanText.Equals(p._cleanText);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != typeof (Paragraph))
            {
                return false;
            }
            return Equals((Paragraph)obj);
        }

        public override int GetHashCode()
        {
            return CleanText.GetHashCode();
        }

        #region strings
        public override string ToString()
        {
            return CleanText;
        }
        #endregion
    }
}
