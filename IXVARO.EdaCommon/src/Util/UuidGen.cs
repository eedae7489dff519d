/*
 * Builds IDs of the form agent-source-parent.attach and turns them into relative storage paths.
 * Folders bucket the parent and attach numbers modulo 1000. Example: CreateUuid(3, 7, 12345, 2)
 * gives "3-7-12345.2", whose path is "3\7\345\2\12345.2".
 */
namespace IXVARO.EdaCommon.Util;

using System;
using System.Linq;

public static class UuidGen
{
	private const int FilesPerDirectory = 1000;

	public static string CreateUuid(int agentInstanceId, int sourceId, int parentId, int attachNum)
	{
		return $"{agentInstanceId}-{sourceId}-{parentId}.{attachNum}";
	}

	public static string StoragePathFromUuid(string uuid)
	{
		var uuidStruct = UuidStruct.Parse(uuid);
		// Backslash separators; the result is relative, with no root.
		return BuildFolderPath(uuidStruct) + "\\" + BuildFileName(uuidStruct);
	}

	private static string BuildFolderPath(UuidStruct u)
	{
		// Split up the folders so that there are only 1,000 items per directory.
		return string.Format("{0}\\{1}\\{2}\\{3}", u.AgentInstanceId, u.SourceId, u.ParentId % FilesPerDirectory, u.AttachOffset % FilesPerDirectory);
	}

	private static string BuildFileName(UuidStruct u)
	{
		return $"{u.ParentId}.{u.AttachOffset}";
	}

	private struct UuidStruct
	{
		public int AgentInstanceId;
		public int SourceId;
		public int ParentId;
		public int AttachOffset;

		public static UuidStruct Parse(string uuid)
		{
			UuidStruct ret = new UuidStruct();

			// The third part holds parent and attach joined by '.'; without a '.', "3-7-12345"
			// parses to ParentId 12345 and AttachOffset 0.
			var split = uuid.Split(new char[] { '-' });

			ret.AgentInstanceId = Convert.ToInt32(split[0]);
			ret.SourceId = Convert.ToInt32(split[1]);

			if (split[2].Contains('.'))
			{
				var subsplit = split[2].Split(new char[] { '.' });
				ret.ParentId = Convert.ToInt32(subsplit[0]);
				ret.AttachOffset = Convert.ToInt32(subsplit[1].Trim());
			}
			else
			{
				ret.ParentId = Convert.ToInt32(split[2].Trim());
				ret.AttachOffset = 0;
			}

			return ret;
		}
	}
}
