/*
 * Turns each transfer progress event into a quality-check record for the destination item. The
 * record Id is a Base64 hash of the source path. Path, file flag and checksum come from the
 * destination reference, while status and error text come from the event type and exception. All
 * work is synchronous and is returned as a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.QualityCheck
{
	sealed class CreateQcRecordFromDestination : ITransformFunction<TransferProgress, QualityCheckRecord>
	{
		/// <summary>
		/// Key looked up in the destination's SystemProperties; a missing entry yields an empty
		/// checksum.
		/// </summary>
		private const string _CONTENT_MD5_KEY = "ContentMD5";

		public Task<QualityCheckRecord> ExecuteAsync(TransferProgress item, CancellationToken token)
		{
			return Task.FromResult(new QualityCheckRecord(GetUniqueIdFromPath(item.Source.AbsolutePath))
			{
				AbsolutePath = item.Destination.AbsolutePath,
				Checksum = GetChecksum(item),
				Status = GetItemStatus(item.Type),
				IsFile = item.Destination.IsFile,
				Error = GetErrorMessage(item.Exception)
			});
		}

		/// <summary>
		/// The same path always yields the same Id, because the hash input is only the path's UTF-8
		/// bytes.
		/// </summary>
		private static string GetUniqueIdFromPath(string path)
		{
			using (var hasher = new MD5CustomCryptoServiceProvider())
			{
				return Convert.ToBase64String(hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(path)));
			}
		}

		private static string GetChecksum(TransferProgress item)
		{
			return GetSystemPropertiesOrDefault<string>(item.Destination, _CONTENT_MD5_KEY) ?? string.Empty;
		}

		private static T GetSystemPropertiesOrDefault<T>(IReadOnlyReference item, string key)
		{
			if (!item.SystemProperties.TryGetValue(key, out var value))
			{
				return default(T);
			}

			// Direct cast: a stored value of another type throws InvalidCastException rather than
			// returning the default.
			return (T)value;
		}

		private static QcItemStatus GetItemStatus(TransferProgressType progressType)
		{
			switch (progressType)
			{
				case TransferProgressType.ItemFailed: return QcItemStatus.Failed;
				case TransferProgressType.ItemSkipped: return QcItemStatus.Skipped;
				// Every other progress type, including any not listed, counts as transferred.
				default: return QcItemStatus.Transferred;
			}
		}

		private static string GetErrorMessage(Exception exception)
		{
			if (exception == null)
			{
				return string.Empty;
			}

			return exception.Message ?? string.Empty;
		}
	}
}
