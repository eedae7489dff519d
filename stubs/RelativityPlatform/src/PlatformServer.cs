// Stand-in platform server: an HttpListener on http://127.0.0.1:{port}/ answering the platform's
// service calls (POST {any base}/{Service}/{Method} with the arguments as JSON), the bulk import web
// API, the cloud import service (.../import-service/v1/...) and the token endpoint
// (.../identity/connect/token). Calls need a known user (Basic) or an issued token (Bearer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RelativityPlatform
{
	public partial class PlatformServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly Dictionary<string, PlatformUser> _tokens = new Dictionary<string, PlatformUser>();
		private readonly object _lock = new object();
		private int _nextId;

		public PlatformServer(PlatformData data, int port = 0)
		{
			Data = data;
			Port = port == 0 ? FreePort() : port;
			BaseAddress = "http://127.0.0.1:" + Port + "/";
			_listener.Prefixes.Add(BaseAddress);
			_nextId = Math.Max(1000000, AllIds().DefaultIfEmpty(0).Max() + 1);
		}

		public PlatformData Data { get; }

		public int Port { get; }

		public string BaseAddress { get; }

		public void Start()
		{
			_listener.Start();
			Task.Run(AcceptLoop);
		}

		public void Dispose()
		{
			try
			{
				_listener.Stop();
				_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private IEnumerable<int> AllIds()
		{
			foreach (var w in Data.Workspaces)
			{
				yield return w.ArtifactID;
				yield return w.RootFolderID;
				foreach (var x in w.Fields) yield return x.ArtifactID;
				foreach (var x in w.Folders) yield return x.ArtifactID;
				foreach (var x in w.Documents) yield return x.ArtifactID;
				foreach (var x in w.Searches) yield return x.ArtifactID;
			}
		}

		internal int NewId()
		{
			return _nextId++;
		}

		private async Task AcceptLoop()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					return;
				}

				var _ = Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}

				int status;
				string answer;
				try
				{
					lock (_lock)
					{
						answer = Handle(context.Request, body);
					}

					status = 200;
				}
				catch (PlatformException e)
				{
					status = e.Status;
					answer = e.Message;
				}

				var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
				context.Response.StatusCode = status;
				context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e)
			{
				try
				{
					var bytes = Encoding.UTF8.GetBytes(e.Message);
					context.Response.StatusCode = 500;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				try
				{
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		private string Handle(HttpListenerRequest request, string body)
		{
			var path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/');
			if (path.EndsWith("/identity/connect/token", StringComparison.OrdinalIgnoreCase))
			{
				return IssueToken(body);
			}

			// Here a call is served without an X-CSRF-Header header, while Relativity's REST
			// services refuse such a call.
			var user = Authenticate(request.Headers["Authorization"]);
			var importService = path.IndexOf("/import-service/v1/", StringComparison.OrdinalIgnoreCase);
			if (importService >= 0)
			{
				return HandleImportService(request.HttpMethod, path.Substring(importService + "/import-service/v1/".Length), request.Url.Query, body);
			}

			var segments = path.Split('/');
			if (segments.Length < 2)
			{
				throw new PlatformException(404, "No service at " + path);
			}

			var service = segments[segments.Length - 2];
			var method = segments[segments.Length - 1];
			var args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
			return JsonConvert.SerializeObject(Call(user, service, method, args));
		}

		private string IssueToken(string body)
		{
			var form = HttpUtility.ParseQueryString(body);
			var client = Data.OAuthClients.FirstOrDefault(c => c.ClientId == form["client_id"] && c.ClientSecret == form["client_secret"]);
			if (client == null)
			{
				throw new PlatformException(400, "{\"error\":\"invalid_client\"}");
			}

			PlatformUser user = null;
			if (!string.IsNullOrEmpty(form["username"]))
			{
				user = Data.Users.FirstOrDefault(u => string.Equals(u.Name, form["username"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
				if (user == null)
				{
					throw new PlatformException(400, "{\"error\":\"invalid_grant\"}");
				}
			}

			var token = Guid.NewGuid().ToString("N");
			// Tokens in this stub never expire, and the stated 3600 seconds is never checked. The
			// identity server refuses a token once its lifetime has passed.
			_tokens[token] = user ?? new PlatformUser { Name = client.ClientId };
			return JsonConvert.SerializeObject(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
		}

		private PlatformUser Authenticate(string header)
		{
			if (!string.IsNullOrEmpty(header))
			{
				if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				{
					var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
					var colon = pair.IndexOf(':');
					if (colon > 0)
					{
						var name = pair.Substring(0, colon);
						var password = pair.Substring(colon + 1);
						var user = Data.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) && u.Password == password);
						if (user != null)
						{
							return user;
						}
					}
				}
				else if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && _tokens.TryGetValue(header.Substring(7).Trim(), out var tokenUser))
				{
					return tokenUser;
				}
			}

			throw new PlatformException(401, "The user name or password is incorrect, or the token is not valid.");
		}

		internal PlatformWorkspace Workspace(int id)
		{
			return Data.Workspaces.FirstOrDefault(w => w.ArtifactID == id) ?? throw new PlatformException(404, $"Workspace {id} does not exist.");
		}

		/// <summary>Creates (or finds) the folders of a path such as "\a\b" under the given folder.</summary>
		internal int EnsureFolderPath(PlatformWorkspace workspace, int parentId, string folderPath)
		{
			foreach (var name in (folderPath ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var folder = workspace.Folders.FirstOrDefault(f => f.ParentID == parentId && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
				if (folder == null)
				{
					folder = new PlatformFolder { ArtifactID = NewId(), Name = name, ParentID = parentId };
					workspace.Folders.Add(folder);
				}

				parentId = folder.ArtifactID;
			}

			return parentId;
		}
	}

	public class PlatformException : Exception
	{
		public PlatformException(int status, string message) : base(message)
		{
			Status = status;
		}

		public int Status { get; }
	}
}
