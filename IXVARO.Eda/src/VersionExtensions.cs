using System;

namespace IXVARO.Eda
{
    public static class VersionExtensions
    {
        /// <summary>
        /// Returns an int representation of a System.Version for logging purposes.
        /// It allows us to easily determine which binary the activity was performed in.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="includeBuildNumber"></param>
        /// <param name="includeRevision"></param>
        /// <returns></returns>
        public static int ToInt(this Version version, bool includeBuildNumber = true, bool includeRevision = true)
        {
            int versionInt = 0;

            if (version.Major > 0)
                versionInt += version.Major * 100000;

            if (version.Minor > 0)
                versionInt += version.Minor * 1000;

            if (includeBuildNumber == true && version.Build > 0)
                versionInt += version.Build * 100;

            if (includeRevision == true && version.Revision > 0)
                versionInt += version.Revision;

            return versionInt;
        }
    }
}
