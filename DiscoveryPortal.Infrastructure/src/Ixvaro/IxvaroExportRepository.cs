/*
 * Keeps all export definitions of one case in a single record in the machine data store, keyed by
 * case id, and reads, upserts and removes exports within it. StoreExport and UpdateExport both go
 * through UpdateExports, which merges into the stored record by ExportId or stores a new one.
 * RemoveExport deletes the whole record, starts removal of the export's directory, then writes the
 * remaining exports back as a new record. Each public method logs its elapsed time at debug level
 * in a finally block, so the timing is logged even when the call throws.
 */
using System.Diagnostics;

namespace DiscoveryPortal.Infrastructure.Ixvaro;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.Logging;
using Common;
using DiscoveryPortal.Ixvaro;
using Infrastructure.Store;

internal class IxvaroExportRepository : IIxvaroExportRepository
{
    private readonly IDataStore dataStore;
    public IxvaroExportRepository(IMachineDataStore dataStore)
    {
        this.dataStore = dataStore;
    }
    
    private static readonly IDataStoreKey CaseExportKey = GenericKey.InCollection("ixvaroCaseExport");
    public IReadOnlyCollection<IxvaroExport> GetAllExportDefinitions(IxvaroCaseId ixvaroCaseId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var key = CaseExportKey.WithKey(ixvaroCaseId.ToString());
            var exports = dataStore.Read<IxvaroCaseExports>(key);
            // No stored record gives an empty list rather than null; otherwise a new list copied
            // from the stored collection is returned.
            return exports == null
                ? Enumerable.Empty<IxvaroExport>().ToList()
                : exports.Exports.ToList();
        }
        finally
        {
            Log.Debug($"IxvaroExportRepository.GetAllExportDefinitions() completed for ixvaroCaseId '{ixvaroCaseId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    public IxvaroExport GetExportDefinition(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var allDefinitions = GetAllExportDefinitions(ixvaroCaseId);
            var definition = allDefinitions.Any()
                ? allDefinitions.FirstOrDefault(e => e.ExportId == ixvaroExportId)
                : null;

            // An unknown case or export id gives a placeholder export marked Deleted instead of
            // null.
            if (definition == null)
            {
                return new IxvaroExport {State = ExportState.Deleted};
            }

            // Document ids are sorted by integer value and written back onto the returned
            // definition, e.g. 7, 2, 5 becomes 2, 5, 7.
            definition.DocumentIds = definition.DocumentIds
                .OrderBy(doc => (int)doc)
                .ToList();
            return definition;
        }
        finally
        {
            Log.Debug($"IxvaroExportRepository.GetExportDefinition() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }
    
    public static void RemoveDirectory(string path)
    {
        // The path is wrapped in double quotes on the command line, so a path containing a quote
        // returns without deleting anything.
        if (path != null && path.IndexOf('"') >= 0)
        {
            return;
        }

        var processInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/c rmdir /s /q \"{path}\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        // Returns once cmd.exe has started; it does not wait for rmdir to finish or check its
        // result.
        Process.Start(processInfo);
    }
    
    
    public static void ForceDeleteDirectory(string path)
    {
        var directory = new DirectoryInfo(path);
        if (!directory.Exists)
        {
            return;
        }

        // Attributes are reset to Normal so read-only files do not block deletion.
        foreach (var file in directory.GetFiles("*", SearchOption.AllDirectories))
        {
            file.Attributes = FileAttributes.Normal;
            file.Delete();
        }
                
        // Longest paths come first, so nested folders are removed before their parents, e.g. a\b\c
        // before a\b.
        foreach (var subDirectory in directory.GetDirectories("*", SearchOption.AllDirectories)
                     .OrderByDescending(d => d.FullName.Length))
        {
            subDirectory.Attributes = FileAttributes.Normal;
            subDirectory.Delete(true);
        } 
                
        directory.Delete(true);
    }

    public void RemoveExport(IxvaroCaseId ixvaroCaseId, IxvaroExportId ixvaroExportId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var exportKey = CaseExportKey.WithKey(ixvaroCaseId.ToString());
            var allIxvaroCaseExports = dataStore.Read<IxvaroCaseExports>(exportKey);
            // The record is deleted up front; the remaining exports are written back below through
            // UpdateExports, which then finds no record and stores a new one.
            dataStore.Delete(exportKey);
            if (allIxvaroCaseExports == null)
            {
                return;
            }

            var exports = allIxvaroCaseExports.Exports.ToList();
            foreach (var ixvaroExport in exports)
            {
                if (ixvaroExport.ExportId == ixvaroExportId && Directory.Exists(ixvaroExport.ExportDirectory))
                {
                    RemoveDirectory(ixvaroExport.ExportDirectory);
                }
            }

            // If the removed export was the only one, nothing is written back and the case keeps
            // no record; with exports A and B, removing A stores a new record holding only B.
            if (exports.Count == 1 && exports.First().ExportId == ixvaroExportId)
            {
                return;
            }

            var otherExports = exports.Where(export => export.ExportId != ixvaroExportId).ToList();
            UpdateExports(ixvaroCaseId, otherExports);
        }
        finally
        {
            Log.Debug($"IxvaroExportRepository.RemoveExport() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }
    
    public void StoreExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExportId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            UpdateExports(ixvaroCaseId, new() {ixvaroExportId});
        }
        finally
        {
            Log.Debug($"IxvaroExportRepository.StoreExport() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }
    }

    public IxvaroExport UpdateExport(IxvaroCaseId ixvaroCaseId, IxvaroExport ixvaroExportId)
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            UpdateExports(ixvaroCaseId, new () { ixvaroExportId });
        }
        finally
        {
            Log.Debug($"IxvaroExportRepository.UpdateExport() completed for ixvaroCaseId '{ixvaroCaseId}' and ixvaroExportId '{ixvaroExportId}' in {stopwatch.ElapsedMilliseconds}ms.");
        }

        // Returns a shallow copy of the export that was passed in and stored, not a value read
        // back from the store.
        return ixvaroExportId with { };
    }

    /// <summary>
    /// With a stored record, exports with matching ids are replaced and new ids are added; without
    /// one, a record holding just the given exports is created.
    /// </summary>
    private void UpdateExports(IxvaroCaseId ixvaroCaseId, List<IxvaroExport> ixvaroExports)
    {
        var exportKey = CaseExportKey.WithKey(ixvaroCaseId.ToString());
        var existingCaseExport = dataStore.Read<IxvaroCaseExports>(exportKey);

        if (existingCaseExport != null)
        {
            dataStore.Update<IxvaroCaseExports>(exportKey, record =>
            {
                // ToDictionary throws if the stored record holds two exports with the same
                // ExportId.
                var exports = record.Exports.ToDictionary(f => f.ExportId, f => f);
                ixvaroExports.ForEach(f => exports[f.ExportId] = f);
                return record with { Exports = exports.Values.ToList() };
            });
            return;
        }

        var caseExport = new IxvaroCaseExports()
        {
            Exports = ixvaroExports.ToList(),
            IxvaroCaseId = ixvaroCaseId
        };
        
        dataStore.Store(exportKey, caseExport);
    }

    private sealed record IxvaroCaseExports
    {
        public IReadOnlyCollection<IxvaroExport> Exports { get; init; }
        public IxvaroCaseId IxvaroCaseId { get; init; }
    };
}
