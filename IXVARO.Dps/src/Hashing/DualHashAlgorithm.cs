/*
 * A HashAlgorithm that sends every block to MD5 and/or SHA-1 at once, as chosen by Algos, so one
 * pass over the data gives both digests. HashFinal stores each selected digest as upper-case hex
 * without dashes, for example "0A-1B" becomes "0A1B", and returns the MD5 bytes as the base-class
 * result. The hex strings can be written from outside, which the providers use to clear them.
 */
using System;
using System.Security.Cryptography;

namespace IXVARO.Dps.Hashing
{
    public class DualHashAlgorithm : HashAlgorithm, IDisposable
    {
        /// <summary>
        /// An empty block, used to close both digests without adding data.
        /// </summary>
        private readonly byte[] _finalizer = new byte[0];

        private readonly MD5CryptoServiceProvider _md5 = new MD5CryptoServiceProvider();
        private readonly SHA1CryptoServiceProvider _sha1 = new SHA1CryptoServiceProvider();
        /// <summary>
        /// Both algorithms are on unless a caller changes this.
        /// </summary>
        private HashAlgorithms _algos = HashAlgorithms.Md5 | HashAlgorithms.Sha1;
        private string _md5Hash = string.Empty;
        private string _sha1Hash = string.Empty;

        public string Md5Hash
        {
            get { return _md5Hash; }

            set { _md5Hash = value; }
        }

        public string Sha1Hash
        {
            get { return _sha1Hash; }

            set { _sha1Hash = value; }
        }

        public HashAlgorithms Algos
        {
            get { return _algos; }

            set { _algos = value; }
        }

        /// <summary>
        /// Blocks for an algorithm that is switched off are skipped entirely, so switching it on
        /// mid-stream would give a digest of partial data.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if ((_algos & HashAlgorithms.Md5) == HashAlgorithms.Md5)
            {
                _md5.TransformBlock(array, ibStart, cbSize, null, 0);
            }

            if ((_algos & HashAlgorithms.Sha1) == HashAlgorithms.Sha1)
            {
                _sha1.TransformBlock(array, ibStart, cbSize, null, 0);
            }
        }

        /// <summary>
        /// When MD5 is off, the returned value is a new 16-byte array rather than a digest; only
        /// the string properties carry results.
        /// </summary>
        protected override byte[] HashFinal()
        {
            var ret = new byte[16];

            if ((_algos & HashAlgorithms.Md5) == HashAlgorithms.Md5)
            {
                _md5.TransformFinalBlock(_finalizer, 0, 0);
                ret = _md5.Hash;
                // BitConverter.ToString produces upper-case hex pairs joined by dashes, which are
                // removed here.
                Md5Hash = BitConverter.ToString(_md5.Hash).Replace("-", string.Empty);
            }
            if ((_algos & HashAlgorithms.Sha1) == HashAlgorithms.Sha1)
            {
                _sha1.TransformFinalBlock(_finalizer, 0, 0);
                Sha1Hash = BitConverter.ToString(_sha1.Hash).Replace("-", string.Empty);
            }

            return ret;
        }

        /// <summary>
        /// Both digests are reset whatever Algos holds, so a new hash always starts clean.
        /// </summary>
        public override void Initialize()
        {
            _md5.Initialize();
            _sha1.Initialize();
        }

        #region IDisposable Implementation

        /// <summary>
        /// Hides the base Dispose so that calls through this type also suppress finalization.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DualHashAlgorithm()
        {
            Dispose(false);
        }

        /// <summary>
        /// Clear releases the MD5 and SHA-1 providers before the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_md5 != null)
                {
                    _md5.Clear();
                }
                if (_sha1 != null)
                {
                    _sha1.Clear();
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
