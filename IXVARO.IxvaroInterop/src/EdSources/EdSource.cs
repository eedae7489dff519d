/*
 * Read-only description of one source within a session, built from raw column values.
 */
namespace IXVARO.IxvaroInterop.EdSources
{
	public class EdSource
	{
		public int SessionId { get; }

		public string SourceFilename { get; }

		public int Id { get; }

		public string SourceName { get; }

		public string SourceOLFolderID { get; }

		public string SourcePath { get; }

		public EdSourceType SourceType { get; }

		public EdSource(int id, int sessionId, int sourceType, string sourceName, string sourcePath, string sourceFilename, string sourceOLFolderID)
		{
			Id = id;
			SessionId = sessionId;
			// The stored int is cast straight to EdSourceType without a range check, so an unknown
			// code keeps its number.
			SourceType = (EdSourceType)sourceType;
			SourceName = sourceName;
			SourcePath = sourcePath;
			SourceFilename = sourceFilename;
			SourceOLFolderID = sourceOLFolderID;
		}
	}
}
