/*
 * Restores the access, creation and modification times stored as custom properties on a downloaded
 * blob onto the local destination file. Each attribute is parsed with the round-trip "o" format
 * and written through the injected retry policy. A missing attribute, or an IOException for a date
 * at or before 1900-01-01, only logs a warning. Each of those two warnings is logged once per
 * policy instance, tracked by the two flags. Any other failure is wrapped in
 * FailedToSetAttributeException and thrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Polly;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;

namespace Relativity.TransferApi.Azure.Policies.Metadata
{
	internal class BedrockAttributesDownloadPolicy : ICustomAttributesPolicy
	{
		private readonly ILogger _logger;
		private readonly ISyncPolicy _retryPolicy;
		/// <summary>
		/// Set after the first missing-attribute warning, so later missing attributes on any file
		/// return silently.
		/// </summary>
		private bool _missingMetadataWarningLogged;
		private bool _failedToSaveIncorrectMetadataWarningLogged;

		public BedrockAttributesDownloadPolicy(ILogger logger, ISyncPolicy retryPolicy)
		{
			_logger = logger;
			_retryPolicy = retryPolicy;
		}

		public Task SetAttributesCallbackAsync(
			IReadOnlyReference sourceItemReference,
			IReadWriteReference destinationItemReference)
		{
			string localPath = LongPathHelper.ToLongPath(destinationItemReference.AbsolutePath);

			// The three calls run in order, so an exception on the access time stops the creation
			// and modification times from being set.
			SetAttributeOnLocalFile(
				BedrockMetadataConstants.ACCESS_DATE_ATTRIBUTE,
				sourceItemReference,
				time => File.SetLastAccessTimeUtc(localPath, time));
			SetAttributeOnLocalFile(
				BedrockMetadataConstants.CREATE_DATE_ATTRIBUTE,
				sourceItemReference,
				time => File.SetCreationTimeUtc(localPath, time));
			SetAttributeOnLocalFile(
				BedrockMetadataConstants.MODIFY_DATE_ATTRIBUTE,
				sourceItemReference,
				time => File.SetLastWriteTimeUtc(localPath, time));

			return Task.CompletedTask;
		}

		private void SetAttributeOnLocalFile(
			string attributeName,
			IReadOnlyReference sourceItemReference,
			Action<DateTime> setAttribute)
		{
			if (!sourceItemReference.CustomProperties.TryGetValue(attributeName, out string attributeValue))
			{
				if (_missingMetadataWarningLogged)
				{
					return;
				}

				_logger.WithSensitiveData(LoggerProperty.Source, sourceItemReference.AbsolutePath)
						.ForContext(LoggerProperty.MetadataAttributeName, attributeName, false)
						.Warning(Resources.LackOfCustomAttributes);
				_missingMetadataWarningLogged = true;
				return;
			}

			// Declared before the try so the catch can compare it with the 1900 cutoff. If
			// ParseExact fails, time stays default(DateTime), which is below the cutoff, but that
			// FormatException is not an IOException, so it is still wrapped and thrown.
			var time = default(DateTime);

			try
			{
				time = DateTime.ParseExact(
					attributeValue,
					BedrockMetadataConstants.DEFAULT_METADATA_DATE_FORMAT,
					CultureInfo.InvariantCulture);
				// Only the setter is retried; parsing runs once, and the value is converted to UTC
				// to match the UTC setters.
				_retryPolicy.Execute(() => { setAttribute(time.ToUniversalTime()); });
			}
			catch (Exception e)
			{
				// Some Bedrock metadata dates contain an invalid value (1900-01-01) that cannot be set on the local file.
				// The file data itself was transferred, so only a warning is logged.
				if (e is IOException && time <= BedrockMetadataConstants.SMALL_DATE_TIME_MIN_VALUE)
				{
					if (_failedToSaveIncorrectMetadataWarningLogged)
					{
						return;
					}

					_logger.WithSensitiveData(LoggerProperty.Source, sourceItemReference.AbsolutePath)
							.ForContext(LoggerProperty.MetadataAttributeName, attributeName, false)
							.ForContext(
								LoggerProperty.MetadataAttributeValue,
								time.ToString(CultureInfo.InvariantCulture),
								false)
							.ForContext(LoggerProperty.MetadataAttributeValueString, attributeValue, false)
							.Warning(string.Format(Resources.IncorrectAttributeValue, attributeName, attributeValue));
					_failedToSaveIncorrectMetadataWarningLogged = true;
					return;
				}

				// The attribute name and raw value go into Data so callers can read them without
				// parsing the message.
				var ex = new FailedToSetAttributeException(
					string.Format(Azure.Properties.Resources.FailedToSetLocalDefaultAttributes, attributeName,
						attributeValue), e)
				{
					Data =
					{
						["AttributeName"] = attributeName,
						["AttributeValue"] = attributeValue
					}
				};

				throw ex;
			}
		}
	}
}
