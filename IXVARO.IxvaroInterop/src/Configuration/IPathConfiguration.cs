/*
 * Exposes a case's directory layout and processing options; only the file type management database
 * path and its engine are writable.
 */
using VELMELIA.GenUtils.Sql;

namespace IXVARO.IxvaroInterop.Configuration
{
	public interface IPathConfiguration
	{
		string HomeDirectory { get; }

		string ImageDirectory { get; }

		string NativeRoot { get; }

		string ImageArchiveDirectory { get; }

		string OcrDirectory { get; }

		bool UseLegacyOcr { get; }

		bool UpdateDeduplicationStatus { get; }

		string FileTypeManagementDatabase { get; set; }

		DatabaseEngine FileTypeManagementDbType { get; set; }
	}
}
