using System;
using System.Collections.Generic;
using System.Linq;
using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.EdaCommon;
using Ixvaro.EdaIntegration.EmailThreading;
using Ixvaro.EdaIntegration.NearDuplicate;

namespace Ixvaro.EdaIntegration.Exports
{
  /// <summary>
  /// The EDA exports manager
  /// </summary>
  public class ExportManager : EdaIntegrationContract.Exports.IExportManager
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportManager"/> class
    /// </summary>
    /// <param name="apiEnvironment">The API environment</param>
    /// <param name="edaCase">The EDA case model</param>
    internal ExportManager(ApiEnvironment apiEnvironment, IEdaCase edaCase)
    {
      this.ApiEnvironment = apiEnvironment;
      this.EdaCase = edaCase;
      // A snapshot of the case properties; changes reach the case only through UpdateProperties.
      this.Properties = new ExportProperties(edaCase.Properties);
    }

    #endregion

    #region ExportManager Properties

    /// <summary>
    /// The active export
    /// </summary>
    public EdaIntegrationContract.Exports.IExport ActiveExport
    {
      get
      {
        // Load the case from the database to get the latest config for the active export
        var activeExport = this.EdaCase.ExportModel.GetActiveExport();
        if (activeExport == null)
        {
          return null;
        }

        this._activeExport = new Export(this.EdaCase, activeExport, this.EdaCase.ExportItemsModel);
        return this._activeExport;
      }

      set
      {
        // Validate the requested active export
        if (value == null || value.Id <= 0)
        {
          throw new ArgumentNullException(nameof(this.ActiveExport), "ActiveExport is invalid.");
        }

        var requestedExport = this.EdaCase.ExportModel.GetExport(value.Id);
        if (requestedExport == null)
        {
          throw new EdaIntegrationContract.EdaApiException($"An export with the specified Id does not exist: {value.Id}");
        }

        if (requestedExport.IsDeleted)
        {
          throw new EdaIntegrationContract.EdaApiException($"An export with the specified Id is deleted: {value.Id}");
        }

        // The case stores the active export ID as a string.
        this.EdaCase.Properties.ActiveExportId = value.Id.ToString();

        this._activeExport = new Export(this.EdaCase, requestedExport, this.EdaCase.ExportItemsModel);
      }
    }


    /// <summary>
    /// The export properties
    /// </summary>
    public EdaIntegrationContract.Exports.IExportProperties Properties { get; private set; }

    #endregion

    #region IExportManager Methods

    /// <summary>
    /// Gets all exports
    /// </summary>
    /// <param name="includeDeletedExports">Include deleted exports?</param>
    /// <returns>Returns all exports</returns>
    public IEnumerable<EdaIntegrationContract.Exports.IExport> All(bool includeDeletedExports = false)
    {
      // Exclude direct import & redact exports
      var exports = this.EdaCase.ExportModel.GetAllExports(includeDeletedExports).
                    Where(x => x.Type != IXVARO.EdaData.ExportType.IXVARODirect && x.Type != IXVARO.EdaData.ExportType.Redact);

      return exports.Select(x => new Export(this.EdaCase, x, this.EdaCase.ExportItemsModel)).ToList();
    }


    /// <summary>
    /// Gets an export based on the ID
    /// </summary>
    /// <param name="exportId">The unique, assigned Export ID</param>
    /// <returns>The export</returns>
    public EdaIntegrationContract.Exports.IExport ById(int exportId)
    {
      // Deleted exports are excluded, so a deleted export's ID is reported as missing.
      var export = this.EdaCase.ExportModel.GetAllExports(false)
                       .Where(x => x.Type != IXVARO.EdaData.ExportType.IXVARODirect && x.Type != IXVARO.EdaData.ExportType.Redact)
                       .FirstOrDefault(x => x.ID == exportId);
      if (export == null)
      {
        throw new EdaIntegrationContract.EdaApiException("An export with the specified Id does not exist - " + exportId);
      }

      return new Export(this.EdaCase, export, this.EdaCase.ExportItemsModel);
    }


    /// <summary>
    /// Gets an export based on the name
    /// </summary>
    /// <param name="exportName">The export name</param>
    /// <returns>The export</returns>
    public EdaIntegrationContract.Exports.IExport ByName(string exportName)
    {
      var export = this.EdaCase.ExportModel.GetAllExports(false)
                       .Where(x => x.Type != IXVARO.EdaData.ExportType.IXVARODirect && x.Type != IXVARO.EdaData.ExportType.Redact)
                       .FirstOrDefault(x => x.Name == exportName);
      if (export == null)
      {
        throw new EdaIntegrationContract.EdaApiException("An export with the specified Name does not exist - " + exportName);
      }

      return new Export(this.EdaCase, export, this.EdaCase.ExportItemsModel);
    }


