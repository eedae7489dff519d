/*
 * Supplies the application's well-known file and folder locations, each built on first access and
 * cached in a static field. Machine-wide items live under the CommonApplicationData folder in a
 * fixed two-level subfolder, and the per-user store lives under LocalApplicationData in the same
 * subfolder pair. Several properties derive from MachineDataDirectory.
 */
using System;

namespace DiscoveryPortal.Common
{
    public class Paths
    {
        /// <summary>
        /// Backing caches, which stay null until the matching property is first read.
        /// </summary>
        private static DirectoryPath jobDataStoreFolder;

        private static DirectoryPath logFileDirectory;

        private static FilePath machineConfigFile;

        private static DirectoryPath machineDataDirectory;

        private static FilePath machineStoreFile;

        private static FilePath userStoreFile;
            
        /// <summary>
        /// Builds and caches the path once; later reads return the cached value even if the
        /// environment changes.
        /// </summary>
        public static DirectoryPath JobDataStoreFolder => jobDataStoreFolder ?? (jobDataStoreFolder = MachineDataDirectory.CombineDirectory("Jobs"));

        public static FilePath MachineConfigFile => machineConfigFile ?? (machineConfigFile = MachineDataDirectory.ToFile("DiscoveryPortal.json"));

        /// <summary>
        /// The Logs directory sits inside the same folder as MachineDataDirectory, but it is built
        /// separately rather than derived from it.
        /// </summary>
        public static DirectoryPath LogFileDirectory => logFileDirectory ?? (logFileDirectory = DirectoryPath.Create(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriviDor", "DiscoveryPortal", "Logs"));

        public static DirectoryPath MachineDataDirectory => machineDataDirectory ?? (machineDataDirectory = DirectoryPath.Create(Environment.SpecialFolder.CommonApplicationData, "PriviDor","DiscoveryPortal"));

        public static FilePath MachineStoreFile => machineStoreFile ?? (machineStoreFile = MachineDataDirectory.ToFile("DiscoveryPortal.store"));

        /// <summary>
        /// The user store has the same file name as MachineStoreFile but sits under the per-user
        /// LocalApplicationData folder.
        /// </summary>
        public static FilePath UserStoreFile => userStoreFile ?? (userStoreFile = DirectoryPath.Create(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PriviDor", "DiscoveryPortal").ToFile("DiscoveryPortal.store"));
    }
}
