using System;
using System.Linq;
using OILink;
using System.IO;
using Relativity.Logging;
using OutsideIn.Common;
using System.Runtime.CompilerServices;

namespace OutsideIn
{
    /// <summary>
    /// Static facade over the local OILink setup. Install location and IPC choice can only be set
    /// before the core libraries are initialized. The first call that initializes them fixes both
    /// for the life of the process.
    /// </summary>
    public class OutsideIn
    {
        private static OutsideInConfig m_Configuration = null;

        /// <summary>
        /// Default cap in MB for each helper process. Exporters read it when they are created.
        /// </summary>
        private static int _ProcessMemoryLimitInMBs = 1024;

        /// <summary>
        /// Values below this floor are raised to it.
        /// </summary>
        private const int MINIMUM_PROCESS_MEM_LIMIT = 500;

        /// <summary>
        /// The supported IPC implementations
        /// </summary>
        public enum IPCMethodChoices
        {
            SharedMemory,
            StandardIO
        }

        /// <summary>
        /// Shared memory is the default IPC. It can only be changed before initialization.
        /// </summary>
        private static IPCMethodChoices _IPCMethodToUse = IPCMethodChoices.SharedMemory;

        private static OILink.API.IOILinkFactory factory = null;

        /// <summary>
        /// Gets or sets (only prior to initialization) the installation location for OI
        /// </summary>
        public static DirectoryInfo InstallLocation
        {
            get
            {
                if (m_Configuration != null)
                    return m_Configuration.InstallLocation;
                else
                    return null;
            }
            // Setting this loads the core libraries. A second set, or a set after any call that
            // initialized them, throws OutsideInException.
            set
            {
                // Set configuration object and create OILink factory object
                Init(new OutsideInConfig() { InstallLocation = value });
            }

        }

        /// <summary>
        /// Gets or sets the memory limit for OutsideIn LocalOilink processes.  Set before exporter is created.
        /// If the limit is exceeded, oi.exe will terminate and Export will throw an exception.
        /// </summary>
        [Obsolete("Please use Exporter.ProcessMemoryLimit")]
        public static int ProcessMemoryLimitInMBs
        {
            get
            {
                return _ProcessMemoryLimitInMBs;
            }
            set
            {
                // Clamped to the floor, so setting 200 stores 500 and passes 500 on.
                _ProcessMemoryLimitInMBs = (value < MINIMUM_PROCESS_MEM_LIMIT) ? MINIMUM_PROCESS_MEM_LIMIT : value;
                LocalOILinkFactory.SetProcessMemoryLimit(_ProcessMemoryLimitInMBs);
            }

        }

        /// <summary>
        /// Gets or sets the IPC to be used by OI for communication between oisnd and OI (.NET wrapper for Outside In Technology)
        /// Setting the value is useful if shared memory is causing difficulties across multiple processes on a given machine
        /// </summary>
        public static IPCMethodChoices IPCMethodToUse
        {
            get
            {
                return _IPCMethodToUse;
            }
            set
            {
                // The field changes before the factory call. After initialization that call throws
                // InvalidOperationException.
                _IPCMethodToUse = value;
                LocalOILinkFactory.SetUseSharedMemory(value == IPCMethodChoices.SharedMemory);
            }
        }

        /// <summary>
        /// Provides a way to pass a configuration object which is used to construct the IOILinkFactory object
        /// A SetConfiguration method in conjunction with a getter and/or constructor might be more useful
        /// as some of the below parameters have defaults that a consumer may want to examine
        /// </summary>
        /// <param name="Config">OutsideInConfig object used to create the OILinkFactory</param>
        public static void SetConfiguration(OutsideInConfig Config)
        {
            // Succeeds only once, and only before the core libraries are initialized by any other
            // path.
            Init(Config);
        }


