namespace IXVARO.EdaData.Exceptions;

using System.Diagnostics;

/// <summary>
/// Server Side Filter Value
/// </summary>
[DebuggerDisplay("{FilterValueId}, Count:{FilterValueCount}")]
public sealed class ExceptionFilterValue
{
    #region Constructors

    /// <summary>
    /// Sets all three values at once; there is no parameterless constructor.
    /// </summary>
    public ExceptionFilterValue(int filterValueId, string filterValueDescription, int filterValueCount)
    {
        this.FilterValueId = filterValueId;
        this.FilterValueDescription = filterValueDescription;
        this.FilterValueCount = filterValueCount;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// The number of items associated with this filter value.
    /// </summary>
    public int FilterValueCount { get; set; }

    /// <summary>
    /// The description of the filter or a listing of the values.
    /// </summary>
    public string FilterValueDescription { get; set; }

    /// <summary>
    /// Concatenates the filter description with the count to show to the user and/or developer.
    /// </summary>
    public string FilterValueDescriptionWithCount => string.Format("{0}  [{1}]", this.FilterValueDescription, this.FilterValueCount);

    /// <summary>
    /// The id of the filter.
    /// </summary>
    public int FilterValueId { get; set; }
    #endregion Properties
}
