namespace IXVARO.EdaCommon.Configuration;

/// <summary>
/// The IXVARO system settings file: where IXVARO is installed.
/// </summary>
public interface IIxvaroSystemSettings
{
	string Install { get; }
}