        /// <summary>
        /// Initializes the OutsideIn .NET wrapper by caching configuration parameters
        /// </summary>
        /// <param name="Config">Cannot be null for first call</param>
        private static void Init(OutsideInConfig Config)
        {
            try
            {
                // An existing factory is kept. Its install location was captured when it was
                // built.
                if (factory == null)
                {
                    factory = new LocalOILinkFactory(Config?.InstallLocation);
                }
                var Status = LocalOILinkFactory.Status;
                // A non-null status means initialization already ran, whether it succeeded or
                // failed. The location can no longer be changed.
                if (Status != null)
                {
                    throw new OutsideInException("The location has already been set.");
                }
                // Loads the core libraries. A status that reports a problem still stays cached, so
                // later calls get the same failure.
                Status = LocalOILinkFactory.InitOILink(new LocalOILinkConfiguration());
                if (!Status.isAvailable())
                {
                    throw new OutsideInException(Status.getProblem());
                }
                // Stores a copy only after a successful init, so InstallLocation reads null until
                // then. Later changes to the caller's object have no effect.
                m_Configuration = new OutsideInConfig(Config);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Private, so the type is used only through its static members.
        /// </summary>
        private OutsideIn()
        {

        }


        /// <summary>
        /// Creates a new Exporter configured to use the LocalOILink (outside in libraries on this machine)
        /// LocalOILink is otherwise assumed if no IOILink object is passed to Exporter constructor
        /// </summary>
        public static Exporter NewLocalExporter()
        {
            // can be null if not explicitly initialized with config
            if (factory == null)
            {
                // Builds the factory lazily. Without a configuration the location is null.
                factory = new LocalOILinkFactory(m_Configuration?.InstallLocation);
            }

            // The memory limit is read when the exporter is created, so changes made later do not
            // reach this exporter.
            LocalOILinkConfiguration config = new LocalOILinkConfiguration()
            {
                ProcessMemoryLimit = _ProcessMemoryLimitInMBs
            };

            return global::OutsideIn.Factory.ExporterFactory.NewExporter(factory, config);
        }

        /// <summary>
        /// Creates a new Exporter configured to use the LocalOILink (outside in libraries on this machine).  Optionally use IAuthenticate object
        /// to route communications from the core libraries to the .NET wrapper in order to provide additional input that may be required by the libraries.
        /// LocalOILink is otherwise assumed if no IOILink object is passed to Exporter constructor
        /// </summary>
        public static Exporter NewLocalExporter(IAuthenticate UserAuthentication)
        {
            // can be null if not explicitly initialized with config
            if (factory == null)
            {
                factory = new LocalOILinkFactory(m_Configuration?.InstallLocation);
            }

            // This overload sets no memory limit on the configuration.
            LocalOILinkConfiguration config = new LocalOILinkConfiguration(UserAuthentication);

            return global::OutsideIn.Factory.ExporterFactory.NewExporter(factory, config);
        }

        /// <summary>
        /// Gets the version of the core (and in this case the local) outside-in libraries
        /// </summary>
        /// <returns>Null if unable to obtain</returns>
        public static OutsideInVersion GetCoreVersion()
        {
            // This initializes the core libraries with a default configuration if nothing has yet.
            // After that, the install location and IPC choice can no longer be set.
            var Status = LocalOILinkFactory.InitOILink(new LocalOILinkConfiguration());
            // Returns null when initialization failed or produced no status.
            if ((Status != null) && (Status.isAvailable()))
            {
                return new OutsideInVersion(Status.VersionInfo);
            }
            
            return null;
        }

        /// <summary>
        /// Might not be required
        /// </summary>
        public static void Shutdown()
        {

        }

        /// <summary>
        /// Enables the consumer to set the logger for the .NET implementation
        /// If no logger is set then all .NET Implementation logging by default goes to the standard Trace facility
        /// </summary>
        /// <param name="Logger">Instance of a class that implements ILog</param>
        public static void SetLogger(ILog Logger)
        {
            // Until this is called, logging goes to Trace.
            OutsideInGlobals.SetLogger(Logger);
        }
    }
}
