/*
 * Members take the implicit values 0, 1 and 2, so reordering them changes their values.
 */
namespace Relativity.Import.V1.Models.Settings
{
	[System.Serializable]
	public enum FileType
	{
		AutoDetect, 
		Images, 
		PDF
	}
}