    /// <summary>
    /// Creates an export
    /// </summary>
    /// <param name="exportName">The export name</param>
    /// <param name="exportType">The export type</param>
    /// <param name="baseDirectory">Base directory path for direct import output</param>
    /// <returns>The new export</returns>
    public EdaIntegrationContract.Exports.IExport Create(string exportName, EdaIntegrationContract.Exports.ExportType exportType, string baseDirectory = null)
    {
      // -1 matches no existing export, so every existing name counts as a clash.
      var newExportName = ValidateExportName(EdaCase.ExportModel, exportName, -1);

      var export = this.EdaCase.ExportModel.CreateExport(newExportName, exportType.ToEda(), true);

      if (exportType == EdaIntegrationContract.Exports.ExportType.IXVARODirect)
      {
        // Without a base directory, turbo-import cases output under the IXVARO case folder and others
        // under the case home directory.
        if (baseDirectory == null)
        {
          baseDirectory = EdaCase.Properties.IsTurboImportProcessing
            ? EdaCase.Properties.IxvaroCaseDir
            : EdaCase.HomeDir;
        }

        var exportDirectoryCreator = new IxvaroExportDirectoryCreator();
        // For example, base C:\Cases and export "Prod1" give C:\Cases\$EdaDirectImport\Prod1.
        var targetDirectory =
          System.IO.Path.Combine(
            baseDirectory,
            "$EdaDirectImport",
            export.Name);
        var directImportExportConfig = export.GetExportConfig();
        directImportExportConfig.ExportDirectory =
          exportDirectoryCreator.CreateOutputDirectory(targetDirectory, EdaCase.HomeDir);
        if (EdaCase.Properties.IsTurboImportProcessing)
        {
          directImportExportConfig.IxvaroCaseName = EdaCase.Properties.Name;
          // Turbo-import direct imports also need the IXVARO case name and project INI path in the
          // config.
          directImportExportConfig.IxvaroCaseIni = System.IO.Path.Combine(
            EdaCase.Properties.IxvaroCaseDir,
            IXVARONames.ProjectIniFilename);
        }

        // Set on the in-memory export and also persisted, so both stay in agreement.
        export.SetExportConfig(directImportExportConfig);
        EdaCase.ExportModel.UpdateConfig(export.ID, directImportExportConfig);
      }

      // The new export is cached without an items model, unlike exports built elsewhere in this
      // class.
      this._activeExport = new Export(this.EdaCase, export, null);
      return this._activeExport;
    }


    /// <summary>
    /// Removes an export from a case
    /// </summary>
    /// <param name="exportId">The export ID</param>
    public void Delete(int exportId)
    {
      var export = this.EdaCase.ExportModel.GetExport(exportId);
      if (export == null)
      {
        throw new EdaIntegrationContract.EdaApiException("An export with the specified Id does not exist - " + exportId);
      }

      this.EdaCase.ExportModel.DeleteExport(exportId);
    }


    /// <summary>
    /// Resumes the export
    /// </summary>
    /// <param name="export">The export to resume</param>
    public void Resume(EdaIntegrationContract.Exports.IExport export)
    {
      var exportModel = this.EdaCase.ExportModel.GetExport(export.Id);
      if (exportModel == null)
      {
        throw new EdaIntegrationContract.EdaApiException("An export with the specified Id does not exist - " + export.Id);
      }

      if (!exportModel.Cancelled)
      {
        // Only a cancelled export is requeued; any other state returns without an error.
        return; // Nothing to do
      }

      this.EdaCase.ExportModel.QueueExportJob(exportModel, true, 0);
    }


