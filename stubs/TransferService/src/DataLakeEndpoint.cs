// Stand-in for the Data Lake (dfs) endpoint of a storage account, which the blob emulator (Azurite)
// does not serve. The transfer library lists remote directories through it ("List Paths"); this
// listener answers that call from the blob listing of the emulator, with the SAS the caller sent.
// The client reaches it at account.dfs.host:port, the blob address with "blob" swapped for "dfs" and
// the same port, so it listens on another loopback address (the dfs host name resolves to it).
namespace TransferService
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;
	using System.Web;
	using Azure;
	using Azure.Storage.Blobs;
	using Azure.Storage.Blobs.Models;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// The listener. Given the blob account address (http://account.blob.host:port), it listens on
	/// http://account.dfs.host:port/.
	/// </summary>
	public sealed class DataLakeEndpoint : LoopbackListener
	{
		private readonly Uri _blobAccount;

		public DataLakeEndpoint(Uri blobAccount)
		{
			this._blobAccount = new Uri(blobAccount.GetLeftPart(UriPartial.Authority));
			string[] labels = this._blobAccount.Host.Split('.');
			labels[1] = "dfs";
			this.Address = new UriBuilder(this._blobAccount) { Host = string.Join(".", labels) }.Uri;
			this._listener.Prefixes.Add(this.Address.ToString());
		}

		public Uri Address { get; }

		public DataLakeEndpoint Start()
		{
			this.StartListening();
			return this;
		}

		protected override async Task HandleAsync(HttpListenerContext context)
		{
			HttpListenerResponse response = context.Response;
			try
			{
				HttpListenerRequest request = context.Request;
				var query = HttpUtility.ParseQueryString(request.Url.Query);
				string fileSystem = request.Url.AbsolutePath.Trim('/');
				if (request.HttpMethod != "GET" || query["resource"] != "filesystem" || fileSystem.Length == 0 || fileSystem.Contains("/"))
				{
					Error(response, 400, "UnsupportedOperation", "Only List Paths is served here.");
					return;
				}

				await this.ListPathsAsync(fileSystem, query, response).ConfigureAwait(false);
			}
			catch (RequestFailedException ex)
			{
				Error(response, ex.Status == 0 ? 500 : ex.Status, ex.ErrorCode ?? "InternalError", ex.Message);
			}
			catch (Exception ex)
			{
				Error(response, 500, "InternalError", ex.Message);
			}
		}

		/// <summary>
		/// Lists the files below the directory from the blobs, and each folder that their names imply.
		/// </summary>
		private async Task ListPathsAsync(string fileSystem, System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
		{
			string directory = (query["directory"] ?? string.Empty).Trim('/');
			bool recursive = string.Equals(query["recursive"], "true", StringComparison.OrdinalIgnoreCase);

			// The caller's SAS is what authorizes the blob listing: everything but the List Paths
			// parameters.
			var sas = HttpUtility.ParseQueryString(string.Empty);
			foreach (string key in query.AllKeys.Where(k => k != null && !new[] { "resource", "recursive", "directory", "continuation", "maxResults", "upn", "timeout" }.Contains(k)))
			{
				sas[key] = query[key];
			}

			var container = new BlobContainerClient(new UriBuilder(this._blobAccount) { Path = fileSystem, Query = sas.ToString() }.Uri);
			string prefix = directory.Length == 0 ? string.Empty : directory + "/";
			var paths = new SortedDictionary<string, JObject>(StringComparer.Ordinal);
			await foreach (BlobItem blob in container.GetBlobsAsync(BlobTraits.None, BlobStates.None, prefix, default).ConfigureAwait(false))
			{
				string relative = blob.Name.Substring(prefix.Length);
				string[] parts = relative.Split('/');
				if (!recursive && parts.Length > 1)
				{
					Add(paths, prefix + parts[0], true, 0, blob.Properties.LastModified);
					continue;
				}

				for (int i = 1; i < parts.Length; i++)
				{
					Add(paths, prefix + string.Join("/", parts.Take(i)), true, 0, blob.Properties.LastModified);
				}

				Add(paths, blob.Name, false, blob.Properties.ContentLength ?? 0, blob.Properties.LastModified);
			}

			if (paths.Count == 0 && directory.Length > 0)
			{
				Error(response, 404, "PathNotFound", "The specified path does not exist.");
				return;
			}

			Write(response, 200, new JObject { ["paths"] = new JArray(paths.Values) });
		}

		private static void Add(IDictionary<string, JObject> paths, string name, bool isDirectory, long length, DateTimeOffset? lastModified)
		{
			if (paths.ContainsKey(name))
			{
				return;
			}

			paths[name] = new JObject
			{
				["name"] = name,
				["isDirectory"] = isDirectory ? "true" : "false",
				["contentLength"] = length.ToString(CultureInfo.InvariantCulture),
				["lastModified"] = (lastModified ?? DateTimeOffset.UtcNow).ToString("R", CultureInfo.InvariantCulture),
				["etag"] = "\"0x" + (lastModified ?? DateTimeOffset.UtcNow).UtcTicks.ToString("X", CultureInfo.InvariantCulture) + "\"",
				["owner"] = "$superuser",
				["group"] = "$superuser",
				["permissions"] = isDirectory ? "rwxr-x---" : "rw-r-----",
			};
		}

		private static void Error(HttpListenerResponse response, int status, string code, string message)
		{
			response.Headers["x-ms-error-code"] = code;
			Write(response, status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
		}

		private static void Write(HttpListenerResponse response, int status, JObject content)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(content.ToString(Formatting.None));
			response.StatusCode = status;
			response.ContentType = "application/json; charset=utf-8";
			response.Headers["x-ms-version"] = "2021-06-08";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Close();
		}
	}
}
