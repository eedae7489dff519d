namespace IXVARO.EdaCommon.Configuration;

/// <summary>
/// The IXVARO system settings file: where IXVARO is installed.
/// </summary>
public interface IIxvaroSystemSettings
{
	string Install { get; }

	/// <summary>The ExperVision engine folder ([Path] Engine).</summary>
	string Engine { get; }

	/// <summary>The ABBYY FineReader 11 engine folder ([Path] Engine11).</summary>
	string Engine11 { get; }
}
