using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems;
using PriviDor.QuaroVik.FileSystems.Cellebrite;
using PriviDor.QuaroVik.UfdrDataModel.Model;
using VELMELIA.Logging;
using Newtonsoft.Json;

namespace PriviDor.QuaroVik.UfdrDataModel.Configuration
{
    /// <summary>
    /// Options for the UFDR file.
    /// </summary>
    public class UfdrOptions
    {
        /// <summary>
        /// The performance options.
        /// </summary>
        [JsonProperty]
        public PerformanceOptions Performance { get; set; }

        /// <summary>
        /// The maximum number of Items per Chunk.
        /// </summary>
        [JsonProperty]
        public ulong PreParseMaximumItemsPerChunk { get; private set; }

        /// <summary>
        /// The name of the Artifact Chunk from the metadata.
        /// </summary>
        [JsonIgnore]
        public string ChunkName => FileSystem.ChunkName;

        /// <summary>
        /// Gets the Chunk file-name that contains the UFDR data.
        /// </summary>
        /// <returns>A full path.</returns>
        public CellebriteChunkFile GetChunk(string overrideAndSetChunk = null)
        {
            // A non-null argument overwrites the file system's chunk name for all later calls, not
            // just this one. An empty string still passes this check and is rejected below.
            if (overrideAndSetChunk is not null)
            {
                FileSystem.ChunkName = overrideAndSetChunk;
            }
            if(string.IsNullOrWhiteSpace(ChunkName))
            {
                Log.Error("UfdrOptions.ChunkName is empty, it must be initialized prior");
                throw new ArgumentException("UfdrOptions.ChunkName is empty, it must be initialized prior or specified for GetChunk");
            }
            // The chunk list is reread and parsed from disk on every call.
            var allChunks = GetAllChunks();
            Log.Debug($"PreParseChunkFile {FileSystem.PreParseChunkFile} "
                + $"searching for chunk {ChunkName} ");
            // Returns null when no chunk in the list has a matching sequence name; the first match
            // wins if names repeat.
            return allChunks.FirstOrDefault(x => x.ChunkSequenceName == ChunkName);
        }

        /// <summary>
        /// Gets all the chunks for the UFDR file.
        /// </summary>
        /// <returns>list of chunks.</returns>
        /// <exception cref="FileNotFoundException">When _preParseChunkFile is missing.</exception>
        /// <exception cref="JsonReaderException">When the _preParseChunkFile cannot be parsed.</exception>
        public CellebriteChunkFile[] GetAllChunks()
        {
            if (!File.Exists(FileSystem.PreParseChunkFile))
            {
                throw new FileNotFoundException("PreParseChunkFile is missing: " + FileSystem.PreParseChunkFile);
            }
            var contents = File.ReadAllText(FileSystem.PreParseChunkFile);

            try
            {
                var result = JsonConvert.DeserializeObject<CellebriteChunkFile[]>(contents);
                // An empty or null array is treated as corrupt and goes through the same
                // log-and-rethrow path as a parse failure.
                if (result is null || result.Length == 0)
                {
                    throw new InvalidDataException("PreParseChunkFile " + FileSystem.PreParseChunkFile + " is empty");
                }
                // Returns a copy of the deserialised array.
                return [.. result];
            }
            catch (Exception e)
            {
                LogEx.Exception(e, "Failed to parse " + FileSystem.PreParseChunkFile + " as an array of CellebriteChunkFile");
                // Rethrows the original exception after logging, keeping its type and stack trace.
                throw;
            }
        }

        /// <summary>
        /// The UFDR file system containing inter/output folders and the working folder scheme.
        /// </summary>
        [JsonProperty]
        public UfdrFileSystem FileSystem { get; }

        /// <summary>
        /// Output folder for all outputted UFDR data.
        /// </summary>
        [JsonIgnore]
        public string OutputFolder => FileSystem.OutputFolder;

        /// <summary>
        /// The UFDR file.
        /// </summary>
        [JsonIgnore]
        public UfdrFile UfdrFile { get; set; }

        /// <summary>
        /// Delete the ingest report.xml (UFDR metadata) after parsing and ingestion is complete.
        /// </summary>
        [JsonProperty]
        public bool DeleteReportXmlAsap { get; set; }

        /// <summary>
        /// The timezone of the UFDR (from the metadata).
        /// </summary>
        [JsonProperty]
        public TimeZoneInfo UfdrTimeZone { get; set; }

        /// <summary>
        /// Specified project timezone, timezone to render the data.
        /// </summary>
        [JsonProperty]
        public TimeZoneInfo ProjectTimeZone { get; set; }

        /// <summary>
        /// The timezone to parse the artifacts into.
        /// </summary>
        [JsonIgnore]
        public TimeZoneInfo ParseTimeZone => UfdrTimeZone ?? ProjectTimeZone;

        /// <summary>
        /// Record Filtering Start date/time.
        /// </summary>
        [JsonProperty]
        public CellebriteDateTime FilteringDateStart { get; private set; }

