using OutsideIn.Common.Interface;
using OILink;
using OILink.API;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace OutsideIn
{
    /// <summary>
    /// Provides the default implementation of the IOILinkFactory to communicate with local outside in libraries
    /// </summary>
    public class LocalOILinkFactory : IOILinkFactory
    {
        /// <summary>
        /// Public Access to the status -- set on initialization.  Not available (and null) until OILink has been initialized
        /// </summary>
        public static IOILinkStatus Status { get; private set; }

        /// <summary>
        /// Static and shared by every factory instance. The first init reads it.
        /// </summary>
        private static DirectoryInfo _InstallLocation;

        public LocalOILinkFactory(DirectoryInfo installLocation)
        {
            // Once initialized, a new factory does not change the location the libraries were
            // loaded from.
            if (Status == null)
            {
               _InstallLocation = installLocation;
            }
        }

        /// <summary>
        /// Each call returns a new link for the given configuration. Links are not pooled.
        /// </summary>
        public IOILink GetNewOILink(IOILinkConfiguration Config)
        {
            return new OILink.OILink(Config);
        }

        /// <summary>
        /// If the OILink has been initialized, this provides the status -- returns null if OI hasn't been called
        /// Other implementations of IOILinkFactory may create the OILink here
        /// </summary>
        /// <returns>Null or the status of the OILink Link</returns>
        public IOILinkStatus GetStatus()
        {
            return Status;
        }

        /// <summary>
        /// Instance form of InitOILink with the same run-once behaviour.
        /// </summary>
        public IOILinkStatus Init(IOILinkConfiguration Config)
        {
            return InitOILink(Config);
        }

        /// <summary>
        /// Returns the current OILink status.  If the OI Core libraries haven't been loaded, they
        /// will be with the specified configuration.  Subsequent calls (provided it was successful) ignore the parameter
        /// </summary>
        public static IOILinkStatus InitOILink(IOILinkConfiguration Config)
        {
            // Runs init at most once per process. The first configuration wins and later arguments
            // are ignored.
            if (Status == null)
            {
                // Reads the static install location, so a factory must be constructed before this
                // is first called.
                Status = OILink.OILink.init(_InstallLocation, Config);
            }
            return Status;
        }

        /// <summary>
        /// Affects all subsequent Exporters created after the first is created
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetUseSharedMemory(bool useSharedMemory)
        {
            // Synchronized so concurrent setters don't interleave with each other. The IPC mode is
            // read by init and cannot change afterward.
            if (Status == null)
            {
                // must be called prior to calling OILink.init(...)
                OILink.OILink.UseSharedMemory = useSharedMemory;
            }
            else
            {
                throw new InvalidOperationException("Cannot change IPC type after OI has been initialized");
            }
        }

        public static void SetProcessMemoryLimit(int MemoryLimit)
        {
            // No floor is applied here. The clamp exists only in the OutsideIn setter.
            OILink.OILink.SetProcessMemoryLimit(MemoryLimit);
        }
    }
}
