/*
 * Image page numbering modes; zero, the default value, means Unknown.
 */
namespace Relativity.Import.V1.Models.Settings
{
	[System.Serializable]
	public enum PageNumbering
	{
		Unknown = 0,
		AutoNumberImages = 1,
		ReadPageIDsFromInput = 2,
	}
}
