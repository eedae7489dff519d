/*
 * Reads a job's tag dictionary: a "download" or "filename" key marks the job's kind, and the
 * "filename" value is returned, or an empty string when tags are null or lack that key.
 */
using CallaRo.Core.Backend.Responses;

namespace CallaRo.Azure.Pipelines.Common
{
	internal class JobTagsHelper
	{
		public static bool IsDownload(GetJobDetailsResult jobDetails)
		{
			return jobDetails.Tags != null &&
			       jobDetails.Tags.ContainsKey("download");
		}
		
		public static bool IsSingleFileDownload(GetJobDetailsResult jobDetails)
		{
			return jobDetails.Tags != null &&
				   jobDetails.Tags.ContainsKey("filename");
		}

		public static string GetFileName(GetJobDetailsResult jobDetails)
		{
			if (jobDetails.Tags == null)
			{
				return string.Empty;
			}
			string fileName;
			if (jobDetails.Tags.TryGetValue("filename", out fileName))
			{
				return fileName;
			}
			return string.Empty;
		}
	}
}
