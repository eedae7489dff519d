using Relativity.Logging;
using System;
using System.IO;


namespace OutsideIn
{
    /// <summary>
    /// Defines some parameters used by OI Sessions
    /// </summary>
    public sealed class OutsideInConfig
    {
        /// <summary>
        /// Each optional value pairs with a flag, so an explicit zero is different from "not set".
        /// </summary>
        private DirectoryInfo m_InstallLocationDirectory;
        internal bool m_bHasIdleWorkerTimeout = false;
        private uint m_IdleWorkerTimeout;
        internal bool m_bHasMinimumWorkerCount = false;
        private uint m_MinimumWorkerCount;

        /// <summary>
        /// Gets or sets the location the OI libraries are installed in (e.g. folder where outsideinlib is, etc.)
        /// Consumer can take ownership of the install and use this parameter to set where outside-in libraries have been installed
        /// </summary>
        public DirectoryInfo InstallLocation
        {
            get {
                return m_InstallLocationDirectory;
            }

            set {
                m_InstallLocationDirectory = value;
            }
        }

        /// <summary>
        /// How long the session should stay active if idle.  If set to zero, only one conversion at a time will be allowed.
        /// For higher volumes, keep >= 120s.  For low volumes, 30s is default.  Sessions are not pooled so previously idled
        /// connections will not be reused.
        /// </summary>
        public uint IdleWorkerTimeout
        {
            get
            {
                return m_IdleWorkerTimeout;
            }

            // Zero is a valid setting that allows one conversion at a time. The flag records that
            // it was chosen.
            set {
                m_IdleWorkerTimeout = value;
                m_bHasIdleWorkerTimeout = true;
            }
        }

        /// <summary>
        /// This property is deprecated.  No more than one worker will currently be launched per session with this release.
        /// The worker timeout was constructed so that asynch conversions could be submitted and they would then later complete.
        /// Time constraints have moved this to the backlog categorized as a future enhancement, so we do not need this feature currently.
        /// The worker timeout feature will assist throughput only for large single conversions > 100 MB or so.  It has a negative impact
        /// on throughput if it is turned way up and configured to launch many worker threads when the workload can be better served with
        /// many OI sessions, contrary to older published documentation.
        /// </summary>
        [Obsolete("MinimumWorkerCount is deprecated")]
        public uint MinimumWorkerCount
        {
            get
            {
                return m_MinimumWorkerCount;
            }

            // Setting this still marks the value as present, even though the property is
            // deprecated.
            set
            {
                m_MinimumWorkerCount = value;
                m_bHasMinimumWorkerCount = true;
            }
        }
        

        /// <summary>
        /// Leaves both flags false and the install location null.
        /// </summary>
        public OutsideInConfig()
        {
            
        }

        /// <summary>
        /// Marks both values as explicitly set, including zeros.
        /// </summary>
        public OutsideInConfig(DirectoryInfo InstallLocation, uint IdleWorkerTimeout, uint MinimumWorkerCount)
        {
            m_InstallLocationDirectory = InstallLocation;
            m_MinimumWorkerCount = MinimumWorkerCount;
            m_bHasMinimumWorkerCount = true;
            m_IdleWorkerTimeout = IdleWorkerTimeout;
            m_bHasIdleWorkerTimeout = true;
        }

        /// <summary>
        /// Copies field by field, and the DirectoryInfo reference is shared. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public OutsideInConfig(OutsideInConfig original)
        {
            this.m_bHasIdleWorkerTimeout = original.m_bHasIdleWorkerTimeout;
            this.m_bHasMinimumWorkerCount = original.m_bHasMinimumWorkerCount;
            this.m_IdleWorkerTimeout = original.m_IdleWorkerTimeout;
            this.m_InstallLocationDirectory = original.m_InstallLocationDirectory;
            this.m_MinimumWorkerCount = original.m_MinimumWorkerCount;
        }
    }
}
