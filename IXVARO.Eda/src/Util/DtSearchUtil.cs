/*
 * Applies a case's text-indexing settings to the dtSearch engine and provides small helpers around
 * it. ConfigureOptions copies the case properties onto a dtSearch Options object. It builds two
 * file paths inside the case's config directory, ORs in two optional text flags and then saves.
 * The other methods check a config directory, forward engine-path calls to the shared Dps helper,
 * and report the engine version.
 */
using System;
using System.Linq;
using dtSearch.Engine;
using IXVARO.Eda.Models;
using System.IO;
using IXVARO.Dps;

namespace IXVARO.Eda.Util
{
    public class DtSearchUtil
    {
        public static void ConfigureOptions(IEdaCase currentCase)
        {
            // The engine path is set before the options object is created, so the engine loads
            // from there.
            SetDtSearchEnginePath();
            // The using block disposes the options object only after Save has run inside it.
            using (Options options = new Options())
            {
                // The case stores these enum settings as integers and casts them directly, so a
                // stored value must equal the matching dtSearch flag value.
                options.Hyphens = (HyphenFlags)currentCase.Properties.Hyphens;
                options.FieldFlags = (FieldFlags)currentCase.Properties.FieldFlags;
                options.HomeDir = currentCase.Properties.DtConfigDir;
                options.PrivateDir = currentCase.Properties.PrivateDir;
                options.TextFlags = (TextFlags)currentCase.Properties.TextFlags;
                options.BinaryFiles = (BinaryFilesSettings)currentCase.Properties.BinaryFiles;
                options.UnicodeFilterBlockSize = currentCase.Properties.MaxContentSize;
                options.AlphabetFile = currentCase.Properties.AlphabetFile;
                options.NoiseWordFile = currentCase.Properties.NoiseWordFile;
                options.MaxStoredFieldSize = currentCase.Properties.MaxStoredFieldSize;
                options.MaxWordLength = currentCase.Properties.MaxWordLength;
                // Max Words to Retrieve is specified in EDA as thousands of fields on the UI, so convert it to full count in KFC
                options.MaxWordsToRetrieve = currentCase.Properties.MaxWordsToRetrieve * 1024;
                // Both paths are fixed file names inside the case's config directory, so that
                // directory must hold these files under exactly these names.
                options.FileTypeTableFile = Path.Combine(currentCase.Properties.DtConfigDir, @"TextExtractorOverrides.xml");
                options.StemmingRulesFile = Path.Combine(currentCase.Properties.DtConfigDir, "Stemming.dat");


                // Text Flags affected by separate properties in EDA.
                if (currentCase.Properties.AutoBreakCJK)
                {
                    // TextFlags was already assigned from the case above, so these ORs add bits to
                    // that value instead of replacing it; they must stay after that assignment.
                    options.TextFlags = options.TextFlags | TextFlags.dtsoTfAutoBreakCJK;
                }
                if (currentCase.Properties.AutoRecognizeDates)
                {
                    options.TextFlags = options.TextFlags | TextFlags.dtsoTfAutoRecognizeDates;
                }

                // Save persists the options for the engine.
                options.Save();
            }
        }

        public static bool DtConfigPathIsValid(string dtConfigDir)
        {
            // True only when the directory exists and holds at least one file directly inside it.
            // Files in subfolders don't count, so a directory with only subfolders is invalid.
            return Directory.Exists(dtConfigDir) && Directory.GetFiles(dtConfigDir, "*.*", SearchOption.TopDirectoryOnly).Any();
        }

        public static void SetDtSearchEnginePath()
        {
            IXVARO.Dps.Util.SetDtSearchEnginePath();
        }

        public static void SetDtSearchEnginePath(string directory)
        {
            IXVARO.Dps.Util.SetDtSearchEnginePath(directory);
        }

        public static string GetDtSearchVersion()
        {
            Server server = new Server();
            // The three version parts are joined with dots.
            return $"{server.MajorVersion}.{server.MinorVersion}.{server.Build}";
        }
    }
}
