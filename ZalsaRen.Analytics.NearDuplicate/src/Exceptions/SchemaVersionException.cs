/*
 * Reports a schema version mismatch and keeps both numbers for callers; the message lists the
 * required version first, then the one found. Only code in this assembly can create it.
 */
namespace ZalsaRen.Analytics.NearDuplicate.Exceptions
{
    public class SchemaVersionException : System.Exception
    {
        private readonly int _foundVersion;
        private readonly int _requiredVersion;

        internal SchemaVersionException(int foundVersion, int requiredVersion)
            : base(string.Format("Near-duplicate schema is out-of-date. (Required: {0}, Actual: {1})", requiredVersion, foundVersion))
        {
            _foundVersion = foundVersion;
            _requiredVersion = requiredVersion;
        }

        public int FoundVersion
        {
            get { return _foundVersion; }
        }

        public int RequiredVersion
        {
            get { return _requiredVersion; }
        }
    }
}
