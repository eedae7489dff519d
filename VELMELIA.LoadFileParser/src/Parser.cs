/*
 * Runs the DAT, LFP and OPT parsers and merges their output into one dictionary shared by all
 * three. Each Parse method resolves a fresh parser from Services and passes in the shared
 * dictionary. On success it copies the parser's results into its own properties; on failure it
 * appends the parser's ErrorMessage to Errors. LFP field records are matched against DAT data
 * already in the dictionary, so ParseDatFile should run before ParseLfpFile.
 */
using VELMELIA.LoadFileParser.DataObjects;
using VELMELIA.LoadFileParser.Interfaces;
using VELMELIA.Logging;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable InconsistentNaming

namespace VELMELIA.LoadFileParser
{
    public class Parser : IParser
    {
        /// <summary>
        /// Collects messages from every failed call on this instance and is never cleared.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Shared by all parse calls; an entry created by one parser is filled in by the others
        /// when their keys are equal strings.
        /// </summary>
        private readonly IDictionary<string, CombinedRecordData> combinedRecords = new Dictionary<string, CombinedRecordData>();

        public Parser()
        {
            // Rebuilds the static service provider each time a Parser is constructed.
            Services.ConfigureServices();
        }

        public EncodingTypes DatFileDetectedEncoding { get; private set; } = EncodingTypes.Undefined;

        public IList<string> DatFileFieldNames { get; set; } = new List<string>();

        public IReadOnlyCollection<IReadOnlyDictionary<string, DatFileFieldData>> DatFileRecords { get; private set; }
            = new List<IReadOnlyDictionary<string, DatFileFieldData>>();

        /// <summary>
        /// Builds a new list on each access, so a later read also reflects parses done since an
        /// earlier one.
        /// </summary>
        public IReadOnlyCollection<CombinedRecordData> CombinedRecords => combinedRecords.Values.ToList();

        public string DatFileDetectedEncodingDescription => DatFileDetectedEncoding.GetDescription();

        public IReadOnlyCollection<string> Errors => errors;

        public IReadOnlyCollection<LfpDocument> LfpDocuments { get; private set; } = new List<LfpDocument>();

        public long LfpPageCount { get; private set; }

        public IReadOnlyCollection<OptPageData> OptPages { get; private set; } = new List<OptPageData>();

        public long OptTotalPageCount { get; private set; }

        /// <summary>
        /// Passed to the DAT parser and supplies KeyLfpFileProperty for LFP keying, so it must be
        /// set before the parse calls that use it.
        /// </summary>
        public Settings Settings { get; set; } = new Settings();

        public bool ParseDatFile(string datFilePath)
        {
            // Only the path overloads reject null or blank input; the stream overloads pass the
            // stream on unchecked.
            if (string.IsNullOrWhiteSpace(datFilePath))
            {
                var emptyArgumentMessage = "DAT file path parameter cannot be empty.";
                errors.Add(emptyArgumentMessage);
                Log.Error(emptyArgumentMessage);
                return false;
            }

            var datFileParser = Services.ServiceProvider.GetService<IDatFileParser>();
            if (datFileParser == null)
            {
                var failedInstantiationMessage = "Unable to instantiate the DAT file parser.";
                errors.Add(failedInstantiationMessage);
                Log.Error(failedInstantiationMessage);
                return false;
            }

            // The DAT parser writes into the shared dictionary itself; on failure the earlier DAT
            // properties keep their values.
            var parseResult = datFileParser.ParseFile(datFilePath, Settings, combinedRecords);
            if (parseResult)
            {
                DatFileFieldNames = datFileParser.FieldNames;
                DatFileDetectedEncoding = datFileParser.DetectedEncodingType;
                DatFileRecords = datFileParser.Records;
            }
            else
            {
                errors.Add(datFileParser.ErrorMessage);
            }

            return parseResult;
        }

        public bool ParseDatFile(Stream datFileStream)
        {
            var datFileParser = Services.ServiceProvider.GetService<IDatFileParser>();
            if (datFileParser == null)
            {
                errors.Add("Unable to instantiate the DAT file parser.");
                Log.Error("Unable to instantiate the DAT file parser.");
                return false;
            }

            var parseResult = datFileParser.ParseFile(datFileStream, Settings, combinedRecords);
            if (parseResult)
            {
                DatFileFieldNames = datFileParser.FieldNames;
                DatFileRecords = datFileParser.Records;
                DatFileDetectedEncoding = datFileParser.DetectedEncodingType;
            }
            else
            {
                errors.Add(datFileParser.ErrorMessage);
            }

            return parseResult;
        }

