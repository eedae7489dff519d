/*
 * Works out which kind of discovery load file a path holds and records how well it fits that kind.
 * IdentifyLoadFile picks a validator from ExtensionMap by extension, and that validator fills in
 * the LoadFileTypeInfo it is given with a type, a validity flag and a list of findings.
 * ScanDirectoryForLoadFiles runs this for each file with a supported extension. DAT lines are
 * matched against a delimiter pattern, OPT lines must split into 7 comma fields, LFP lines must
 * start with a command from GarsavikCommands, and XML is tried against embedded EDRM schemas in
 * turn. Most problems become LoadFileTypeException entries rather than throws, and a FATAL summary
 * goes first in the list when a file fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Infrastructure.LoadFiles
{
    public static class LoadFileUtility
    {
        /// <summary>
        /// Pairs each supported extension, dot included, with the validator that fills in a
        /// LoadFileTypeInfo. The list order also orders scan results, so every .xml file comes
        /// before any .dat file.
        /// </summary>
        private static readonly IEnumerable<Tuple<string, Action<LoadFileTypeInfo>>> ExtensionMap = new List<Tuple<string, Action<LoadFileTypeInfo>>>
        {
            new Tuple<string, Action<LoadFileTypeInfo>>(".xml", ValidateXmlFile),
            new Tuple<string, Action<LoadFileTypeInfo>>(".dat", ValidateDatFile),
            new Tuple<string, Action<LoadFileTypeInfo>>(".opt", ValidateOptFile),
            new Tuple<string, Action<LoadFileTypeInfo>>(".lfp", ValidateLfpFile)
        };

        /// <summary>
        /// Each entry pairs an Garsavik command with the number of comma-separated fields its line must
        /// have, counting the command itself; for example "BR,a,b,c" splits into 4 parts.
        /// </summary>
        private static readonly IEnumerable<Tuple<string, int>> GarsavikCommands = new List<Tuple<string, int>>
        {
            new Tuple<string, int>("BF", 3),
            new Tuple<string, int>("BM", 3),
            new Tuple<string, int>("BR", 4),
            new Tuple<string, int>("CK", 3),
            new Tuple<string, int>("DT", 2),
            new Tuple<string, int>("FN", 4),
            new Tuple<string, int>("FT", 5),
            new Tuple<string, int>("IA", 4),
            new Tuple<string, int>("IM", 5),
            new Tuple<string, int>("IN", 2),
            new Tuple<string, int>("IO", 4),
            new Tuple<string, int>("IS", 3),
            new Tuple<string, int>("LC", 3),
            new Tuple<string, int>("RP", 2),
            new Tuple<string, int>("RR", 3),
            new Tuple<string, int>("RS", 2),
            new Tuple<string, int>("RT", 3),
            new Tuple<string, int>("SR", 2),
            new Tuple<string, int>("VF", 5),
            new Tuple<string, int>("VN", 3),
            new Tuple<string, int>("##", 1)
        };

        /// <summary>
        /// Schemas are tried in list order: EDRM 2.0, then 1.2, then 1.1. The first schema that
        /// passes decides the type. Each ignorable entry is matched as a substring of a validation
        /// message, and an error that contains one is not counted against the file.
        /// </summary>
        private static readonly IEnumerable<XmlSchemaResourceInfo> XmlSchemaResources = new List<XmlSchemaResourceInfo>
        {
            new XmlSchemaResourceInfo
            {
                LoadFileType = LoadFileType.EDRM20_XML,
                SchemaResourceName = "DiscoveryPortal.Infrastructure.LoadFiles.xsd.EDRM-20.xsd",
                IgnorableSchemaErrors = new List<string>
                {
                    "The element 'FieldValues' has incomplete content",
                    "The element 'Folders' has invalid child element 'Folder'",
                    "The element 'Files' has invalid child element 'Images'"
                }
            },
            new XmlSchemaResourceInfo
            {
                LoadFileType = LoadFileType.EDRM12_XML,
                SchemaResourceName = "DiscoveryPortal.Infrastructure.LoadFiles.xsd.EDRM-12.xsd",
                IgnorableSchemaErrors = new List<string>
                {
                    "The element 'Folders' has invalid child element 'Folder'"
                }
            },
            new XmlSchemaResourceInfo
            {
                LoadFileType = LoadFileType.EDRM11_XML,
                SchemaResourceName = "DiscoveryPortal.Infrastructure.LoadFiles.xsd.EDRM.xsd",
                IgnorableSchemaErrors = new List<string>
                {
                    "The element 'Folders' has invalid child element 'Folder'"
                }
            }
        };

        /// <summary>
        /// UNKNOWN is the default value of FileType. It remains when an LFP or OPT read fails part
        /// way, because those validators set the type only after the last line is read.
        /// </summary>
        public enum LoadFileType
        {
            UNKNOWN,
            EDRM11_XML,
            EDRM12_XML,
            EDRM20_XML,
            /// <summary>
            /// Set when an .xml file fails every schema in XmlSchemaResources.
            /// </summary>
            EDRM_UNKNOWN_VERSION_XML,
            CON_DAT,
            CON_OPT,
            GARSAVIK_LFP
        }

        /// <summary>
        /// Severity of a finding. FATAL marks the summary entry that a validator puts at index 0
        /// when a file fails.
        /// </summary>
        public enum LoadFileExceptionType
        {
            FATAL,
            ERROR,
            WARNING,
            INFO
        }

        /// <summary>
        /// Result object that IdentifyLoadFile creates and the chosen validator fills in place. The
        /// validator replaces the initial empty Exceptions list with its own list.
        /// </summary>
        public class LoadFileTypeInfo
        {
            public LoadFileType FileType { get; internal set; }
            public bool IsValid { get; internal set; }
            public FilePath LoadFilePath { get; set; }
            public IEnumerable<LoadFileTypeException> Exceptions { get; internal set; } = new List<LoadFileTypeException>();
        }

        public class LoadFileTypeException : Exception
        {
            /// <summary>
            /// Without an explicit severity, the constructor uses INFO when there is no inner
            /// exception and ERROR when there is one. For example, the unsupported-extension throw
            /// in IdentifyLoadFile is INFO, while the wrapped DAT read failure is ERROR.
            /// </summary>
            public LoadFileTypeException(string message, Exception innerException = null, LoadFileExceptionType? exceptionType = null)
                : base(message, innerException)
            {
                ExceptionType = exceptionType ?? (innerException == null ? LoadFileExceptionType.INFO : LoadFileExceptionType.ERROR);
            }

            public LoadFileExceptionType ExceptionType { get; internal set; }
        }

        /// <summary>
        /// Ties an embedded schema resource to the type it proves and to the message fragments that
        /// do not count as failures.
        /// </summary>
        public class XmlSchemaResourceInfo
        {
            public IEnumerable<string> IgnorableSchemaErrors { get; internal set; }
            public LoadFileType LoadFileType { get; internal set; }
            public string SchemaResourceName { get; internal set; }
        }

        /// <summary>
        /// Checks that the file exists before looking at the extension. A missing file or an
        /// extension such as ".txt" throws instead of returning a result.
        /// </summary>
        public static LoadFileTypeInfo IdentifyLoadFile(FilePath loadFilePath)
        {
            var loadFileTypeInfo = new LoadFileTypeInfo
            {
                LoadFilePath = loadFilePath
            };

            CheckFileExists(loadFilePath);

            var loadFileExtenstionWithDot = loadFilePath.Extension;

            // Comparison ignores case, so ".DAT" selects the DAT validator. With no match,
            // FirstOrDefault gives null and the ?. yields a null action.
            var extensionValidation = ExtensionMap.FirstOrDefault(tp => tp.Item1.Equals(loadFileExtenstionWithDot, StringComparison.InvariantCultureIgnoreCase))?.Item2;

            if (extensionValidation == null)
            {
                throw new LoadFileTypeException($"Unable to determine load file type => Unsupported extension {loadFileExtenstionWithDot}");
            }

            extensionValidation(loadFileTypeInfo);

            return loadFileTypeInfo;
        }

        /// <summary>
        /// Runs one GetFiles search per extension in ExtensionMap order. Any exception from
        /// IdentifyLoadFile, such as a DAT read error, ends the scan and discards the results
        /// gathered so far.
        /// </summary>
        public static IEnumerable<LoadFileTypeInfo> ScanDirectoryForLoadFiles(DirectoryPath dirPath, bool scanSubFolders = true)
        {
            var loadFileInfos = new List<LoadFileTypeInfo>();

            // A null directory is handled here, and ?. lets the message be built with an empty
            // path.
            if (dirPath == null || !dirPath.Exists)
            {
                throw new LoadFileTypeException($"Directory {dirPath?.FullPath} does not exist or is not accessible");
            }

            var searchSubFolders = scanSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            foreach (var fileExtension in ExtensionMap.Select(tp => tp.Item1))
            {
                // The pattern "*.dat" on Windows also matches longer extensions starting with it;
                // such files are skipped here by an exact extension check.
                foreach (var loadFile in dirPath.GetFiles($"*{fileExtension}", searchSubFolders).Where(f => fileExtension.Equals(f.Extension, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // IdentifyLoadFile checks existence again, so a file removed after the search
                    // throws and stops the scan.
                    loadFileInfos.Add(IdentifyLoadFile(loadFile));
                }
            }

            return loadFileInfos;
        }

        private static void CheckFileExists(FilePath loadFilePath)
        {
            if (!loadFilePath.Exists)
            {
                throw new LoadFileTypeException($"The file does not exist or is not accessible => {loadFilePath}");
            }
        }

        /// <summary>
        /// Error maps to ERROR and every other severity maps to WARNING, so schema warnings never
        /// decide whether an XML file is valid.
        /// </summary>
        private static LoadFileExceptionType ToLoadFileExceptionType(this XmlSeverityType xmlSeverityType)
        {
            return xmlSeverityType == XmlSeverityType.Error
                ? LoadFileExceptionType.ERROR
                : LoadFileExceptionType.WARNING;
        }

        /// <summary>
        /// IsValid starts true and any line that fails the pattern makes it false, so a file with
        /// no lines counts as valid. FileType is CON_DAT whether or not the lines pass. Unlike the
        /// OPT and LFP validators, a read failure is rethrown wrapped; finally still stores the
        /// findings gathered before the failure.
        /// </summary>
        private static void ValidateDatFile(LoadFileTypeInfo loadFileTypeInfo)
        {
            var loadFileTypeExceptions = new List<LoadFileTypeException>();

            loadFileTypeInfo.IsValid = true;

            try
            {
                using (var loadFileStream = loadFileTypeInfo.LoadFilePath.OpenRead())
                using (var loadFileReader = new StreamReader(loadFileStream))
                {
                    string loadFileLine;
                    var lineNum = 0;

                    while ((loadFileLine = loadFileReader.ReadLine()) != null)
                    {
                        lineNum++;

                        if (!Regex.IsMatch(loadFileLine, "^(?:».*»\u0014)+(?:».*»?)?$"))
                        {
                            loadFileTypeExceptions.Add(new LoadFileTypeException($"Line {lineNum} of file {loadFileTypeInfo.LoadFilePath} does not have a valid Concordance DAT format", exceptionType: LoadFileExceptionType.ERROR));
                            loadFileTypeInfo.IsValid = false;
                        }
                    }

                    if (!loadFileTypeInfo.IsValid)
                    {
                        // Inserted at index 0 so the FATAL summary comes before the per-line
                        // errors.
                        loadFileTypeExceptions.Insert(0, new LoadFileTypeException($"File {loadFileTypeInfo.LoadFilePath} was expected to be a Concordance DAT file by extension, but contained invalid data", exceptionType: LoadFileExceptionType.FATAL));
                    }

                    loadFileTypeInfo.FileType = LoadFileType.CON_DAT;
                }

            }
            catch (Exception ex)
            {
                throw new LoadFileTypeException($"Error identifying file {loadFileTypeInfo.LoadFilePath}", ex);
            }
            finally
            {
                loadFileTypeInfo.Exceptions = loadFileTypeExceptions;
            }
        }

        /// <summary>
        /// Only a line whose first field is not a known command makes the file invalid; a wrong
        /// field count for a known command is just a WARNING. Read failures are recorded as an
        /// ERROR rather than thrown, and FileType then stays UNKNOWN.
        /// </summary>
        private static void ValidateLfpFile(LoadFileTypeInfo loadFileTypeInfo)
        {
            var loadFileTypeExceptions = new List<LoadFileTypeException>();

            loadFileTypeInfo.IsValid = true;

            try
            {
                using (var loadFileStream = loadFileTypeInfo.LoadFilePath.OpenRead())
                using (var loadFileReader = new StreamReader(loadFileStream))
                {
                    string loadFileLine;
                    var lineNum = 0;

                    while ((loadFileLine = loadFileReader.ReadLine()) != null)
                    {
                        lineNum++;

                        // Split always returns at least one element, so parts[0] exists. An empty
                        // line gives [""], which matches no command and is reported as an error.
                        var parts = loadFileLine.Split(',');

                        // The match ignores case. For example, "br,a,b,c" matches BR with 4 parts,
                        // while "BR,a,b" draws a warning with Expected 4 and Actual 3.
                        var ipcType = GarsavikCommands.FirstOrDefault(ipc => ipc.Item1.Equals(parts[0], StringComparison.InvariantCultureIgnoreCase));

                        if (ipcType != null)
                        {
                            if (parts.Length != ipcType.Item2)
                            {
                                loadFileTypeExceptions.Add(new LoadFileTypeException($"Line {lineNum} of file {loadFileTypeInfo.LoadFilePath} does not have the correct number of fields (Expected: {ipcType.Item2} Actual: {parts.Length}) for its type ({ipcType.Item1})", exceptionType: LoadFileExceptionType.WARNING));
                            }
                        }
                        else
                        {
                            loadFileTypeInfo.IsValid = false;

                            loadFileTypeExceptions.Add(new LoadFileTypeException($"Line {lineNum} of file {loadFileTypeInfo.LoadFilePath} does not have a valid Garsavik command type ({parts[0]})", exceptionType: LoadFileExceptionType.ERROR));
                        }
                    }

                    if (!loadFileTypeInfo.IsValid)
                    {
                        // Placed at index 0 ahead of the per-line findings.
                        loadFileTypeExceptions.Insert(0, new LoadFileTypeException($"File {loadFileTypeInfo.LoadFilePath} was expected to be an Garsavik file by extension, but contained no valid Garsavik data", exceptionType: LoadFileExceptionType.FATAL));
                    }

                    loadFileTypeInfo.FileType = LoadFileType.GARSAVIK_LFP;
                }

            }
            catch (Exception ex)
            {
                loadFileTypeExceptions.Add(new LoadFileTypeException($"Error identifying file {loadFileTypeInfo.LoadFilePath}", ex, LoadFileExceptionType.ERROR));
            }
            finally
            {
                loadFileTypeInfo.Exceptions = loadFileTypeExceptions;
            }
        }

        /// <summary>
        /// Every line must split into exactly 7 comma fields. Any other count adds a WARNING and
        /// also marks the file invalid, which is stricter than the LFP field-count check. A file
        /// with no lines stays valid.
        /// </summary>
        private static void ValidateOptFile(LoadFileTypeInfo loadFileTypeInfo)
        {
            var loadFileTypeExceptions = new List<LoadFileTypeException>();

            loadFileTypeInfo.IsValid = true;

            try
            {
                using (var loadFileStream = loadFileTypeInfo.LoadFilePath.OpenRead())
                using (var loadFileReader = new StreamReader(loadFileStream))
                {
                    string loadFileLine;
                    var lineNum = 0;

                    while ((loadFileLine = loadFileReader.ReadLine()) != null)
                    {
                        lineNum++;

                        var parts = loadFileLine.Split(',');

                        // Empty fields still count, so "ID,VOL,path,Y,,,3" has 7 parts and passes.
                        if (parts.Length != 7)
                        {
                            loadFileTypeExceptions.Add(new LoadFileTypeException($"Line {lineNum} of file {loadFileTypeInfo.LoadFilePath} does not have the correct number of fields (Expected: 7 Actual: {parts.Length})", exceptionType: LoadFileExceptionType.WARNING));
                            loadFileTypeInfo.IsValid = false;
                        }
                    }

                    if (!loadFileTypeInfo.IsValid)
                    {
                        // Index 0 keeps the FATAL summary ahead of the per-line warnings.
                        loadFileTypeExceptions.Insert(0, new LoadFileTypeException($"File {loadFileTypeInfo.LoadFilePath} was expected to be a Concordance OPT file by extension, but contained invalid data", exceptionType: LoadFileExceptionType.FATAL));
                    }

                    loadFileTypeInfo.FileType = LoadFileType.CON_OPT;
                }

            }
            catch (Exception ex)
            {
                // The failure is recorded instead of thrown. FileType stays UNKNOWN because it is
                // set only after the whole file is read.
                loadFileTypeExceptions.Add(new LoadFileTypeException($"Error identifying file {loadFileTypeInfo.LoadFilePath}", ex, LoadFileExceptionType.ERROR));
            }
            finally
            {
                loadFileTypeInfo.Exceptions = loadFileTypeExceptions;
            }
        }

        /// <summary>
        /// For each schema, loads the embedded XSD, reads the whole file through a validating
        /// reader and gathers events into a fresh list. A schema passes when no ERROR event falls
        /// outside its ignorable fragments. On a pass the method returns with that schema's type.
        /// If every schema fails, the findings from the last attempt are kept and a FATAL summary
        /// is added.
        /// </summary>
        private static void ValidateXmlFile(LoadFileTypeInfo loadFileTypeInfo)
        {
            // Schema resource names are looked up in this assembly's embedded resources, so they
            // must match exactly.
            var executingAssembly = Assembly.GetExecutingAssembly();

            List<LoadFileTypeException> exceptions = null;

            // Stays false unless some schema passes.
            loadFileTypeInfo.IsValid = false;

            try
            {
                foreach (var schemaResource in XmlSchemaResources)
                {
                    // A new set for each attempt keeps the schemas from mixing.
                    var schemaSet = new XmlSchemaSet();

                    using (var schemaStream = executingAssembly.GetManifestResourceStream(schemaResource.SchemaResourceName))
                    using (var schemaReader = XmlReader.Create(schemaStream))
                    {
                        schemaSet.Add(null, schemaReader);
                    }

                    // Replaced on each attempt, so after a full failure only the EDRM 1.1 findings
                    // remain. The handler below is created after this assignment and adds to this
                    // attempt's list.
                    exceptions = new List<LoadFileTypeException>();

                    var xmlReaderSettings = new XmlReaderSettings
                    {
                        ValidationType = ValidationType.Schema,
                        Schemas = schemaSet
                    };

                    // With a handler attached, schema violations arrive here as events instead of
                    // exceptions. Malformed XML still throws XmlException, which goes to the
                    // catch.
                    xmlReaderSettings.ValidationEventHandler += (sender, args) =>
                             exceptions.Add(new LoadFileTypeException(args.Message, args.Exception, args.Severity.ToLoadFileExceptionType()));

                    using (var loadFileStream = loadFileTypeInfo.LoadFilePath.OpenRead())
                    {
                        // Validation events fire only as the reader moves forward, so the
                        // collected list is complete only after the full read.
                        var xmlReader = XmlReader.Create(loadFileStream, xmlReaderSettings);

                        // read all the way to the end
                        while (xmlReader.Read())
                        {

                        }

                        // success
                        if (!exceptions.Any(ex => ex.ExceptionType == LoadFileExceptionType.ERROR && !schemaResource.IgnorableSchemaErrors.Any(ise => ex.Message.Contains(ise))))
                        {
                            // Returning from inside try still runs finally, so Exceptions keeps
                            // this attempt's warnings and ignored errors.
                            loadFileTypeInfo.FileType = schemaResource.LoadFileType;
                            loadFileTypeInfo.IsValid = true;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A malformed document throws on the first schema, which ends all attempts.
                // Control then falls through to the summary below, leaving the type as
                // EDRM_UNKNOWN_VERSION_XML.
                exceptions.Add(new LoadFileTypeException("Error identifying EDRM XML file", ex, LoadFileExceptionType.FATAL));
            }
            finally
            {
                loadFileTypeInfo.Exceptions = exceptions;
            }

            // Exceptions already refers to this same list, so the summary inserted after finally
            // still appears in the result, at index 0.
            exceptions.Insert(0, new LoadFileTypeException($"File {loadFileTypeInfo.LoadFilePath} was expected to be an EDRM file by its extension, but could not be validated by any available EDRM schema", exceptionType: LoadFileExceptionType.FATAL));
            loadFileTypeInfo.FileType = LoadFileType.EDRM_UNKNOWN_VERSION_XML;
            loadFileTypeInfo.IsValid = false;
        }
    }
}
