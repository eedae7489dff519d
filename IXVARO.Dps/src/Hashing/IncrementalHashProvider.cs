/*
 * Exposes the protected DualHashAlgorithm steps so callers can hash data piece by piece:
 * StartHash, then AddString or AddBytes any number of times, then FinalizeHash, with IsOpen true
 * between the first and the last.
 */
using System.Text;

namespace IXVARO.Dps.Hashing
{
    public class IncrementalHashProvider : DualHashAlgorithm
    {
        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen;}
        }

        public void StartHash()
        {
            Initialize();
            _isOpen = true;
        }

        public void FinalizeHash()
        {
            HashFinal();
            _isOpen = false;
        }
        public void AddString(string input)
        {
            // Strings are encoded as ASCII, so non-ASCII characters become '?'.
            AddBytes(Encoding.ASCII.GetBytes(input));
        }

        public void AddBytes(byte[] bytes)
        {
            HashCore(bytes, 0, bytes.Length);
        }
    }
}
