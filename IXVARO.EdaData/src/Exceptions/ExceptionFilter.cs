/*
 * Mutable pairing of a filter type with the id of the value it selects.
 */
namespace IXVARO.EdaData.Exceptions;

using System;
using System.Diagnostics;

/// <summary>
/// Server Side Exception Filter
/// </summary>
[DebuggerDisplay("{FilterValueID}, {FilterType}")]
public sealed class ExceptionFilter
{
    #region Properties

    public ExceptionFilterType FilterType { get; set; }

    public int FilterValueID { get; set; }
    #endregion Properties
}
