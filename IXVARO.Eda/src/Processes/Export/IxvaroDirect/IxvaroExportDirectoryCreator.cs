/*
 * Turns a possibly relative export path into a rooted one under the home directory and creates it
 * along with any missing parents. Any failure during creation is wrapped in an
 * ExportPrerequisiteException. Each directory this code creates whose own name starts with "$",
 * such as the staging directory, is marked hidden.
 */
using System;
using System.IO;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroExportDirectoryCreator : IIxvaroExportDirectoryCreator
    {
        public const String StagingDir = "$EdaDirectImport";

        public string CreateOutputDirectory(String exportDirectory, string homeDir)
        {
            var baseDirectoryPath = exportDirectory;
            if (!Path.IsPathRooted(baseDirectoryPath))
            {
                baseDirectoryPath = Path.Combine(homeDir, baseDirectoryPath);
            }

            // If homeDir is itself relative, the combined path is still unrooted and is rejected
            // here.
            if (string.IsNullOrWhiteSpace(baseDirectoryPath) || !Path.IsPathRooted(baseDirectoryPath))
            {
                throw new ExportPrerequisiteException("The output directory appears to be invalid. Please ensure this value contains a fully qualified directory path.");
            }

            try
            {
                CreateDirectory(baseDirectoryPath);
            }
            catch (Exception ex)
            {
                throw new ExportPrerequisiteException(
                    String.Format("The export could not be started because the output directory could not be created. Reason: {0}{1}Please modify the export directory to an accessible path before continuing.",
                        ex.Message, Environment.NewLine), ex);
            }

            return baseDirectoryPath;
        }

        private static void CreateDirectory(String subfolder)
        {
            if (string.IsNullOrEmpty(subfolder) || Directory.Exists(subfolder))
            {
                return;
            }

            // Recursing first creates ancestors from the root down. Recursion ends at an existing
            // directory or at a root, where GetDirectoryName yields null.
            CreateDirectory(Path.GetDirectoryName(subfolder));
            var directory = Directory.CreateDirectory(subfolder);

            // Only directories created in this call are hidden; existing ones keep their
            // attributes.
            if (directory.Name.StartsWith("$"))
            {
                // Make the directory hidden
                directory.Attributes |= FileAttributes.Hidden;
            }
        }
    }
}