        /// <summary>
        /// Record Filtering End date/time.
        /// </summary>
        [JsonProperty]
        public CellebriteDateTime FilteringDateEnd { get; private set; }

        /// <summary>
        /// Filters on top of the parsing and how they work.
        /// </summary>
        [JsonProperty]
        public ParsingFilters Filters { get; private set; }

        /// <summary>
        /// Checks to see if the specified timestamp falls within the filter criteria for the param.
        /// </summary>
        /// <param name="ts">The specified timestamp from a record in its own timezone that was adjusted to the project/reporting timezone.</param>
        /// <returns>true when the record falls outside the filtering dates.</returns>
        public bool IsContentFiltered(CellebriteDateTime ts)
        {
            // An invalid timestamp is logged on every call, whether or not a date filter is set.
            if (!ts.IsValid)
            {
                Log.Warning("null timestamp");
            }
            if (!ts.IsValid)
            {
                // A record with no usable timestamp cannot be shown to be in range, so it is
                // excluded whenever either bound is set and kept only when no date filtering is
                // configured.
                if (FilteringDateStart.IsValid || FilteringDateEnd.IsValid)
                {
                    return true;
                }
            }
            // Each bound is checked only when valid, so a single start or end date gives an
            // open-ended range. The comparisons are strict, so a timestamp equal to a bound is
            // kept.
            if (ts.IsValid && FilteringDateStart.IsValid && ts < FilteringDateStart)
            {
                return true;
            }
            if (ts.IsValid && FilteringDateEnd.IsValid && ts > FilteringDateEnd)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// The listing of parties provided as a known, usually the device owner(s).
        /// </summary>
        [JsonProperty]
        public List<PartyModel> OwnerParties { get; }

        /// <summary>
        /// The first party of the owner listing.
        /// </summary>
        [JsonProperty]
        public PartyModel PrimaryOwnerParty => OwnerParties.First();

        /// <summary>
        /// Finds a specific Owner PartyModel by Name.
        /// </summary>
        /// <param name="name">The name to look for.</param>
        /// <param name="caseSensitive">Whether the name comparison is case-sensitive.</param>
        /// <returns>The matching owner or null.</returns>
        public PartyModel FindOwnerByName(string name, bool caseSensitive = false) => OwnerParties.FirstOrDefault(p => caseSensitive ? p.Name == name : p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Finds a specific Owner PartyModel by Identifier.
        /// </summary>
        /// <param name="identifier">exactly the same as Identifier field.</param>
        /// <returns>The matching owner or null.</returns>
        public PartyModel FindOwnerByIdentifier(string identifier) => OwnerParties.FirstOrDefault(p => p.Identifier == identifier);

        /// <summary>
        /// Updates the PartyModel passed in to match the data found in OwnerParties after matching against the Identifier first and Name second (case-insensitive).
        /// </summary>
        /// <param name="ownerToFind">The PartyModel to match.</param>
        /// <returns>The passed in PartyModel.</returns>
        public PartyModel MatchParticipantToOwner(PartyModel ownerToFind)
        {
            // Both lookups use the incoming Identifier: an exact Identifier match first, then a
            // case-insensitive match of that Identifier against owner names, so a participant
            // whose identifier holds an owner's display name still resolves.
            PartyModel sourceParty = FindOwnerByIdentifier(ownerToFind.Identifier)
                ?? FindOwnerByName(ownerToFind.Identifier);
            if (sourceParty is null)
            {
                return ownerToFind;
            }
            // The participant object is changed in place and also returned, so callers holding a
            // reference in a set see the owner's Identifier and Name without reassigning.
            ownerToFind.Identifier = sourceParty.Identifier;
            ownerToFind.Name = sourceParty.Name;
            return ownerToFind;
        }

        /// <summary>
        /// Sets a bool that informs whether warnings will be issued during the reconciliation processing.
        /// </summary>
        /// <remarks>JSON Hydrate with OptionTypes.ReconcileParticipantsWarnings</remarks>
        [JsonProperty]
        public bool ReconcileParticipantsWarnings { get; set; }

        /// <summary>
        /// Timezone id found in the output.xml metadata
        /// </summary>
        /// <remarks>gives poor user a fighting chance.</remarks>
        [JsonProperty]
        public string UfdrTimeZoneId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Imei
        /// </summary>
        /// <remarks>from Field Name="MSISDN_IMEI"</remarks>
        [JsonProperty]
        public string Imei { get; set; } = "";

        /// <summary>
        /// The Constuctor for the UFDR options.
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <param name="projectTimeZone"></param>
        /// <param name="ownerParties"></param>
        /// <param name="filteringDateStart"></param>
        /// <param name="filteringDateEnd"></param>
        /// <param name="filters"></param>
        /// <param name="reconcileParticipantsWarnings"></param>
        /// <param name="performanceOptions"></param>
        /// <param name="preParseRecordsPerSplit"></param>
        /// <param name="deleteReportXmlAsap">delete the UFDR output.xml (metadata).</param>
        public UfdrOptions(
                UfdrFileSystem fileSystem,
                TimeZoneInfo projectTimeZone,
                List<PartyModel> ownerParties,
                CellebriteDateTime filteringDateStart = null,
                CellebriteDateTime filteringDateEnd = null,
                ParsingFilters filters = ParsingFilters.CallLogs | ParsingFilters.Chats | ParsingFilters.InstantMessages | ParsingFilters.VoiceMail,
                bool reconcileParticipantsWarnings = true,
                PerformanceOptions performanceOptions = null,
                ulong preParseRecordsPerSplit = 100,
                bool deleteReportXmlAsap = true)
        {
            FileSystem = fileSystem;
            ProjectTimeZone = projectTimeZone;
            OwnerParties = ownerParties;
            // Owner fields are normalised once here so later comparisons against record
            // participants, which use exact or ordinal matching, see the same stripped form. A
            // null owner list or a null Name, Identifier or Role would fail here.
            foreach (var o in OwnerParties)
            {
                o.Name = o.Name.StripCharactersForDAT();
                // Phone-number cleaning runs before stripping, so an identifier such as a
                // formatted number is reduced to the contact form first.
                o.Identifier = o.Identifier.CleanContactIfPhoneNumber().StripCharactersForDAT();
                o.Role = o.Role.StripCharactersForDAT();
            }
            // Null bounds are replaced with an empty date so IsContentFiltered can test IsValid on
            // them without null checks.
            FilteringDateStart = filteringDateStart ?? CellebriteDateTime.Empty();
            FilteringDateEnd = filteringDateEnd ?? CellebriteDateTime.Empty();
            Filters = filters;
            ReconcileParticipantsWarnings = reconcileParticipantsWarnings;
            // Performance is never left null after construction.
            Performance = performanceOptions ?? new();
            PreParseMaximumItemsPerChunk = preParseRecordsPerSplit;
            DeleteReportXmlAsap = deleteReportXmlAsap;
        }

        /// <summary>
        /// Logs the Options in a nice list.
        /// </summary>
        public void LogOptions()
        {
            // ProjectTimeZone must be set before this is called, and ParseTimeZone below also
            // needs it when UfdrTimeZone is missing.
            Log.Info($"PRJ TIMEZONE   : {ProjectTimeZone.DisplayName}");
            if (UfdrTimeZone is not null)
            {
                Log.Info($"UFDR TIMEZONE  : {UfdrTimeZone.DisplayName}");
            }
            else
            {
                Log.Warning($"UFDR TIMEZONE  : MISSING");
            }

            // Shows which zone parsing will really use, the UFDR zone when known and otherwise the
            // project zone.
            Log.Info($"PARSE TIMEZONE : {ParseTimeZone.DisplayName}");
            if (Filters.HasFlag(ParsingFilters.CallLogs))
            {
                Log.Debug($"OPTION FLAG    : {nameof(ParsingFilters.CallLogs)}");
            }
            else
            {
                Log.Warning($"OPTION DISABLED: {nameof(ParsingFilters.CallLogs)}");
            }

            if (Filters.HasFlag(ParsingFilters.Chats))
            {
                Log.Debug($"OPTION FLAG    : {nameof(ParsingFilters.Chats)}");
                // Chat contents depend on the instant message records, so this combination gives
                // chats with no messages.
                if (!Filters.HasFlag(ParsingFilters.InstantMessages))
                {
                    Log.Warning($"Chats are enabled but instant messages are disabled, this will cause all chats to be empty");
                }
            }
            else
            {
                Log.Warning($"OPTION DISABLED: {nameof(ParsingFilters.Chats)}");
            }

            if (Filters.HasFlag(ParsingFilters.InstantMessages))
            {
                Log.Debug($"OPTION FLAG    : {nameof(ParsingFilters.InstantMessages)}");
            }
            else
            {
                Log.Warning($"OPTION DISABLED: {nameof(ParsingFilters.InstantMessages)}");
            }

            if (Filters.HasFlag(ParsingFilters.NamedContacts))
            {
                Log.Debug($"OPTION FLAG    : {nameof(ParsingFilters.NamedContacts)}");
            }
            else
            {
                Log.Warning($"OPTION DISABLED: {nameof(ParsingFilters.NamedContacts)}");
            }
            if (Filters.HasFlag(ParsingFilters.VoiceMail))
            {
                Log.Debug($"OPTION FLAG    : {nameof(ParsingFilters.VoiceMail)}");
            }
            else
            {
                Log.Warning($"OPTION DISABLED: {nameof(ParsingFilters.VoiceMail)}");
            }
            if (!DeleteReportXmlAsap)
            {
                Log.Warning($"ReportXml      : NOT DELETING");
            }
            if (ReconcileParticipantsWarnings)
            {
                Log.Info($"OPTION         : Reconciled Participants will generate warnings");
            }
        }
    }
}
