namespace IXVARO.EdaCommon.SharedProperties;

using VELMELIA.GenUtils.Sql;

/// <summary>
/// Gives the connection details for the file type management and management databases.
/// </summary>
public interface ISharedPropertiesService
{
	string GetFileTypeManagementConnectionString();

	/// <summary>
	/// Returns a ready connector rather than a connection string.
	/// </summary>
	DbConnector GetIxvaroManagementDbConnector();
}
