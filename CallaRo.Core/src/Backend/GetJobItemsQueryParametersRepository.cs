/*
 * Saves and loads one set of query parameters for each transfer job as a JSON file under the log
 * directory, in a subfolder named after the job id. Upsert serializes the record and writes it
 * through the injected disk wrapper. Get reads the file back, and returns a default instance with
 * no time range, no continuation token and zero items when the file is missing. Both methods log
 * any exception and rethrow it unchanged.
 */
using System;
using System.IO;
using System.Text.Json;
using CallaRo.Core.Backend.Requests;
using CallaRo.Core.Interfaces.Backend;
using Serilog;

namespace CallaRo.Core.Backend
{
	internal sealed class GetJobItemsQueryParametersRepository : IGetJobItemsQueryParametersRepository<QueryParameters>
	{
		private const string _FILE_NAME = "queryparameters.json";

		private readonly IDiskWrapper _diskWrapper;

		private readonly ILogger _logger;
		/// <summary>
		/// The same instance is returned on every fallback. Positional record properties are
		/// init-only, so callers cannot change it.
		/// </summary>
		private readonly QueryParameters _defaultParameters = new(null, null, 0);

		public GetJobItemsQueryParametersRepository(IDiskWrapper diskWrapper, ILogger logger) {
			_diskWrapper = diskWrapper;
			_logger      = logger;
		}

		public void Upsert(Guid transferJobId, QueryParameters parameters)
		{
			_logger.Information("Saving query parameters");

			try
			{
				var repositoryFileName = GetRepositoryFileName(transferJobId);

				var serializedParameters = JsonSerializer.Serialize(parameters);
				_diskWrapper.WriteAllText(repositoryFileName, serializedParameters);

				_logger.Information("Query parameters were saved");
			}
			catch (Exception e)
			{
				_logger.Error(e, "Error during saving query parameters");

				throw;
			}
		}

		public QueryParameters Get(Guid transferJobId)
		{
			_logger.Information("Loading query parameters");

			try
			{
				var repositoryFileName = GetRepositoryFileName(transferJobId);

				if (_diskWrapper.Exists(repositoryFileName) is false)
				{
					_logger.Information("Default query parameters will be used");

					return _defaultParameters;
				}

				var serializedParameters = _diskWrapper.ReadAllText(repositoryFileName);
				_logger.Information("Query parameters were loaded");

				// A file holding the JSON literal null deserializes to null, which is why the
				// default is used here too.
				return JsonSerializer.Deserialize<QueryParameters>(serializedParameters) ?? _defaultParameters;
			}
			catch (Exception e)
			{
				_logger.Error(e, "Error during loading query parameters");

				throw;
			}
		}

		/// <summary>
		/// The result is LogDirectory/&lt;job guid&gt;/queryparameters.json, with the guid in its
		/// standard hyphenated form.
		/// </summary>
		private static string GetRepositoryFileName(Guid transferJobId)
			=> Path.Combine(Constants.LogDirectory, transferJobId.ToString(), _FILE_NAME);
	}

	[Serializable]
	internal sealed record QueryParameters(
		TimeRange TimeRange,
		string ContinuationToken,
		long ItemsReportedSoFar);
}
