namespace Ixvaro.EdaIntegration.Exports
{
  /// <summary>
  /// Inventory export field
  /// </summary>
  public class ExportField : EdaIntegrationContract.Exports.IExportField
  {
    internal ExportField(IXVARO.Eda.Processes.Export.ExportField field)
    {
      // Copies values from the processing field; later edits to Alias or Order do not flow back to
      // it.
      this.Alias = field.Alias;
      this.Name = field.Name;
      this.Order = field.Order;
    }

    #region ExportField Properties

    /// <summary>
    /// The user-defined title
    /// </summary>
    public string Alias { get; set; }

    /// <summary>
    /// The field name
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// The order of the field in an export
    /// </summary>
    public int Order { get; set; }

    #endregion ExportField Properties
  }
}