        public bool ParseLfpFile(string lfpFilePath, LfpRecordTypes lfpRecordTypes, int yResolution = 0)
        {
            if (string.IsNullOrWhiteSpace(lfpFilePath))
            {
                var emptyArgumentMessage = "LFP file path parameter cannot be empty";
                errors.Add(emptyArgumentMessage);
                Log.Error(emptyArgumentMessage);
                return false;
            }

            var lfpParser = Services.ServiceProvider.GetService<ILfpFileParser>();
            if (lfpParser == null)
            {
                var failedInstantiationMessage = "Unable to instantiate the LFP file parser.";
                errors.Add(failedInstantiationMessage);
                Log.Error(failedInstantiationMessage);
                return false;
            }

            // LFP documents join existing records only where the chosen Bates value equals a key
            // already in the dictionary; otherwise new records are added.
            var parseResult = lfpParser.ParseFile(lfpFilePath, combinedRecords, lfpRecordTypes,
                 Settings.KeyLfpFileProperty, yResolution);
            if (parseResult)
            {
                LfpDocuments = lfpParser.Documents;
                // ImagePageCount also counts image lines that came before any document was open.
                LfpPageCount = lfpParser.ImagePageCount;
            }
            else
            {
                errors.Add(lfpParser.ErrorMessage);
            }

            return parseResult;
        }

        public bool ParseLfpFile(Stream lfpFileStream, LfpRecordTypes lfpRecordTypes, int yResolution = 0)
        {
            var lfpFileParser = Services.ServiceProvider.GetService<ILfpFileParser>();
            if (lfpFileParser == null)
            {
                errors.Add("Unable to instantiate the LFP file parser.");
                Log.Error("Unable to instantiate the LFP file parser.");
                return false;
            }

            var parseResult = lfpFileParser.ParseFile(lfpFileStream, combinedRecords, lfpRecordTypes,
                Settings.KeyLfpFileProperty, yResolution);
            if (parseResult)
            {
                LfpDocuments = lfpFileParser.Documents;
                LfpPageCount = lfpFileParser.ImagePageCount;
            }
            else
            {
                errors.Add(lfpFileParser.ErrorMessage);
            }

            return parseResult;
        }

        public bool ParseOptFile(string optFilePath)
        {
            if (string.IsNullOrWhiteSpace(optFilePath))
            {
                var emptyArgumentMessage = "OPT file path parameter cannot be empty";
                errors.Add(emptyArgumentMessage);
                Log.Error(emptyArgumentMessage);
                return false;
            }

            var optParser = Services.ServiceProvider.GetService<IOptFileParser>();
            if (optParser == null)
            {
                var failedInstantiationMessage = "Unable to instantiate the OPT file parser.";
                errors.Add(failedInstantiationMessage);
                Log.Error(failedInstantiationMessage);
                return false;
            }

            // OPT pages are keyed by PageId, so they join records whose DAT or LFP key has the
            // same value.
            var parseResult = optParser.ParseFile(optFilePath, combinedRecords);
            if (parseResult)
            {
                OptPages = optParser.OptPages;
                OptTotalPageCount = optParser.TotalPageCount;
            }
            else
            {
                errors.Add(optParser.ErrorMessage);
            }
            return parseResult;
        }

        public bool ParseOptFile(Stream optFileStream)
        {
            var optFileParser = Services.ServiceProvider.GetService<IOptFileParser>();
            if (optFileParser == null)
            {
                errors.Add("Unable to instantiate the OPT file parser.");
                Log.Error("Unable to instantiate the OPT file parser.");
                return false;
            }

            var parseResult = optFileParser.ParseFile(optFileStream, combinedRecords);
            if (parseResult)
            {
                OptPages = optFileParser.OptPages;
                OptTotalPageCount = optFileParser.TotalPageCount;
            }
            else
            {
                errors.Add(optFileParser.ErrorMessage);
            }

            return parseResult;
        }
    }
}
