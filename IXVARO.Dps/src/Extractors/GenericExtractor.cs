using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Util;
using IXVARO.Dps.Decryption;

namespace IXVARO.Dps.Extractors
{
    /// <summary>
    /// A file extractor that dynamically selects and instantiates the appropriate expander
    /// based on file type.
    /// </summary>
    public class GenericExtractor : ExtractorBase
    {
        #region Constructors
        #endregion

        #region Fields

        private FileExpander _fileExpander = new FileExpander();

        #endregion

        #region Properties

        public override string TempDirectory
        {
            get { return base.TempDirectory; }

            set
            {
                base.TempDirectory = value;
                _fileExpander.TempDirectory = value;
            }
        }

        public override PstIngestionTools PstIngestionTool
        {
            get { return base.PstIngestionTool; }

            set
            {
                base.PstIngestionTool = value;
                _fileExpander.PstExpanderOptions.PstIngestionTool = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Extract native file data to temp using the extractor's navigator object.
        /// </summary>
        /// <param name="fileName">The native file path.</param>
        /// <param name="navigator">The extractor's navigator object.</param>
        public override void Extract(string fileName, UriNavigator navigator)
        {
            Extract(fileName, null, navigator);
        }

        /// <summary>
        /// Extract native file data to temp using the extractor's navigator object. This
        /// overload allows you to specify the buffer for the parent data so that the
        /// source file doesn't need to be reloaded for every extraction.
        /// </summary>
        /// <param name="fileName">The native file path.</param>
        /// <param name="parentBuffer">The parent data.</param>
        /// <param name="navigator">The extractor's navigator object.</param>
        public void Extract(string fileName, byte[] parentBuffer, UriNavigator navigator)
        {
            // The temp directory is copied on every call, because the base constructor sets
            // TempDirectory before the field initializer's value is final.
            _fileExpander.TempDirectory = TempDirectory;
            if (fileName != FileName)
            {
                FlushCache();
                FileName = fileName;
            }

            CacheItem cache = QueryCache(navigator);
            if (cache != null)
            {
                // The cached file was written after decryption, so its password is cleared to keep
                // it from being applied a second time.
                navigator[cache.Index].Password = "";
                ExtractUsingCache(_fileExpander, cache, navigator);
            }
            else
            {
                var dpsDoc = new DpsDocument(fileName);

                // The password is only read from the first point, which means only the outermost
                // file is decrypted here.
                if (!string.IsNullOrEmpty(navigator.First().Password))
                {
                    _fileExpander.DecryptionProvider.Passwords = new[] { navigator.First().Password };

                    byte[] buffer = null;
                    if (_fileExpander.Decrypt(dpsDoc, ref buffer, false))
                    {
                        if (dpsDoc.IsDecrypted)
                        {
                            if (File.Exists(dpsDoc.TempFile))
                            {
                                // After a successful decrypt, the rest of the work runs on the
                                // decrypted temp file with its password cleared. The parent buffer
                                // is then ignored, because it holds the encrypted bytes.
                                navigator.First().Password = "";
                                navigator.CurrentPoint.TempFile = dpsDoc.TempFile;
                                fileName = dpsDoc.TempFile;
                            }
                        }
                    }
                }

                if (dpsDoc.IsDecrypted)
                {
                    _fileExpander.ExtractFile(fileName, null, navigator, false, false);
                }
                else
                {
                    _fileExpander.ExtractFile(fileName, parentBuffer, navigator, false, false);
                }
            }

            UpdateCache(navigator);

            // We don't dispose here because it would create a large performance hit by
            //   causing us to constantly load the file into memory for every extraction, so
            //   use the Close() method to dispose this object when you're ready to move
            //   on to a new parent file.
        }

        /// <summary>
        /// Disposes the file expander. This is the point where the parent file's loaded data is let
        /// go.
        /// </summary>
        protected override void Close()
        {
            GCHelper.DisposeIfDisposable(_fileExpander);
            _fileExpander = new FileExpander();
            _fileExpander.TempDirectory = TempDirectory;
            _fileExpander.PstExpanderOptions.PstIngestionTool = PstIngestionTool;
        }

        #endregion
    }
}
