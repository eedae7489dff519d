/*
 * Holds process-wide settings for the library: license state, log location, a license server
 * address and the supported TCode versions. A static constructor fills in the defaults. Key reads
 * through License, so a key must be installed, as InitializeFramework does, before Key is read.
 * LogError appends tab-separated lines to the log file under a lock, with the user data compressed
 * and Base64-encoded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using System.IO.Compression;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Licensing;
namespace ZalsaRen.Analytics.NearDuplicate
{
    public static class Framework
    {
        /// <summary>
        /// Element 0 is reported as LatestTCodeVersion, so the newest version must stay first.
        /// </summary>
        static readonly string[] _TCodeVersions = new[] { "1.0" };
        public static string LogPath { get; set; }
        static readonly object _logLock = new object();
        /// <summary>
        /// Assigning null throws; any other key replaces License with a new LicenseInfo wrapping
        /// it.
        /// </summary>
        internal static IPolarisKey Key { get { return License.Key; } private set { if (value == null) { throw new ArgumentNullException("value"); } License = new LicenseInfo(value); } }
        internal static string PolarisDir { get { return System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMERA"), "Polaris"); } }
        static string _tempKey;
        public static string TempKey
        {
            get { return _tempKey; }
            set
            {
                if (_tempKey != value) {
                    _tempKey = value;
                }
            }
        }
        public static string LicenseServerAddress { get; set; }
        public static LicenseInfo License { get; private set; }
        static Framework() {
            LicenseServerAddress = "LOCALHOST";
            // The file name uses the date at type initialization, so one process keeps writing the
            // same file unless LogPath is reassigned.
            LogPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"SOLMERA","Polaris","Logs"),DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            SqlDatabase.DefaultRequiredVersion = "10.0";
        }
        public static void InitializeFramework()
        {
            Key = new DebugKey();
        }
        static void InitializeFramework(int argument)
        {
            // Only an argument equal to the hash of the calling assembly's full name installs a
            // key; otherwise License is cleared before throwing.
            if (argument != Assembly.GetCallingAssembly().FullName.GetHashCode()) {
                License = null;
                throw new ArgumentException("Argument is invalid", "argument");
            }
            Key = new DebugKey();
        }
        /// <summary>
        /// Returns a copy so callers cannot alter the shared array.
        /// </summary>
        internal static string[] TCodeVersions { get { return (string[])_TCodeVersions.Clone(); } }
        internal static string LatestTCodeVersion { get { return _TCodeVersions[0]; } }
        internal static bool SupportsTCodeVersion(string version)
        {
            return _TCodeVersions.Contains(version);
        }
        public static void LogError(string message, string category)
        {
            LogError(message, category, String.Empty);
        }
        public static void LogError(string message, string category, string userData)
        {
            if (LogPath == null) {
                return;
            }
            lock(_logLock) {
                var logPath = Path.GetDirectoryName(LogPath);
                if (logPath == null) {
                    return;
                }
                Directory.CreateDirectory(logPath);
                // userData must not be null, because Encoding.GetBytes rejects null; the
                // two-argument overload passes String.Empty.
                string encodedData = Convert.ToBase64String(Compress(userData));
                var entry = String.Format("{0}\t{1}\t{2}\t{3}{4}", DateTime.Now.ToShortTimeString(), category, message, encodedData, Environment.NewLine);
                File.AppendAllText(LogPath, entry, Encoding.UTF8);
            }
        }
        static byte[] Compress(string userData)
        {
            var bytes = Encoding.UTF8.GetBytes(userData);
            using (var mem = new MemoryStream())
            using (var zip = new DeflateStream(mem, CompressionMode.Compress)) {
                zip.Write(bytes, 0, bytes.Length);
                // The deflate stream is closed before ToArray so its final block reaches the
                // memory stream; ToArray still works on a closed MemoryStream.
                zip.Close();
                return mem.ToArray();
            }
        }
    }
}