    /// <summary>
    /// Starts the export
    /// </summary>
    /// <param name="exportId">The ID of the export to process</param>
    /// <param name="forceStart">Forces the export to start regardless of its current state</param>
    public void Start(int exportId, bool forceStart = false)
    {
      var export = this.EdaCase.ExportModel.GetExport(exportId);
      if (export == null)
      {
        throw new EdaIntegrationContract.EdaApiException($"An export with the specified Id does not exist - {exportId}");
      }

      var validStates = new[] { IXVARO.EdaData.ExportState.Processing, IXVARO.EdaData.ExportState.Cancelling };
      // With forceStart set, the state check is skipped.
      if (validStates.Contains(export.State) && !forceStart)
      {
        throw new EdaIntegrationContract.EdaApiException("Unable to start the export because it is already being processed");
      }

      var exportConfig = export.GetExportConfig();

      // exports can write to the network drive since the EDA service may be running as a service and not part of a user session
      // exceptions will be raised in the event the network location is inaccessible
      try
      {
        // The export directory must exist before queuing, and a failure is reported as an API
        // exception with the path.
        if (!System.IO.Directory.Exists(exportConfig.ExportDirectory))
        {
          System.IO.Directory.CreateDirectory(exportConfig.ExportDirectory);
        }
      }
      catch (Exception)
      {
        throw new EdaIntegrationContract.EdaApiException("The export directory could not be created: " + exportConfig.ExportDirectory);
      }

      // An export may have been configured with a call to this API that enables near dupe or email threading. If those parameters are set
      // we should enable near dupe and email threading if that hasn't been done already as a part of the case set up.
      if (exportConfig.ContainsEmailThreadingFields && EdaCase.Properties.EmailThreadingEnabled == false)
      {
        var ethreadProperties = new EmailThreadingManager(ApiEnvironment, EdaCase);
        ethreadProperties.Properties.EmailThreadingEnabled = true;
        ethreadProperties.UpdateProperties();
      }

      if (exportConfig.ContainsNearDupeFields && EdaCase.Properties.NearDupeEnabled == false)
      {
        var nearDupeProperties = new NearDuplicateManager(ApiEnvironment, EdaCase);
        nearDupeProperties.Properties.NearDupeEnabled = true;
        nearDupeProperties.UpdateProperties();
      }

      // With no items exported yet, the current seed is kept as the original, so it is captured
      // only before the first run.
      if (EdaCase.ExportItemsModel.GetCountOfItemsInExport(export.ID, false, false, false, false, false) == 0)
      {
        exportConfig.OriginalNumberingSeed = exportConfig.NumberingSeed;
        export.SetExportConfig(exportConfig);
        EdaCase.ExportModel.UpdateConfig(export.ID, exportConfig);
      }

      this.EdaCase.ExportModel.QueueExportJob(export, true, 0);
    }


    /// <summary>
    /// Updates an export
    /// </summary>
    /// <param name="export">The export to update</param>
    public void Update(EdaIntegrationContract.Exports.IExport export)
    {
      var edaExport = EdaCase.ExportModel.GetExport(export.Id);
      if (edaExport == null)
      {
        throw new EdaIntegrationContract.EdaApiException(string.Format("An export with the specified Id does not exist - {0}",
          export.Id));
      }

      ((ExportConfig)export.Config).Validate();

      //Ensure the new name does not already Exist
      if (export.Name != edaExport.Name)
      {
        ValidateExportName(this.EdaCase.ExportModel, export.Name, export.Id);
        this.EdaCase.ExportModel.RenameExport(export.Id, export.Name);
      }

      var exportConfig = edaExport.GetExportConfig();
      ((ExportConfig)export.Config).MapToEda(exportConfig);
      edaExport.SetExportConfig(exportConfig);
      EdaCase.ExportModel.UpdateConfig(edaExport.ID, exportConfig);
    }


    /// <summary>
    /// Updates the export properties
    /// </summary>
    public void UpdateProperties()
    {
      ((ExportProperties)this.Properties).CopyTo(this.EdaCase.Properties);
    }


    /// <summary>
    /// Trims an export name and ensures it is valid. The new name must not exist on another export
    /// </summary>
    /// <param name="exportModel">An export model from EDA</param>
    /// <param name="exportName">The exports name</param>
    /// <param name="exportId">The Id of the export</param>
    /// <returns>The trimmed name</returns>
    internal static string ValidateExportName(
      IXVARO.Eda.Models.CaseModels.Operations.IExportModel exportModel,
      string exportName,
      int exportId)
    {
      var newName = Export.ValidateName(exportName);
      var existingExports = exportModel.GetAllExportNamesById();
      // Keeping an export's own current name is always allowed.
      if (existingExports.TryGetValue(exportId, out var previousNameValue))
      {
        if (previousNameValue == newName)
        {
          return newName;
        }
      }

      // Names are compared exactly after ValidateName, so case or spacing differences are not
      // clashes.
      var matchingNameCount = existingExports.Count(x => x.Value == newName && x.Key != exportId);
      if (matchingNameCount > 0)
      {
        throw new EdaIntegrationContract.EdaApiException("An export by the name [" + newName + "] already exists. " +
                                                         "Please choose a new name for this export.");
      }

      return newName;
    }


    /// <summary>
    /// Get all the export fields
    /// </summary>
    public IEnumerable<IExportField> AllFields
    {
      get
      {
        var allFields = IXVARO.Eda.Processes.Export.ExportDocument.AllFields;
        // Built lazily; each enumeration creates new ExportField wrappers.
        return allFields.Select(f => new ExportField(f));
      }
    }


    #endregion ExportManager Methods

    #region Private Fields

    private readonly ApiEnvironment ApiEnvironment;
    private readonly IEdaCase EdaCase;
    private Export _activeExport;
    #endregion
  }
}
