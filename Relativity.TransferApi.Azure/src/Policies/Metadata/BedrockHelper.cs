/*
 * Formats a timestamp as a UTC round-trip string, the format the download policy parses back.
 */
using System;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal static class BedrockHelper
	{
		public static string FormatDateTime(DateTimeOffset dateTimeOffset)
		{
			return dateTimeOffset.ToUniversalTime().ToString(BedrockMetadataConstants.DEFAULT_METADATA_DATE_FORMAT);
		}
	}
}
