using System;
using System.Text;
using System.Runtime.InteropServices;

namespace IXVARO.Eda.Util {
    public static class ProcessUtil {
        /// <summary>
        /// GetWin32Windows ShortName
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", SetLastError = true)]
        private static extern int GetShortPathName(
            string pathName,
            StringBuilder shortName,
            int cbShortName);

        /// <summary>
        /// covert to shortname
        /// </summary>
        private static string ToShortName(string fileName) {
            // The buffer holds 300 characters; a zero result means the call failed, and the
            // original name is then returned.
            StringBuilder shortNameBuilder = new StringBuilder(300);
            if (GetShortPathName(fileName, shortNameBuilder, 300) == 0)
                return fileName;

            return shortNameBuilder.ToString();
        }

        /// <summary>
        /// Verifies the process name.
        /// </summary>
        /// <param name="existingProcessName">Name of the existing process.</param>
        /// <param name="expectedProcessName">Expected process name.</param>
        public static bool VerifyProcessName(string existingProcessName, string expectedProcessName) {
            // Comparisons ignore case; the full expected name is tried first, then its 8.3 short
            // form, because a process may report the short name.
            if (String.Compare(existingProcessName, expectedProcessName, true) == 0)
                return true;

            // if the process is using a shortname for the process... see if the shortname match
            if (String.Compare(existingProcessName, ToShortName(expectedProcessName), true) == 0)
                return true;

            return false;
        }
    }
}
