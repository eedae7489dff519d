/*
 * Keeps a source's input string and its loose-file list in step. For file sources the input holds
 * a common folder, a "?" and a "|"-separated list of relative names, such as
 * "C:\d\?a.txt|s\b.txt". InputToLooseFiles expands that into full paths, and
 * LooseFileListToInputString rebuilds it by finding the longest common folder.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Sources;
using IXVARO.EdaRepository;

namespace IXVARO.Eda {
    
    public static class SourceExtensions {
        /// <summary>
        ///     Changes the path of the source's input property
        ///     but otherwise will leave the file list unchanged.
        /// </summary>
        /// <param name="source">Source to change.</param>
        /// <param name="newInputPath">New input path.</param>
        public static void ChangeInputPath(this Source source, string newInputPath) {
            newInputPath = newInputPath.StripBackslash();
            if (source.Type == SourceType.Files) {
                // Only the part after the first "?" is kept as the file list. For example, Input
                // "C:\old\?a.txt|b.txt" with new path "D:\new" becomes "D:\new\?a.txt|b.txt".
                var sourceParts = source.Input.Split('?');
                if (sourceParts.Length > 1) {
                    var fileListPart = sourceParts[1];
                    source.Input = $"{newInputPath}\\?{fileListPart}";
                } else {
                    // Something went wrong, but make the best of it.
                    source.Input = newInputPath;
                }
            } else {
                // All other input types are pretty much what you see, isn't it?
                source.Input = newInputPath;
            }
        }

        /// <summary>
        /// True if the path for the first filename in the input string is a
        /// UNC path.
        /// </summary>
        /// <returns></returns>
        public static bool InputIsNetworkPath(this Source source) {
            if (string.IsNullOrWhiteSpace(source.Input))
                return false;

            string firstInput;

            // Forensic image inputs are tested whole. Other types go through FirstLooseFileInput,
            // which returns null for anything but a file source, making the result false.
            if (source.Type == SourceType.ForensicImage) {
                firstInput = source.Input;
            } else {
                firstInput = source.FirstLooseFileInput();
            }

            return (!string.IsNullOrWhiteSpace(firstInput) && firstInput.IsNetworkPath());
        }

        /// <summary>
        ///     Converts an input string into the LooseFiles property.
        /// </summary>
        /// <param name="source">Source to convert.</param>
        public static void InputToLooseFiles(this Source source) {
            if (!string.IsNullOrWhiteSpace(source.Input)) {
                var path = source.PathFromInput().AddBackslash();
                // If the input has no "?", IndexOf gives -1 and the whole input is taken as the
                // file list.
                var files = source.Input.Substring(source.Input.IndexOf('?') + 1);
                files = path + files;
                // The folder is put before the first name and after each "|". With folder C:\d\,
                // "a.txt|s\b.txt" becomes "C:\d\a.txt|C:\d\s\b.txt" before splitting.
                files = files.Replace("|", "|" + path);
                source.LooseFiles = new List<string>(files.Split(new[] {'|'},
                    System.StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        ///     From loose files string represenation to input String.
        /// </summary>
        public static string LooseFileListToInputString(List<string> looseFiles) {
            Log.Debug("Extensions.LooseFileListToInputString():");

            if (looseFiles == null || looseFiles.Count == 0)
                return string.Empty;

            // Builds "commonfolder\?relative|relative".
            var folder = GetLongestCommonDirectoryPath(from f in looseFiles
                select f.GetDirectoryNameSafe());

            Log.Debug($"Extensions.LooseFileListToInputString()." +
                      $" folder: '{folder}'.");

            var files = string.Join("|", looseFiles.ToArray());

            // The folder text is removed wherever it appears in the joined list. With no common
            // folder, the result is "?" followed by the full paths. Files whose folders are C:\d
            // and C:\d\s give "C:\d\?a.txt|s\b.txt".
            if (!string.IsNullOrEmpty(folder)) {
                folder = folder.AddBackslash();
                files = files.Replace(folder, "");
            }

            return folder + "?" + files;
        }

        public static void LooseFilesToInput(this Source source) {
            if (source.LooseFiles != null)
                source.Input = LooseFileListToInputString(source.LooseFiles);

            source.LooseFiles?.Clear();
        }

        public static void SetDescription(this Source source) {
            if (source.Type == SourceType.Files) {
                // An empty list is first rebuilt from the input so the count reflects it. N0
                // formatting gives, for example, "(1,234 files)" under an English culture.
                if (source.LooseFiles.Count == 0) {
                    source.InputToLooseFiles();
                }

                source.Description = $"{source.PathFromInput()}({source.LooseFiles.Count:N0} files)";
            } else {
                source.Description = source.Input;
            }
        }

        private static string FirstLooseFileInput(this Source source) {
            if (source.Type != SourceType.Files)
                return null;
            if (string.IsNullOrWhiteSpace(source.Input))
                return null;

            // With a count of 1, Split returns the whole input as its single element, so the value
            // tested is the entire input string.
            var inputs = source.Input.Split(new[] {';'}, 
                1, System.StringSplitOptions.RemoveEmptyEntries);

            return inputs[0];
        }

        /// <summary>
        ///     Gets the longest common directory path.
        /// </summary>
        /// <param name="directoryPaths">The directory paths.</param>
        /// <returns>The longest common directory path.</returns>
        /// <remarks>This needs not to perform any IO operations.</remarks>
        private static string GetLongestCommonDirectoryPath(IEnumerable<string> directoryPaths) {
            
            Log.Debug("Extensions.GetLongestCommonDirectoryPath():");

            Log.Debug($"directoryPaths: '{string.Join("', '", directoryPaths)}'.");

            // A single path is returned unchanged, and any empty path makes the result empty. The
            // query is enumerated again by each Count, Min and loop pass.
            if (directoryPaths.Count() == 1)
                return directoryPaths.First();

            var maxLength = directoryPaths.Min(p => p.Length);

            Log.Debug($"maxLength: {maxLength}.");

            if (maxLength == 0)
                return string.Empty;

            var commonLength = 0;

            // Each pass compares the first length characters of every path. The common length
            // advances only at a backslash boundary, or at the full shortest length when every
            // longer path continues with a backslash there. For "C:\d" and "C:\d\s": at 3 the
            // common length becomes 2, and at 4 it becomes 4, giving "C:\d". For "C:\ab" and
            // "C:\ac", the paths differ at 5, so the result is "C:".
            for (var length = 1; length <= maxLength; length++) {
                Log.Debug($"length: {length}.");
                Log.Debug($"commonLength: {commonLength}.");

                try {

                    var distinctPaths = directoryPaths.Select(p => p.Substring(0, length)).Distinct();

                    Log.Debug($"distinctPaths: '{string.Join("', '", distinctPaths)}'.");

                    if (distinctPaths.Count() == 1) {
                        if (length == maxLength) {
                            if (distinctPaths.First().EndsWith("\\"))
                                commonLength = maxLength - 1;
                            else if (directoryPaths.All(p => p.Length == maxLength || p[maxLength] == '\\'))
                                commonLength = maxLength;
                        } else if (distinctPaths.First().EndsWith("\\") && length >= 3)
                            commonLength = length - 1;
                    } else
                        break;
                } catch (System.ArgumentOutOfRangeException) {
                    break;
                }
            }

            Log.Debug($"final commonLength: {commonLength}");

            return commonLength == 0 ? string.Empty : directoryPaths.First().Substring(0, commonLength);
        }
    }
}
