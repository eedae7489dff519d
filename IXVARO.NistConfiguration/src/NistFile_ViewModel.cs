/*
 * Holds one NIST file's name, path, size, upload selection and load percentage for binding; each
 * setter raises a change only when the value actually differs.
 */
namespace IXVARO.NistConfiguration
{
    public class NistFile_ViewModel : ViewModelBase
    {
        #region Fields

        private string _fileName;
        private string _filePath;
        private long _fileSize;
        /// <summary>
        /// The configuration view model listens for changes to this flag and clears its completed
        /// state, so loading can run again.
        /// </summary>
        private bool _isUploadFile;
        private int _percentComplete;

        #endregion Fields

        #region Properties

        public string FileName
        {
            get { return this._fileName; }
            set
            {
                if (value == this._fileName) return;
                this._fileName = value;
                this.RaisePropertyChanged(nameof(this.FileName));
            }
        }

        public string FilePath
        {
            get { return this._filePath; }
            set
            {
                if (value == this._filePath) return;
                this._filePath = value;
                this.RaisePropertyChanged(nameof(this.FilePath));
            }
        }

        public long FileSize
        {
            get { return this._fileSize; }
            set
            {
                if (value == this._fileSize) return;
                this._fileSize = value;
                this.RaisePropertyChanged(nameof(this.FileSize));
            }
        }

        public bool IsUploadFile
        {
            get { return this._isUploadFile; }
            set
            {
                if (value == this._isUploadFile) return;
                this._isUploadFile = value;
                this.RaisePropertyChanged(nameof(this.IsUploadFile));
            }
        }

        /// <summary>
        /// Set from the loader's percentage on each timer tick, and set to 100 when the file's load
        /// ends, whether it succeeded or not.
        /// </summary>
        public int PercentComplete
        {
            get { return this._percentComplete; }
            set
            {
                if (value == this._percentComplete) return;
                this._percentComplete = value;
                this.RaisePropertyChanged(nameof(this.PercentComplete));
            }
        }

        #endregion Properties
    }
}
