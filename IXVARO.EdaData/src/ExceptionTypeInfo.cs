namespace IXVARO.EdaData;

/// <summary>
/// Pairs the numeric value of an exception type with its display name.
/// </summary>
public sealed record ExceptionTypeInfo(int ExceptionTypeValue, string ExceptionTypeName);
