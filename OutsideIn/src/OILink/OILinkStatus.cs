using System.IO;
using OutsideIn.Common.Interface;

namespace OILink
{
    /**
     * A class that represents the status structure as returned by the get_status
     * function.
     */
    public class OILinkStatus : IOILinkStatus
    {

        /// <summary>
        /// Starts false and stays false until setAvailable(true) is called; nothing else in this
        /// class changes it.
        /// </summary>
        private bool available;

        private FileInfo executable;

        private string problem;
        /// <summary>
        /// Null until the setter is assigned; the constructor leaves it unset.
        /// </summary>
        private IOITVersion m_VersionInfo;
        public IOITVersion VersionInfo
        {
            get
            {
                return m_VersionInfo;
            }
            set
            {
                m_VersionInfo = value;
            }
        }

        /**
         * Construct and initialize a OILinkStatus object.
         * 
         */
        public OILinkStatus()
        {
            // Explicit default so a status built without any further setup reports the engine as
            // not available.
            available = false;
        }

        /**
         * Answers the question of whether there is a corresponding OILink loaded and
         * available.
         * 
         * @return true if OILink is available; false otherwise
         * 
         */
        public bool isAvailable()
        {
            return available;
        }

        /**
         * Establishes whether the corresponding OILink is available.
         * 
         * @param available
         *            true if the corresponding OILink is available; false otherwise
         * 
         */
        public void setAvailable(bool available)
        {
            this.available = available;
        }

        /**
         * Get this OILink's executable file.
         * 
         * @return this OILink's executable file
         * 
         */
        public FileInfo getExecutable()
        {
            // Null unless setExecutable was called; callers should check before using the file.
            return executable;
        }

        /**
         * Establishes wherever this OILink has an executable file.
         * 
         * @param executable
         *            this OILink's executable file
         * 
         */
        public void setExecutable(FileInfo executable)
        {
            this.executable = executable;
        }

        /**
         * Gets any problem description associated with this OILink.
         * 
         * @return a description of the problem with this OILink
         * 
         */
        public string getProblem()
        {
            // Null when no problem has been recorded; the class does not clear it when
            // availability changes.
            return problem;
        }

        /**
         * Sets the problem description associated with this OILink.
         * 
         * @param problem
         *            the problem description
         * 
         */
        public void setProblem(string problem)
        {
            this.problem = problem;
        }
    }
}
