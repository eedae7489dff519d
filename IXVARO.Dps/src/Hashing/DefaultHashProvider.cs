/*
 * Computes MD5 and/or SHA-1 of a file, byte array, ASCII string or stream through one shared
 * DualHashAlgorithm, and exposes the results as hex strings. Algos selects the algorithms. Each
 * call replaces the stored results, which are read afterwards through Md5Hash and Sha1Hash.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Hashing
{
    public class DefaultHashProvider : IHashProvider, IHashProviderConfig, IDisposable
    {
        public string Md5Hash { get { return _hash.Md5Hash; } }
        public string Sha1Hash {  get { return _hash.Sha1Hash; } }

        public HashAlgorithms Algos
        {
            get { return _hash.Algos; }
            set { _hash.Algos = value; }
        }

        public void HashFile(string fileName)
        {
            // Clearing first means an algorithm switched off in Algos reads as empty rather than
            // keeping the previous file's value.
            Reset();
            using (var stream = FileExtensions.OpenRead(fileName))
            {
                _hash.ComputeHash(stream);
            }
        }
        /// <summary>
        /// Runs on the thread pool but uses the same hash state as every other call on this
        /// instance.
        /// </summary>
        public Task HashFileAsync(string fileName)
        {
            return Task.Run(() => HashFile(fileName));
        }
        /// <summary>
        /// Does not call Reset, so a hash for an algorithm not selected in Algos keeps its earlier
        /// value.
        /// </summary>
        public void HashBytes(byte[] input)
        {
            _hash.ComputeHash(input);
        }

        public void HashString(string input)
        {
            Reset();
            // ASCII encoding turns each non-ASCII character into '?', so strings that differ only
            // in such characters hash the same.
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(input)))
            {
                _hash.ComputeHash(stream);
            }
        }


        public void HashStream(Stream stream)
        {
            Reset();
            _hash.ComputeHash(stream);
        }

        public void Reset()
        {
            _hash.Md5Hash = string.Empty;
            _hash.Sha1Hash = string.Empty;
        }

        private DualHashAlgorithm _hash = new DualHashAlgorithm();

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DefaultHashProvider()
        {
            Dispose(false);
        }

        /// <summary>
        /// The inner hash is disposed only on an explicit Dispose, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_hash != null)
                {
                    _hash.Dispose();
                }
            }
        }
        #endregion
    }
}
