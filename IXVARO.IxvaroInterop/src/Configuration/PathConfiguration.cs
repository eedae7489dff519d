/*
 * Computes a case's directory layout once at construction from the project settings and the case
 * database. The image directory is read from the case database, and the native, archive and OCR
 * folders are built beneath it. The file type management database defaults to an Access file.
 */
using System.IO;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;

namespace IXVARO.IxvaroInterop.Configuration
{
	public class PathConfiguration : IPathConfiguration
	{
		public PathConfiguration(IProjectSettings projectSettings, SqlDatabase caseDatabase)
		{
			// The case home is the folder that contains the storage path file.
			HomeDirectory = Path.GetDirectoryName(projectSettings.StoragePath);

			ImageDirectory = GetImageDirectory(caseDatabase, HomeDirectory);
			NativeRoot = Path.Combine(ImageDirectory, "$EDD", "$NativeFiles");
			ImageArchiveDirectory = Path.Combine(ImageDirectory, "$Image Archive");
			OcrDirectory = Path.Combine(ImageDirectory, "$Text", "$OCR");

			UseLegacyOcr = projectSettings.UseLegacyOcrMode;
			UpdateDeduplicationStatus = projectSettings.UpdateDeduplicationStatus;

			FileTypeManagementDatabase = GetDefaultFileTypeManagerDatabasePath(HomeDirectory);
			FileTypeManagementDbType = DatabaseEngine.MSAccess;
		}

		/// <summary>
		/// Prefers the file type management database in the case home, and otherwise falls back to
		/// the copy under the loader directory without checking that it exists.
		/// </summary>
		internal static string GetDefaultFileTypeManagerDatabasePath(string homeDirectory)
		{
			var path = Path.Combine(homeDirectory, IXVARONames.EDLoaderFtmMdb);

			// Need to account for ED.Loader.Ftm not moving with the case if user forgets to move it.
			if (File.Exists(path))
				return path;

			// Otherwise return the ED.Loader.Ftm.mdb that shipd with app
			path = Path.Combine(Paths.EdLoaderDir, IXVARONames.EDLoaderFtmMdb);
			return path;
		}

		public string HomeDirectory { get; }

		public string ImageDirectory { get; }

		public string NativeRoot { get; }

		public string ImageArchiveDirectory { get; }

		public string OcrDirectory { get; }

		public bool UseLegacyOcr { get; }

		public bool UpdateDeduplicationStatus { get; }

		public string FileTypeManagementDatabase { get; set; }

		public DatabaseEngine FileTypeManagementDbType { get; set; }

		private static string GetImageDirectory(SqlDatabase caseDatabase, string caseRoot)
		{
			var imgPath = QueryStart.WithDatabase(caseDatabase)
				.ReturnsScalar<string>()
				.WithText("SELECT [Path] FROM [tblVolume] WHERE [id] = 1")
				.Execute();

			// A stored path of "." means the image files live in the case root itself.
			if (imgPath == ".")
				imgPath = caseRoot;

			return imgPath;
		}
	}
}
