namespace IXVARO.EdaCommon.Configuration;

/// <summary>
/// The [ABBYY] section of the IXVARO application settings file.
/// </summary>
public interface IIxvaroAbbyySettings
{
	/// <summary>The FineReader 11 engine folder.</summary>
	string Engine11 { get; }
}
