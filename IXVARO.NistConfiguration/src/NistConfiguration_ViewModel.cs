/*
 * Holds the NIST database connection settings, tests the connection, lists NIST files from a
 * chosen folder and loads their hash values into the database. The settings feed a NistStore and a
 * NistHashLoader, which CreateStoreAndLoader and Refresh rebuild; the status properties query the
 * current loader each time they are read. LoadNist runs a load on a thread-pool task, one file at
 * a time, while a one-second DispatcherTimer copies the loader's progress into that file's view
 * model. Cleanup then sets IsLoading and IsComplete on the UI thread. The commands re-check
 * whether they can run when IsLoading, IsComplete or NistFiles raise a change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using VELMELIA.GenUtils.Sql;

using IXVARO.NistConfiguration.NsrlLoader;

using Prism.Commands;

using Xceed.Wpf.Toolkit;

using EventHandler = System.EventHandler;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace IXVARO.NistConfiguration
{
    /// <summary>
    /// Close requests come through the base class's RequestClose event, which LaunchLoadNist hooks
    /// to close the load window.
    /// </summary>
    public class NistConfiguration_ViewModel : CloseableViewModelBase
    {
        #region Fields

        private VELMELIA.GenUtils.Sql.SqlAuthenticationMode _dbAuthMode;
        private string _dbName;
        private string _dbPassword;
        private string _dbServer;
        private string _dbUser;

        private string _fileErrorMessage = "";
        /// <summary>
        /// LoadNistExecuted creates a new timer for each load, and LoadNist starts and stops it
        /// around every file, so it stays null until the first load.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        private bool _isComplete;
        /// <summary>
        /// Null until the first Refresh, then the result of the store's connection test.
        /// </summary>
        private bool? _isDbConnected;
        private bool _isLoading;
        private string _nistFolderPath = "";
        private IEnumerable<NistFile_ViewModel> _nistFiles;
        /// <summary>
        /// Refresh and LoadNist (once per file) replace it, so the status properties report on
        /// whichever loader was created last.
        /// </summary>
        private NistHashLoader _nistHashLoader;
        /// <summary>
        /// Set only while LaunchLoadNist's modal window is open; message boxes use it as owner in
        /// preference to MainWindow.
        /// </summary>
        private NistLoadWindow _nistLoadWindow;
        private NistStore _nistStore;
        private bool _updateServerEnabled;
        #endregion fields

        #region Constructor

        /// <summary>
        /// Takes its settings from a connection string parsed by DbConnector; this constructor
        /// never starts a load on startup.
        /// </summary>
        public NistConfiguration_ViewModel(string dbConnectionString)
            : this()
        {
            var parser = DbConnector.Parse(dbConnectionString);
            this._dbServer = parser.Server;
            this._dbName = parser.Database;
            this._dbUser = parser.Login;
            this._dbPassword = parser.Password;
            this._dbAuthMode = parser.AuthMode;
            this.LaunchLoadNistOnStartup = false;
            // Builds the store and loader from the fields just set, so the status properties
            // report on this database from the start.
            this.CreateStoreAndLoader();
            this.UpdateServerEnabled = true;
        }

        /// <summary>
        /// dbAuthMode must be the exact name of a SqlAuthenticationMode member; Enum.Parse here is
        /// case-sensitive and throws on other text, so "sql" fails where "Sql" works.
        /// </summary>
        public NistConfiguration_ViewModel(
            string dbServer,
            string dbUser,
            string dbPassword,
            string dbName,
            string dbAuthMode = "Sql",
            bool launchLoadNistOnStartup = false)
            : this()
        {
            this._dbServer = dbServer;
            this._dbName = dbName;
            this._dbUser = dbUser;
            this._dbPassword = dbPassword;
            this._dbAuthMode = (VELMELIA.GenUtils.Sql.SqlAuthenticationMode)Enum.Parse(typeof(VELMELIA.GenUtils.Sql.SqlAuthenticationMode), dbAuthMode);
            this.LaunchLoadNistOnStartup = launchLoadNistOnStartup;
            this.CreateStoreAndLoader();
            this.UpdateServerEnabled = true;
            // With startup loading requested, the whole load flow, including the modal load
            // window, runs here, and the constructor returns only after that window closes.
            if (this.LaunchLoadNistOnStartup) this.LaunchLoadNist();
        }

        /// <summary>
        /// Shared by both public constructors; it creates the commands before any setting is
        /// assigned.
        /// </summary>
        private NistConfiguration_ViewModel()
        {
            // ObservesProperty re-checks the condition whenever IsLoading raises a change, so
            // browsing stays disabled during a load.
            this.BrowseCommand = new DelegateCommand(this.Browse, () => !this.IsLoading)
                .ObservesProperty(() => this.IsLoading);

            this.CancelLoadNistCommand = new DelegateCommand(this.CancelLoadNist);

            // Loading is allowed only when at least one file is marked for upload, no load is
            // running and no load has finished since the selection last changed; the three
            // observed properties are the inputs to CanLaunchLoadNist.
            this.LoadNistCommand = new DelegateCommand(this.LoadNistExecuted, this.CanLaunchLoadNist)
                .ObservesProperty(() => this.NistFiles)
                .ObservesProperty(() => this.IsLoading)
                .ObservesProperty(() => this.IsComplete);

            this.LaunchLoadNistCommand = new DelegateCommand(this.LaunchLoadNist);
            this.NavigateToNSRL = new DelegateCommand(this.LaunchNsrlSite);

            // Saving only raises NistDbSettingsChanged; storing the settings is left to the
            // event's subscribers.
            this.SaveDbSettingsCommand = new DelegateCommand(this.HandleNistDbSettingsChanged);
            this.TestDbConnectionCommand = new DelegateCommand(this.TestDbConnection);
        }

        #endregion Constructor

        #region Properties

        public DelegateCommand BrowseCommand { get; }

        /// <summary>
        /// Follows IsComplete; the IsComplete setter raises the change for this property.
        /// </summary>
        public string CancelButtonContent => this.IsComplete ? "Close" : "Cancel";

        public DelegateCommand CancelLoadNistCommand { get; }

        /// <summary>
        /// The authentication mode that is used when connecting to the database.
        /// </summary>
        public SqlAuthenticationMode DbAuthMode
        {
            get => this._dbAuthMode;
            set
            {
                // Also raises the two properties derived from the mode, so their bindings update
                // along with it.
                if (this._dbAuthMode == value) return;

                this._dbAuthMode = value;
                this.RaisePropertyChanged(nameof(this.DbAuthMode));
                this.RaisePropertyChanged(nameof(this.IsWindowsAuthentication));
                this.RaisePropertyChanged(nameof(this.SqlAuthEnabled));
            }
        }

        /// <summary>
        /// The NIST database name.
        /// </summary>
        public string DbName
        {
            get => this._dbName;
            set
            {
                if (this._dbName == value) return;

                this._dbName = value;
                this.RaisePropertyChanged(nameof(this.DbName));
            }
        }

        /// <summary>
        /// The user's password when using SQL Authentication.  This is not used for Windows Authentication.
        /// </summary>
        public string DbPassword
        {
            get => this._dbPassword;
            set
            {
                if (this._dbPassword == value) return;

                this._dbPassword = value;
                this.RaisePropertyChanged(nameof(this.DbPassword));
            }
        }

        /// <summary>
        /// The hostname/IP address of the SQL server where the NIST database resides.
        /// </summary>
        public string DbServer
        {
            get => this._dbServer;
            set
            {
                if (this._dbServer == value) return;

                this._dbServer = value;
                this.RaisePropertyChanged(nameof(this.DbServer));
            }
        }

        /// <summary>
        /// The username used to connect to the database.  This is not used for Windows Authentication.
        /// </summary>
        public string DbUser
        {
            get => this._dbUser;
            set
            {
                if (this._dbUser == value) return;

                this._dbUser = value;
                this.RaisePropertyChanged(nameof(this.DbUser));
            }
        }

        public string FileErrorMessage
        {
            get => this._fileErrorMessage;
            set
            {
                if (this._fileErrorMessage == value) return;

                this._fileErrorMessage = value;
                this.RaisePropertyChanged(nameof(this.FileErrorMessage));
            }
        }

        /// <summary>
        /// The calculated percentage of loading progress - between 0 and 100.
        /// </summary>
        public int HashImportProgress => this._nistHashLoader?.PercentComplete ?? 0;

        /// <summary>
        /// True if the background process thread is being cancelled, false otherwise.
        /// </summary>
        public bool IsCanceling =>
            this._nistHashLoader == null
                ? false
                : this._nistHashLoader.IsCancellationRequested && this.IsLoading;

        public bool IsComplete
        {
            get => this._isComplete;
            set
            {
                // Raises a change even when the value is unchanged, so the observing commands
                // re-check on every assignment.
                this._isComplete = value;
                this.RaisePropertyChanged(nameof(this.IsComplete));
                this.RaisePropertyChanged(nameof(this.CancelButtonContent));
            }
        }

        /// <summary>
        /// True if a connection to the database is established, false otherwise.
        /// </summary>
        public bool? IsDbConnected
        {
            get => this._isDbConnected;
            // Set only by Refresh; null means no connection test has run yet.
            private set
            {
                this._isDbConnected = value;
                this.RaisePropertyChanged(nameof(this.IsDbConnected));
            }
        }

        public bool IsLoading
        {
            get => this._isLoading;
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged(nameof(this.IsLoading));
                // IsCanceling depends on IsLoading, so it is raised here too.
                this.RaisePropertyChanged(nameof(this.IsCanceling));
            }
        }

        public bool IsWindowsAuthentication
        {
            get => this.DbAuthMode == SqlAuthenticationMode.Windows;
            // True selects Windows authentication and false selects SQL; any mode other than
            // Windows reads as false.
            set => this.DbAuthMode = value ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;
        }

        public string LastNistLoadedDate
        {
            // Gives "Not Loaded" when there is no loader or no date text, "Partially Loaded" when
            // the loader reports NIST as not configured but some hashes are stored, and the date
            // text otherwise; for example, 5000 stored hashes with configuration unfinished gives
            // "Partially Loaded".
            get
            {
                // The null-conditional call yields null when no loader exists, and an empty result
                // counts as not loaded as well.
                var nistLoadedDate = this._nistHashLoader?.GetNistLastLoadedDate().ToString();
                if (string.IsNullOrEmpty(nistLoadedDate))
                {
                    return "Not Loaded";
                }

                // Reached only with a loader present, because a missing loader produced a null
                // string above.
                if (!this._nistHashLoader.GetIsNistConfigured())
                {
                    return this.TotalNistValues > 0 ? "Partially Loaded" : "Not Loaded";
                }

                return nistLoadedDate;
            }
        }

        public DelegateCommand LaunchLoadNistCommand { get; }

        /// <summary>
        /// Get-only; its value depends on which constructor was used.
        /// </summary>
        public bool LaunchLoadNistOnStartup { get; }

        public DelegateCommand LoadNistCommand { get; }

        /// <summary>
        /// Owner of the load window and fallback owner for message boxes; it is assigned after
        /// construction.
        /// </summary>
        public Window MainWindow { get; set; }

        public DelegateCommand NavigateToNSRL { get; }

        /// <summary>
        /// The ADO.NET connection string built from the credentials and server info
        /// that is used to connect to the database where the NIST hash
        /// values are loaded.
        /// </summary>
        public string NistDbConnectionString
        {
            get
            {
                // Rebuilt from the current fields on every read, so edits to the Db properties
                // show up at once; settings that DbConnector.IsEmpty judges empty give an empty
                // string.
                var connectionStringParser = new DbConnector(this._dbServer, this._dbName, this._dbUser, this._dbPassword, this._dbAuthMode);
                return !connectionStringParser.IsEmpty()
                    ? connectionStringParser.GenerateConnectionString()
                    : string.Empty;
            }
        }

        public IEnumerable<NistFile_ViewModel> NistFiles
        {
            get => this._nistFiles;
            set
            {
                // UpdateNistFiles and LaunchLoadNist assign whole lists here; raising the change
                // also makes LoadNistCommand re-check.
                this._nistFiles = value;
                this.RaisePropertyChanged(nameof(this.NistFiles));
            }
        }

        public string NistFolderPath
        {
            get => this._nistFolderPath;
            set
            {
                if (this._nistFolderPath == value) return;

                this._nistFolderPath = value;
                this.RaisePropertyChanged(nameof(this.NistFolderPath));
            }
        }

        public string NistLoadingStatusText => this._nistHashLoader?.LoadingStatus ?? string.Empty;

        /// <summary>
        /// Raised by SaveDbSettingsCommand, which Refresh also runs after a successful connection
        /// test.
        /// </summary>
        public event EventHandler NistDbSettingsChanged;

        public DelegateCommand SaveDbSettingsCommand { get; }

        /// <summary>
        /// True if the server settings may be updated and SQL Server Authentication is active
        /// (Windows Auth is inactive), false otherwise.
        /// </summary>
        public bool SqlAuthEnabled => this.UpdateServerEnabled && !this.IsWindowsAuthentication;

        public DelegateCommand TestDbConnectionCommand { get; }

        /// <summary>
        /// The total count of NIST hash values stored in the NIST database.
        /// </summary>
        public long TotalNistValues => this._nistHashLoader?.GetTotalHashesLoaded() ?? 0;

        public bool UpdateServerEnabled
        {
            get => this._updateServerEnabled;
            set
            {
                this._updateServerEnabled = value;
                this.RaisePropertyChanged(nameof(this.UpdateServerEnabled));
                // SqlAuthEnabled combines this flag with the authentication mode, so it is raised
                // too.
                this.RaisePropertyChanged(nameof(this.SqlAuthEnabled));
            }
        }
        #endregion Properties

        /// <summary>
        /// Returns true at once when no load is running. During a load it asks the user; on OK it
        /// cancels the loader and clears IsLoading before allowing the close, and any other answer
        /// keeps the dialog open.
        /// </summary>
        public bool CanDialogClose()
        {
            if (this.IsLoading)
            {
                if (MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    "Closing this dialog now will stop the current process. Would you like to continue?",
                    "Configure NIST Database",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                {
                    return false;
                }

                this.CancelLoadNistCommand.Execute();
                // Cleared now so the window stops showing a load in progress; Cleanup sets it
                // false again when the background task ends.
                this.IsLoading = false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the store from the current Db properties and tests the connection. On success
        /// it offers to create a missing database and raises the save event. The loader is rebuilt
        /// even when the test fails, so later status reads use the new settings.
        /// </summary>
        public void Refresh()
        {
            this._nistStore = new NistStore(this.DbServer, this.DbUser, this.DbPassword, this.DbName, this._dbAuthMode.ToString());
            this.IsDbConnected = this._nistStore.TestDbConnection();

            // The cast depends on IsDbConnected having just been assigned.
            if ((bool)this.IsDbConnected)
            {
                this.CheckNistDbExists(this._nistStore);
                this.SaveDbSettingsCommand?.Execute();
            }

            this._nistHashLoader = new NistHashLoader(this._nistStore);

            this.RaisePropertyChanged(nameof(this.TotalNistValues));
            this.RaisePropertyChanged(nameof(this.LastNistLoadedDate));
        }

        private void Browse()
        {
            var result = FolderBrowser.GetFolder("Select directory containing NIST files.");
            // A cancelled dialog returns null, which leaves the folder and the file list as they
            // were.
            if (result == null) return;

            this.NistFolderPath = result;
            this.UpdateNistFiles();
        }

        private void CancelLoadNist()
        {
            // Only requests cancellation from the current loader; the load task ends by itself and
            // Cleanup reports the result.
            this._nistHashLoader?.Cancel();
            this.RaisePropertyChanged(nameof(this.IsCanceling));
            this.RaisePropertyChanged(nameof(this.NistLoadingStatusText));
        }

        private bool CanLaunchLoadNist()
            => this.NistFiles != null
            && this.NistFiles.Any(p => p.IsUploadFile)
            && !this.IsLoading
            && !this.IsComplete;

        private void CheckNistDbExists(NistStore nistStore)
        {
            // Returns without asking when the store reports that the database exists; on Yes, the
            // database is created through the store field, which Refresh has just set to this same
            // object.
            if (nistStore != null && nistStore.Exists) return;

            if (MessageBox.Show(
                this._nistLoadWindow ?? this.MainWindow,
                $"The NIST database does not exist.{Environment.NewLine}Would you like to create it?",
                "Create NIST Database",
                MessageBoxButton.YesNo,
                MessageBoxImage.None) == MessageBoxResult.Yes)
            {
                this._nistStore.CreateNistStore();
            }
        }

        /// <summary>
        /// Runs on the UI thread after the last file or after a failure. A load counts as complete
        /// only when the last task ran to completion, so a cancelled second file leaves IsComplete
        /// false and no completion message appears.
        /// </summary>
        private void Cleanup(Task loadTask)
        {
            this.IsLoading = false;
            this.IsComplete = loadTask.IsCompleted && !loadTask.IsCanceled && !loadTask.IsFaulted;

            this.FinalUpdateStatus(loadTask);
            this.UploadComplete();
        }

        private NistFile_ViewModel CreateNistFileViewModel(bool isUploadFile, FileInfo fi)
        {
            var vm = new NistFile_ViewModel
            {
                IsUploadFile = isUploadFile,
                FileName = fi.Name,
                FilePath = fi.FullName,
                FileSize = fi.Length,
                PercentComplete = 0
            };

            // This handler clears IsComplete whenever the file's upload flag is toggled, which
            // lets LoadNistCommand run again.
            vm.PropertyChanged += this.NistFileViewModelOnPropertyChanged;
            return vm;
        }

        private void CreateStoreAndLoader()
        {
            // Unlike Refresh, this does not test the connection or prompt the user; it only builds
            // the objects and raises the status properties.
            this._nistStore = new NistStore(this._dbServer, this._dbUser, this._dbPassword, this._dbName, this._dbAuthMode.ToString());
            this._nistHashLoader = new NistHashLoader(this._nistStore);

            this.RaisePropertyChanged(nameof(this.TotalNistValues));
            this.RaisePropertyChanged(nameof(this.LastNistLoadedDate));
        }

        private void FinalUpdateStatus(Task task)
        {
            // A faulted task shows its inner exception in a stop message; in every case the status
            // text, hash count and loaded date are then refreshed from the last file's loader.
            if (task.IsFaulted)
            {
                var exceptions = task.Exception ?? new AggregateException(new Exception("unknown error"));

                MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    "An error occurred while loading the NIST databse, the process has been aborted.\n\r\n\r" + exceptions.InnerException,
                    "Error Loading NIST Database",
                    MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }

            this.RaisePropertyChanged(nameof(this.NistLoadingStatusText));
            this.RaisePropertyChanged(nameof(this.TotalNistValues));
            this.RaisePropertyChanged(nameof(this.LastNistLoadedDate));
        }

        /// <summary>
        /// A new loader for each file, all sharing the store built from the current settings.
        /// </summary>
        private NistHashLoader GetHashLoader()
            => new NistHashLoader(this._nistStore);

        private void HandleNistDbSettingsChanged()
        {
            this.NistDbSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LaunchLoadNist()
        {
            // Runs Refresh through the command, which replaces the store and loader and sets
            // IsDbConnected.
            this.TestDbConnectionCommand?.Execute();

            if (this.IsDbConnected == false)
            {
                MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    $"Cannot connect to the NIST database.{Environment.NewLine}Please correct the connection information and try again.",
                    "Load NIST Database",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            if (this._nistStore?.Exists == false)
            {
                MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    $"The NIST database does not exist. Please create the database and try again.",
                    "Load NIST Database",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            // Missing tables are created without asking, unlike a missing database.
            if (this._nistStore?.TablesExist == false)
            {
                this._nistStore.CreateNistStore();
            }

            // Starting with an empty list keeps LoadNistCommand disabled until a folder is browsed
            // in the load window.
            this.NistFiles = new List<NistFile_ViewModel>();

            // Create a modal window to load the NIST database.
            this._nistLoadWindow = new NistLoadWindow { NistConfiguration_ViewModel = this };

            EventHandler eventHandler = (s, e) =>
            {
                this._nistLoadWindow.Close();
            };
            // Routes the base class's close request to the load window while that window is shown.
            this.RequestClose += eventHandler;

            this._nistLoadWindow.Owner = this.MainWindow;
            // Blocks until the load window closes.
            this._nistLoadWindow.ShowDialog();

            // Detached once the window has closed, so a later close request does not reach the
            // closed window.
            this.RequestClose -= eventHandler;

            this._nistLoadWindow = null;
        }

        private void LaunchNsrlSite()
            => Process.Start("http://support.example/nist.html");

        /// <summary>
        /// Runs on a worker thread and waits for each file's task before starting the next. Index 0
        /// tells LoadHashesAsync it has the first file and index Count-1 that it has the last: with
        /// three files the flags are (true,false), (false,false), (false,true), and a single file
        /// gets (true,true).
        /// </summary>
        private void LoadNist()
        {
            Task loadTask = null;
            try
            {
                // Index numbers the upload files from 0 after filtering, and Count is how many
                // upload files there are.
                foreach (var param in this.NistFiles
                    .Where(p => p.IsUploadFile)
                    .Select((value, i) => new LoadNistTaskParams { Index = i, Count = this.NistFiles.Count(p => p.IsUploadFile), ViewModel = value }))
                {
                    this._nistHashLoader = this.GetHashLoader();
                    this._nistHashLoader.NsrlFilePath = param.ViewModel.FilePath;

                    // Changes are raised through the dispatcher because this method runs off the
                    // UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.RaisePropertyChanged(nameof(this.NistLoadingStatusText));
                    });

                    // The handler captures this file's view model and is removed after the file,
                    // so each tick updates only the file being loaded.
                    EventHandler tickHandler = (sender, args) => this.UpdateStatus(param.ViewModel);
                    this._dispatcherTimer.Tick += tickHandler;
                    this._dispatcherTimer.Start();
                    loadTask = this._nistHashLoader.LoadHashesAsync(param.Index == 0, param.Index == param.Count - 1);
                    try
                    {
                        // Wait throws an AggregateException when the task faults or is cancelled,
                        // which ends the loop; the finally blocks still stop the timer and run
                        // Cleanup.
                        loadTask.Wait();
                    }
                    finally
                    {
                        this._dispatcherTimer.Stop();
                        this._dispatcherTimer.Tick -= tickHandler;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.RaisePropertyChanged(nameof(this.NistLoadingStatusText));
                            // Set to 100 in the finally block, whether the wait returned or threw.
                            param.ViewModel.PercentComplete = 100;
                        });
                    }
                }
            }
            finally
            {
                // Cleanup receives the last task started, and that task's state decides
                // IsComplete.
                Application.Current.Dispatcher.Invoke(() => { this.Cleanup(loadTask); });
            }
        }

        private void LoadNistExecuted()
        {
            // Set on the UI thread before the task starts, so Browse and Load are disabled at
            // once.
            this.IsLoading = true;

            // Created on the UI thread, so its Tick handlers run on that thread's dispatcher even
            // though LoadNist starts it from the worker.
            this._dispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

            Task.Run(() => { this.LoadNist(); });
        }

        private void NistFileViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(NistFile_ViewModel.IsUploadFile))
            {
                // A changed selection makes a finished load repeatable.
                this.IsComplete = false;
            }
        }

        private void TestDbConnection()
        {
            // A connection test is a full Refresh.
            this.Refresh();
        }

        /// <summary>
        /// Lists the .zip files and then the .iso files in the folder and keeps those the reader
        /// factory validates; zip files start unselected and iso files selected. A missing folder
        /// does nothing, and when no file is valid the previous list stays and a message is shown.
        /// </summary>
        private void UpdateNistFiles()
        {
            var uploadPath = new DirectoryInfo(this.NistFolderPath);
            if (!uploadPath.Exists) return;

            var nistFiles = new List<NistFile_ViewModel>();
            foreach (var fi in uploadPath.GetFiles("*.zip"))
            {
                // Each call overwrites FileErrorMessage, so after both loops it reflects only the
                // last file checked.
                if (this.ValidateNistFile(fi.FullName))
                {
                    nistFiles.Add(this.CreateNistFileViewModel(isUploadFile: false, fi: fi));
                }
            }

            foreach (var fi in uploadPath.GetFiles("*.iso"))
            {
                if (this.ValidateNistFile(fi.FullName))
                {
                    nistFiles.Add(this.CreateNistFileViewModel(isUploadFile: true, fi: fi));
                }
            }

            if (nistFiles.Any() != true)
            {
                MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    $"No valid NIST files were found at the supplied location.",
                    $"Configure NIST Database",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else
            {
                this.NistFiles = nistFiles;
                this.IsLoading = false;
                this.IsComplete = false;
            }
        }

        /// <summary>
        /// Called on each timer tick on the UI thread; copies the loader's percentage into the
        /// file's view model and refreshes the status properties that query the loader.
        /// </summary>
        private void UpdateStatus(object param)
        {
            var vm = (NistFile_ViewModel)param;
            vm.PercentComplete = this.HashImportProgress;

            this.RaisePropertyChanged(nameof(this.TotalNistValues));
            this.RaisePropertyChanged(nameof(this.NistLoadingStatusText));
            this.RaisePropertyChanged(nameof(this.LastNistLoadedDate));
        }

        private void UploadComplete()
        {
            // Shown only when Cleanup found that the last task ran to completion.
            if (this.IsComplete)
            {
                MessageBox.Show(
                    this._nistLoadWindow ?? this.MainWindow,
                    $"Upload Complete.",
                    $"Configure NIST Database",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns false for a blank path or when an exception is thrown, whose message goes to
        /// FileErrorMessage; a check that completes, valid or not, clears the message.
        /// </summary>
        private bool ValidateNistFile(string nistFilePath)
        {
            var isValid = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(nistFilePath))
                {
                    isValid = NistFileReaderFactory.GetNistReader(nistFilePath).Validate(nistFilePath);
                }
                this.FileErrorMessage = "";
            }
            catch (Exception e)
            {
                this.FileErrorMessage = e.Message;
            }
            return isValid;
        }
    }
}
