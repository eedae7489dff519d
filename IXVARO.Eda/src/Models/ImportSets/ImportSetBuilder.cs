/*
 * Collects custodians and sources for one import set in memory before it is committed, and matches
 * custodian names and ids against the case's custodian model. Each AddSources overload first
 * expands folders with SeparateUfdrFilesFromFolders, then passes each path to
 * CreateSourceForImportSet. That method checks the path exists, registers the custodian locally,
 * and either builds a Folder source or groups loose files under a key in _looseFileSources. New
 * custodians get negative ids counting down from -1, and sources built here get negative ids from
 * _sourceNumber, so neither can clash with positive ids taken from the case.
 */
using IXVARO.EdaData;
using IXVARO.EdaData.Sources;
using IXVARO.Eda.Util;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Eda.Models.ImportSets
{
  public class ImportSetBuilder : IImportSetBuilder
  {
    private readonly IEdaCase EdaCase;
    /// <summary>
    /// Holds custodians taken from the case, which keep their positive ids, alongside custodians
    /// new to this set, which have negative ids; names are compared case-insensitively throughout.
    /// </summary>
    private readonly List<ImportCustodian> _localCustodians = new List<ImportCustodian>();
    /// <summary>
    /// Files sources keyed by "custodianId|directory", "custodianId|fileListName" or the UFDR key,
    /// so that later files with the same key join the existing source instead of creating a new
    /// one.
    /// </summary>
    private readonly Dictionary<string, ImportSource> _looseFileSources = new Dictionary<string, ImportSource>();
    /// <summary>
    /// Every pending source keyed by Id; sources added through AddUncommittedSources keep their
    /// real ids here.
    /// </summary>
    private readonly Dictionary<int, ImportSource> _uncommittedSources = new Dictionary<int, ImportSource>();
    private string _importSetLabel;
    /// <summary>
    /// Incremented before it is negated, so the first source gets -1, the next -2, and so on.
    /// </summary>
    private int _sourceNumber;

    public bool IsExploreAppImport { get; private set; }

    public bool PopulateIXVARO { get; set; }

    public ImportSetBuilder(IEdaCase edaCase)
    {
      this.EdaCase = edaCase;
      // Assigned through the property, so a generated name that fails ValidateSessionName makes
      // the constructor throw.
      this.ImportSetLabel = this.EdaCase.ImportSessionsModel.GenerateSessionName();
    }

    public int ImportSetId { get; set; }

    public string ImportSetLabel
    {
      get => this._importSetLabel;
      set
      {
        // On an invalid value the previous label is kept and ArgumentException is thrown.
        if (!this.EdaCase.ImportSessionsModel.ValidateSessionName(value))
          throw new ArgumentException("Invalid Import Set label");
        this._importSetLabel = value;
      }
    }

    public bool IsCommitted { get; internal set; }

    /// <summary>
    /// Returns the local custodian, or loads it from the case into the local list; an unknown id
    /// throws.
    /// </summary>
    public ImportCustodian AddCustodian(int custodianId) => this.GetCustodian(custodianId);

    public IReadOnlyList<ImportSource> AddSources(
      List<string> filesOrFolders,
      ImportCustodian custodian,
      string fileListName = "")
    {
      List<ImportSource> importSourceList = new List<ImportSource>();
      // Folders are expanded first, so each .ufdr file found inside becomes a source of its own.
      foreach (string fileOrFolderPath in ImportSetBuilder.SeparateUfdrFilesFromFolders(filesOrFolders))
      {
        ImportSource source = this.CreateSourceForImportSet(fileOrFolderPath, custodian, fileListName);
        importSourceList.Add(source);
      }
      return importSourceList;
    }

    public IReadOnlyList<ImportSource> AddSources(
      List<string> filesOrFolders,
      int custodianId,
      string fileListName = "")
    {
      ImportCustodian custodian = this.GetCustodian(custodianId);
      return this.AddSources(filesOrFolders, custodian, fileListName);
    }

    public IReadOnlyList<ImportSource> AddSources(
      List<string> filesOrFolders,
      bool createMultipleCustodians,
      string fileListName = "")
    {
      List<ImportSource> importSourceList = new List<ImportSource>();
      IEnumerable<string> ufdrFilesFromFolders = ImportSetBuilder.SeparateUfdrFilesFromFolders(filesOrFolders);
      if (createMultipleCustodians)
      {
        foreach (string fileOrFolderPath in ufdrFilesFromFolders)
        {
          // Each path gets its own custodian name; paths whose names match case-insensitively
          // share one custodian.
          string custodianName = this.GenerateCustodianName(fileOrFolderPath);
          ImportCustodian custodian = this.CreateOrGetCustodianForImportSet(custodianName);
          ImportSource source = this.CreateSourceForImportSet(fileOrFolderPath, custodian, string.Empty);
          importSourceList.Add(source);
        }
      }
      else
      {
        string custodianName;
        // The custodian name comes from the file list name first; with several inputs it comes
        // from the parent folder of the shortest path; otherwise from the single path. An empty
        // list throws ArgumentOutOfRangeException at filesOrFolders[0].
        if (!string.IsNullOrEmpty(fileListName))
          custodianName = fileListName;
        else if (filesOrFolders.Count > 1)
        {
          // For example, "C:\a\b" and "C:\a\b\c.txt" pick "C:\a\b", which gives the custodian name
          // "a". The original list is used here, not the expanded one.
          string directoryName = filesOrFolders.OrderBy(s => s.Length).First();
          custodianName = this.GenerateCustodianName(directoryName, true);
        }
        else
          custodianName = this.GenerateCustodianName(filesOrFolders[0]);
        ImportCustodian custodian = this.CreateOrGetCustodianForImportSet(custodianName);
        foreach (string fileOrFolderPath in ufdrFilesFromFolders)
        {
          ImportSource source = this.CreateSourceForImportSet(fileOrFolderPath, custodian, fileListName: fileListName);
          importSourceList.Add(source);
        }
      }
      return importSourceList;
    }

    public void AddUncommittedSources(IEnumerable<Source> sources)
    {
      // ToDictionary throws if two incoming sources share an Id. These sources keep their case ids
      // and get no Custodian.
      Dictionary<int, ImportSource> dictionary = sources.Select(x => new ImportSource()
      {
        Id = x.Id,
        Name = x.Label,
        Key = x.Id.ToString(),
        SourceType = x.Type,
        Input = x.Input,
        Description = x.Description
      }).ToDictionary(x => x.Id, y => y);
      this._uncommittedSources.AddRange(dictionary);
      this.IsExploreAppImport = true;
    }

    public ImportCustodian CreateCustodian(string custodianName) =>
      this.CreateOrGetCustodianForImportSet(custodianName);

    public ImportCustodian ChangeCustodianName(int custodianId, string newCustodianName)
    {
      // An id that is not in the local list throws, even when the case knows that custodian.
      ImportCustodian custodian = this._localCustodians.FirstOrDefault(x => x.Id == custodianId);
      if (custodian == null)
        throw new Exception($"A custodian with the Id [{custodianId}] was not found in the Import Set");
      ImportCustodian importCustodian = this._localCustodians.FirstOrDefault(x => x.Name.Equals(newCustodianName, StringComparison.CurrentCultureIgnoreCase));
      if (importCustodian != null && importCustodian.Id != custodianId)
        throw new ArgumentException("A custodian named [" + newCustodianName + "] already exists. Please choose another name for this custodian.");
      // At this point a match can only be this same custodian, so a rename that changes only
      // letter case returns without renaming.
      if (importCustodian != null && importCustodian.Name.Equals(newCustodianName, StringComparison.CurrentCultureIgnoreCase))
        return importCustodian;
      // If the case already has a custodian with the new name, this custodian takes over its id
      // and phone numbers. Sources hold this same object, so they follow the new id.
      IXVARO.EdaData.Custodian custodianByName = this.EdaCase.CustodianModel.GetCustodianByName(newCustodianName);
      if (custodianByName != null)
      {
        custodian.Id = custodianByName.Id;
        custodian.AddUfdrPhoneNumbers(custodianByName.UfdrPhoneNumbers);
      }
      else if (custodianId > 0)
        custodian.Id = this._localCustodians.Min(x => x.Id) is int lowestId && lowestId < 0 ? lowestId - 1 : -1;
      custodian.Name = newCustodianName;
      return custodian;
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public IReadOnlyList<ImportCustodian> Custodians() => this._localCustodians;

    public void RemoveCustodian(ImportCustodian custodian)
    {
      // Does nothing if no local custodian has this name.
      if (!this._localCustodians.Any(x => x.Name.Equals(custodian.Name, StringComparison.CurrentCultureIgnoreCase)))
        return;
      // ToList snapshots the matches, because removing from the dictionary while enumerating its
      // values would throw.
      foreach (ImportSource importSource in this._uncommittedSources.Values.Where(x => x.Custodian.Id == custodian.Id).ToList())
        this._uncommittedSources.Remove(importSource.Id);
      this._localCustodians.Remove(this._localCustodians.FirstOrDefault(x => x.Id == custodian.Id));
    }

    public void RemoveSources(List<ImportSource> sourcesToDelete)
    {
      foreach (ImportSource importSource in sourcesToDelete)
      {
        // Dictionary.Remove throws on a null key; removing a key that is absent, such as a folder
        // name, does nothing.
        if (importSource.Key != null)
          this._looseFileSources.Remove(importSource.Key);
        this._uncommittedSources.Remove(importSource.Id);
      }
    }

    /// <summary>
    /// Each Sources overload returns a new list, so callers can remove sources while iterating over
    /// it.
    /// </summary>
    public IReadOnlyList<ImportSource> Sources(ImportCustodian custodian) => this._uncommittedSources.Values.Where(x => x.Custodian.Id == custodian.Id).ToList();

    public IReadOnlyList<ImportSource> Sources(int custodianId) => this._uncommittedSources.Values.Where(x => x.Custodian.Id == custodianId).ToList();

    public IReadOnlyList<ImportSource> Sources() => this._uncommittedSources.Values.ToList();

    /// <summary>
    /// Loads the custodian from the case into the local list if it is only there; an unknown id
    /// throws.
    /// </summary>
    public string GetUfdrPhoneNumbersForCustodian(int custodianId) => this.GetCustodian(custodianId)?.UfdrPhoneNumbers ?? string.Empty;

    public void UpdateUfdrPhoneNumbers(int sourceId, int custodianId, string phoneNumbers)
    {
      // Looks the source up by its id, and an unknown source id is ignored. The source is updated
      // before the custodian lookup, so an unknown custodian id throws after the source has
      // already changed.
      ImportSource importSource = this._uncommittedSources.FirstOrDefault(s => s.Key == sourceId).Value;
      if (importSource == null)
        return;
      importSource.UfdrPhoneNumbers = phoneNumbers;
      this.GetCustodian(custodianId)?.AddUfdrPhoneNumbers(phoneNumbers);
    }

    private ImportCustodian CreateOrGetCustodianForImportSet(string custodianName)
    {
      // Resolves the name locally first, then in the case, and only then creates a new custodian.
      ImportCustodian importCustodian = this._localCustodians.FirstOrDefault(x => x.Name.Equals(custodianName, StringComparison.CurrentCultureIgnoreCase));
      if (importCustodian != null)
        return importCustodian;
      IXVARO.EdaData.Custodian custodianByName = this.EdaCase.CustodianModel.GetCustodianByName(custodianName);
      if (custodianByName == null)
      {
        // Takes one below the lowest of 0 and the local ids: no custodians gives -1, ids 12 and -2
        // give -3, and only positive ids give -1.
        importCustodian = new ImportCustodian()
        {
          Id = Math.Min(0, this._localCustodians.Select(x => x.Id).DefaultIfEmpty(0).Min()) - 1,
          Name = custodianName
        };
      }
      else
      {
        importCustodian = new ImportCustodian()
        {
          Id = custodianByName.Id,
          Name = custodianByName.Name
        };
        importCustodian.AddUfdrPhoneNumbers(custodianByName.UfdrPhoneNumbers);
      }
      this._localCustodians.Add(importCustodian);
      return importCustodian;
    }

    private ImportSource CreateSourceForImportSet(
      string fileOrFolderPath,
      ImportCustodian custodian,
      string fileListName)
    {
      // Network paths are converted to UNC before the existence check and are stored in that form
      // as Input.
      string path = fileOrFolderPath.IsNetworkPath() ? fileOrFolderPath.ToUNCPath() : fileOrFolderPath;
      if (!IXVARO.Eda.Util.Dps.ExtendedFileExists(path))
        throw new FileNotFoundException("Could not find file or folder: " + path);
      // Registers a custodian passed in from outside, for example one removed earlier. The flag
      // lets the catch block undo this.
      bool custodianAdded = !this._localCustodians.Any(x => x.Name.Equals(custodian.Name, StringComparison.CurrentCultureIgnoreCase));
      if (custodianAdded)
        this._localCustodians.Add(custodian);
      try
      {
        if (PathUtils.PathIsDirectory(path))
        {
          // Folder sources are not entered in _looseFileSources, so adding the same folder twice
          // creates two sources.
          string folderName = path.LastDirectoryName();
          ImportSource importSource = new ImportSource()
          {
            Id = -1 * ++this._sourceNumber,
            Name = folderName,
            Key = folderName,
            SourceType = SourceType.Folder,
            Custodian = custodian,
            Input = path,
            Description = path
          };
          this._uncommittedSources.Add(importSource.Id, importSource);
          return importSource;
        }
        bool isUfdr = Path.GetExtension(fileOrFolderPath).Equals(".ufdr", StringComparison.OrdinalIgnoreCase);
        // UFDR files ignore any file list and are keyed on their own.
        if (isUfdr)
          fileListName = string.Empty;
        string sourceKey;
        string name;
        if (string.IsNullOrEmpty(fileListName))
        {
          if (isUfdr)
          {
            string fileName = Path.GetFileName(fileOrFolderPath);
            // For custodian -1 and "C:\cases\phone\dump.ufdr", the key is "-1|phone\dump.ufdr".
            sourceKey = $"{custodian.Id}|{path.GetDirectoryNameSafe().LastDirectoryName()}\\{fileName}";
            name = fileName;
          }
          else
          {
            // For custodian -1 and "C:\docs\a.txt", the key is "-1|C:\docs", and the name is the
            // key's last directory segment.
            sourceKey = $"{custodian.Id}|{path.GetDirectoryNameSafe()}";
            name = sourceKey.LastDirectoryName();
          }
        }
        else
        {
          sourceKey = custodian.Id + "|" + fileListName;
          name = fileListName;
        }
        // For a known key, the path is added once, Input is rebuilt from all the grouped files,
        // and the description is updated, e.g. "C:\docs (3 files)" or "File List (3 files)".
        if (this._looseFileSources.ContainsKey(sourceKey))
        {
          ImportSource looseFileSource = this._looseFileSources[sourceKey];
          if (!looseFileSource.LooseFiles.Contains(path))
            looseFileSource.LooseFiles.Add(path);
          string descriptionPrefix = string.IsNullOrEmpty(fileListName) ? looseFileSource.LooseFiles[0].GetDirectoryNameSafe() : "File List";
          looseFileSource.Input = SourceExtensions.LooseFileListToInputString(looseFileSource.LooseFiles);
          looseFileSource.Description = $"{descriptionPrefix} ({looseFileSource.LooseFiles.Count.ToString("N0")} files)";
          return looseFileSource;
        }
        ImportSource source = new ImportSource()
        {
          Id = -1 * ++this._sourceNumber,
          Name = name,
          Key = sourceKey,
          SourceType = SourceType.Files,
          Custodian = custodian,
          Input = path,
          IsUfdr = isUfdr
        };
        source.LooseFiles.Add(path);
        // A UFDR source shows only its directory; other sources show their directory and a file
        // count, starting at "(1 files)".
        source.Description = isUfdr ? source.LooseFiles[0].GetDirectoryNameSafe() : $"{source.LooseFiles[0].GetDirectoryNameSafe()} ({source.LooseFiles.Count:N0} files)";
        this._uncommittedSources.Add(source.Id, source);
        this._looseFileSources.Add(sourceKey, source);
        return source;
      }
      catch (Exception ex)
      {
        // Removes the custodian only if this call added it and no pending source uses it, then
        // rethrows the original exception.
        if (custodianAdded && this._uncommittedSources.Values.All(x => x.Custodian.Id != custodian.Id))
          this._localCustodians.Remove(custodian);
        throw;
      }
    }

    private string GenerateCustodianName(string fileOrFolderPath, bool useParentFolder = false)
    {
      string custodianName;
      // The parent folder is used when several paths share one custodian.
      if (useParentFolder)
        custodianName = Path.GetDirectoryName(fileOrFolderPath).LastDirectoryName();
      else
        custodianName = !PathUtils.PathIsDirectory(fileOrFolderPath) ? Path.GetFileNameWithoutExtension(fileOrFolderPath) : fileOrFolderPath.LastDirectoryName();
      string trimmedName = custodianName.Trim();
      // Names longer than 100 characters are cut to 97 characters plus "...", giving exactly 100.
      if (trimmedName.Length > 100)
        trimmedName = trimmedName.Substring(0, 97) + "...";
      return trimmedName;
    }

    private ImportCustodian GetCustodian(int custodianId)
    {
      // Loads a custodian missing locally from the case and keeps it locally; throws if neither
      // has the id.
      ImportCustodian importCustodian = this._localCustodians.FirstOrDefault(x => x.Id == custodianId);
      if (importCustodian == null)
      {
        IXVARO.EdaData.Custodian custodianById = this.EdaCase.CustodianModel.GetCustodianById(custodianId);
        if (custodianById == null)
          throw new Exception("A custodian with that Id was not found");
        importCustodian = new ImportCustodian()
        {
          Id = custodianById.Id,
          Name = custodianById.Name
        };
        importCustodian.AddUfdrPhoneNumbers(custodianById.UfdrPhoneNumbers);
        this._localCustodians.Add(importCustodian);
      }
      return importCustodian;
    }

    private static IEnumerable<string> SeparateUfdrFilesFromFolders(
      IEnumerable<string> filesOrFolders)
    {
      // Files pass through unchanged. A folder holding a.ufdr, sub\b.ufdr and notes.txt yields the
      // folder plus both full UFDR paths; a folder holding only UFDRs yields just those paths; an
      // empty folder yields nothing.
      List<string> results = new List<string>();
      foreach (string filesOrFolder in filesOrFolders)
      {
        if (!PathUtils.PathIsDirectory(filesOrFolder))
        {
          results.Add(filesOrFolder);
        }
        else
        {
          DirectoryInfo directoryInfo = new DirectoryInfo(filesOrFolder);
          List<string> ufdrFiles = new List<string>();
          int otherFileCount = 0;
          foreach (FileInfo file in directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories))
          {
            if (file.Extension.Equals(".ufdr", StringComparison.OrdinalIgnoreCase))
              ufdrFiles.Add(file.FullName);
            else
              ++otherFileCount;
          }
          if (otherFileCount > 0)
            results.Add(filesOrFolder);
          if (ufdrFiles.Count > 0)
            results.AddRange(ufdrFiles);
        }
      }
      return results;
    }
  }
}
