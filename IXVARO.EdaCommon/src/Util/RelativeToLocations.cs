namespace IXVARO.EdaCommon.Util;

/// <summary>
/// The folder a relative path setting is taken from.
/// </summary>
public enum RelativeToLocations
{
	IXVARO_Assembly,
	IXVARO_UserDocuments,
}
