// Stand-in for the transfer service's REST backend (/transfer-service/api/...), which runs inside
// the review platform and can't be had here. It keeps the registered jobs in memory and answers
// from what it was sent; a cloud upload's copy it does itself, from the blobs at the source address.
namespace TransferService
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;
	using Azure.Storage.Blobs;
	using Azure.Storage.Blobs.Models;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>One registered transfer job.</summary>
	public sealed class RegisteredJob
	{
		public Guid TransferJobId { get; set; }

		public int WorkspaceId { get; set; }

		public string DestinationFullPath { get; set; }

		public string SourceFullPath { get; set; }

		public string TransferType { get; set; }

		public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

		/// <summary>Gets or sets the status name ("New" until a completion report arrives).</summary>
		public string Status { get; set; } = "New";

		public long FilesTransferred { get; set; }

		public long BytesTransferred { get; set; }
	}

	/// <summary>
	/// The listener. Requests must carry a bearer token (any non-empty one, or the one set in
	/// <see cref="RequiredToken"/>), else the answer is 401.
	/// </summary>
	public sealed class TransferServiceHost : LoopbackListener
	{
		private const string _PREFIX = "/transfer-service/api/";

		/// <param name="port">The port on 127.0.0.1.</param>
		/// <param name="storageUrl">The storage container address handed out with tokens (e.g. an Azurite container).</param>
		/// <param name="sasToken">The SAS query handed out with the storage address.</param>
		/// <param name="openTelemetryUri">The telemetry endpoint handed out with the configuration.</param>
		public TransferServiceHost(int port, string storageUrl, string sasToken, string openTelemetryUri)
		{
			this.BaseAddress = new Uri($"http://127.0.0.1:{port}/");
			this.StorageUrl = storageUrl;
			this.SasToken = sasToken ?? string.Empty;
			this.OpenTelemetryUri = openTelemetryUri;
			this._listener.Prefixes.Add(this.BaseAddress.ToString());
		}

		public Uri BaseAddress { get; }

		public string StorageUrl { get; }

		public string SasToken { get; }

		public string OpenTelemetryUri { get; }

		/// <summary>Gets the identifier of this service instance, handed out with the configuration.</summary>
		public Guid InstanceIdentifier { get; } = Guid.NewGuid();

		/// <summary>Gets or sets the one bearer token accepted; null accepts any non-empty token.</summary>
		public string RequiredToken { get; set; }

		public ConcurrentDictionary<Guid, RegisteredJob> Jobs { get; } = new ConcurrentDictionary<Guid, RegisteredJob>();

		/// <summary>Gets the requests received, as "METHOD path".</summary>
		public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

		/// <summary>Finds a free port on 127.0.0.1.</summary>
		public static int FreePort()
		{
			var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public TransferServiceHost Start()
		{
			this.StartListening();
			return this;
		}

		protected override Task HandleAsync(HttpListenerContext context)
		{
			this.Handle(context);
			return Task.CompletedTask;
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				string path = request.Url.AbsolutePath;
				this.Requests.Enqueue($"{request.HttpMethod} {path}");
				string body;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}

				string auth = request.Headers["Authorization"] ?? string.Empty;
				string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : string.Empty;
				if (token.Length == 0 || (this.RequiredToken != null && token != this.RequiredToken))
				{
					Write(response, 401, "application/json", new JObject { ["title"] = "Invalid or missing credentials." });
					return;
				}

				if (!path.StartsWith(_PREFIX, StringComparison.OrdinalIgnoreCase))
				{
					Write(response, 404, "text/plain", "Unknown endpoint.");
					return;
				}

				string route = path.Substring(_PREFIX.Length).TrimEnd('/');
				JObject json = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
				this.Route(request.HttpMethod, route, json, response);
			}
			catch (Exception ex)
			{
				Write(response, 500, "text/plain", ex.Message);
			}
		}

		private void Route(string method, string route, JObject json, HttpListenerResponse response)
		{
			string lower = route.ToLowerInvariant();
			if (method == "POST" && lower == "v1/transfer/createtransfer")
			{
				this.Register(json, (string)json["destinationFullPath"], null, "Local");
				Write(response, 200, "application/json", new JObject());
			}
			else if (method == "POST" && lower == "v1/transfer/createthroughputchecktransfer")
			{
				this.Register(json, (string)json["destinationFullPath"], null, "Local");
				Write(response, 200, "application/json", new JObject());
			}
			else if (method == "POST" && lower == "v2/transfer/jobs")
			{
				RegisteredJob job = this.Register(json, (string)json["destinationPath"], (string)json["sourcePath"], (string)json["transferType"] ?? "Local");
				if (job.TransferType == "Cloud")
				{
					this.CopyFromCloud(job);
				}

				Write(response, 200, "application/json", new JObject());
			}
			else if (method == "POST" && lower == "v1/transfer/gettoken")
			{
				if (!this.TryGetJob(json, response, out var job))
				{
					return;
				}

				string sas = this.SasToken.StartsWith("?") ? this.SasToken : "?" + this.SasToken;
				Write(response, 200, "application/json", new JObject { ["sasUrl"] = this.StorageUrl.TrimEnd('/') + StoragePath(job) + sas });
			}
			else if (method == "POST" && lower == "v1/transfer/getjob")
			{
				if (this.TryGetJob(json, response, out var job))
				{
					Write(response, 200, "application/json", Details(job));
				}
			}
			else if (method == "GET" && lower.StartsWith("v2/transfer/jobs/"))
			{
				if (!Guid.TryParse(route.Substring("v2/transfer/jobs/".Length), out Guid id) || !this.Jobs.TryGetValue(id, out var job))
				{
					Write(response, 404, "application/json", new JObject { ["title"] = "Transfer job not found." });
					return;
				}

				JObject details = Details(job);
				details["sourceFullPath"] = job.SourceFullPath;
				Write(response, 200, "application/json", details);
			}
			else if (method == "POST" && lower == "v1/transfer/getconfiguration")
			{
				Write(response, 200, "application/json", new JObject
				{
					["openTelemetryUri"] = this.OpenTelemetryUri,
					["openTelemetryAuthorizationToken"] = "stand-in",
					["authorizationSchema"] = "Bearer",
					["instanceIdentifier"] = this.InstanceIdentifier.ToString(),
				});
			}
			else if (method == "POST" && lower == "v1/transfer/reporttransfercompleted")
			{
				if (this.TryGetJob(json, response, out var job))
				{
					job.FilesTransferred = (long?)json["filesTransferred"] ?? 0;
					job.BytesTransferred = (long?)json["bytesTransferred"] ?? 0;
					job.Status = (string)json["transferStatus"] ?? "Completed";
					Write(response, 200, "application/json", new JObject());
				}
			}
			else
			{
				Write(response, 404, "text/plain", "Unknown endpoint.");
			}
		}

		private RegisteredJob Register(JObject json, string destination, string source, string transferType)
		{
			Guid id = (Guid)json["transferJobID"];
			var tags = json["tags"] is JObject t ? t.Properties().ToDictionary(p => p.Name, p => (string)p.Value) : new Dictionary<string, string>();
			return this.Jobs[id] = new RegisteredJob
			{
				TransferJobId = id,
				WorkspaceId = (int?)json["workspaceID"] ?? -1,
				DestinationFullPath = destination,
				SourceFullPath = source,
				TransferType = transferType,
				Tags = tags,
			};
		}

		/// <summary>
		/// A cloud upload's work, done before the registration is answered: copies the blobs below the
		/// source address (a container address and folder, a SAS in its query) into the job's
		/// fileshare path in the storage, and records the counts and the end.
		/// </summary>
		private void CopyFromCloud(RegisteredJob job)
		{
			var source = new BlobUriBuilder(new Uri(job.SourceFullPath));
			string prefix = string.IsNullOrEmpty(source.BlobName) ? string.Empty : source.BlobName.TrimEnd('/') + "/";
			source.BlobName = null;
			var from = new BlobContainerClient(source.ToUri());
			var to = new BlobContainerClient(new Uri(this.StorageUrl.TrimEnd('/') + (this.SasToken.StartsWith("?") ? this.SasToken : "?" + this.SasToken)));
			string destination = Uri.UnescapeDataString(StoragePath(job)).TrimStart('/');
			foreach (BlobItem blob in from.GetBlobs(BlobTraits.None, BlobStates.None, prefix, default))
			{
				to.GetBlobClient(destination + "/" + blob.Name.Substring(prefix.Length)).Upload(from.GetBlobClient(blob.Name).DownloadContent().Value.Content, true);
				job.FilesTransferred++;
				job.BytesTransferred += blob.Properties.ContentLength ?? 0;
			}

			job.Status = "Completed";
		}

		private bool TryGetJob(JObject json, HttpListenerResponse response, out RegisteredJob job)
		{
			job = null;
			if (json["transferJobID"] == null || !Guid.TryParse((string)json["transferJobID"], out Guid id) || !this.Jobs.TryGetValue(id, out job))
			{
				Write(response, 404, "application/json", new JObject { ["title"] = "Transfer job not found." });
				return false;
			}

			return true;
		}

		/// <summary>
		/// The job's fileshare path (\\server\share\dir, its destination or else its source) kept
		/// below the container as /server/share/dir; none gives the container itself.
		/// </summary>
		private static string StoragePath(RegisteredJob job)
		{
			string path = IsFileshare(job.DestinationFullPath) ? job.DestinationFullPath : IsFileshare(job.SourceFullPath) ? job.SourceFullPath : null;
			if (path == null)
			{
				return string.Empty;
			}

			return string.Concat(path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Select(segment => "/" + Uri.EscapeDataString(segment)));
		}

		private static bool IsFileshare(string path) => path != null && path.StartsWith(@"\\", StringComparison.Ordinal);

		private static JObject Details(RegisteredJob job) => new JObject
		{
			["transferJobId"] = job.TransferJobId,
			["destinationFullPath"] = job.DestinationFullPath,
			["status"] = job.Status,
			["transferStatus"] = job.Status,
			["tags"] = JObject.FromObject(job.Tags),
			["transferStatistics"] = new JObject { ["successfulFiles"] = job.FilesTransferred, ["successfulBytes"] = job.BytesTransferred },
			["enumerationStatistics"] = new JObject { ["totalFiles"] = job.FilesTransferred, ["totalSize"] = job.BytesTransferred },
		};

		private static void Write(HttpListenerResponse response, int status, string contentType, object content)
		{
			string text = content is JToken token ? token.ToString(Formatting.None) : content.ToString();
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.OutputStream.Close();
		}
	}
}
