/*
 * Holds the custom property names and date values shared by the Bedrock upload and download
 * policies. Dates use the round-trip "o" format, 2000-01-01 is the fallback date, and 1900-01-01
 * is the cutoff at or below which a failed date write is only warned about.
 */
using System;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal class BedrockMetadataConstants
	{
		public const string DEFAULT_METADATA_DATE_FORMAT = "o";

		public const string ACCESS_DATE_ATTRIBUTE = "AccessDate";

		public const string CREATE_DATE_ATTRIBUTE = "CreateDate";

		public const string MODIFY_DATE_ATTRIBUTE = "ModifyDate";

		public const string CHANGE_DATE_ATTRIBUTE = "ChangeDate";

		public const string UUID_ATTRIBUTE = "UUID";

		public const string VERSION_ATTRIBUTE = "__version";

		public static DateTime DateTimeDefaultValue { get; } = new DateTime(2000, 1, 1);

		public static readonly DateTime SMALL_DATE_TIME_MIN_VALUE = new DateTime(1900, 1, 1);
	}
}
