using System;
using Ixvaro.EdaIntegration.Case;

namespace Ixvaro.EdaIntegration.Exports
{
  /// <summary>
  /// The EDA export properties
  /// </summary>
  public class ExportProperties : CasePropertiesGroup, EdaIntegrationContract.Exports.IExportProperties
  {

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ExportProperties"/> class
    /// </summary>
    /// <param name="caseProperties">The EDA case properties</param>
    internal ExportProperties(IXVARO.Eda.CaseProperties caseProperties)
    {
      // The case stores this value as a string; text that is not numeric throws here.
      this.MaxExportAgents = Convert.ToInt32(caseProperties.MaxExportAgents);
      this.TimeZoneId = caseProperties.TimeZoneId;
    }

    #endregion

    #region Private Fields

    private int _maxExportAgents;

    private string _timeZoneId;

    #endregion

    #region IExportProperties Properties

    /// <summary>
    /// Maximum number of export agents for this case
    /// </summary>
    public int MaxExportAgents
    {
      get { return this._maxExportAgents; }
      set
      {
        // An unchanged value returns early, so a value already held is kept even if out of range.
        if (value == this._maxExportAgents)
        {
          return;
        }

        // 0 and 999 are both allowed.
        if (value < 0 || value > 999)
        {
          throw new EdaIntegrationContract.EdaApiException("MaxExportAgents value must be between 0 and 999");
        }

        this._maxExportAgents = value;
      }
    }

    /// <summary>
    /// The Time Zone Id
    /// </summary>
    public string TimeZoneId
    {
      get { return this._timeZoneId; }
      set
      {
        try
        {
          // Stores the ID from the system's TimeZoneInfo, so a null or unknown ID throws as an API
          // exception.
          this._timeZoneId = TimeZoneInfo.FindSystemTimeZoneById(value).Id;
        }
        catch (Exception ex)
        {
          throw new EdaIntegrationContract.EdaApiException(
            $"An error occurred setting the specified time zone - {value}", ex);
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies the export property values to the specified case
    /// </summary>
    /// <param name="caseProperties">The case properties</param>
    internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
    {
      // Written back as a string to match how the case stores it.
      caseProperties.MaxExportAgents = this.MaxExportAgents.ToString();
      caseProperties.TimeZoneId = this.TimeZoneId;
    }

    #endregion
  }
}
