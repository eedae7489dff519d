// Base of the stand-in services: an HttpListener on http://127.0.0.1:{port}/ that hands each
// request to the derived service until disposed.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInServices
{
	public abstract class LocalListener : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();

		protected LocalListener(int port)
		{
			// Port 0 asks for any free port.
			Port = port == 0 ? FreePort() : port;
			BaseAddress = "http://127.0.0.1:" + Port + "/";
			_listener.Prefixes.Add(BaseAddress);
		}

		public int Port { get; }

		public string BaseAddress { get; }

		/// <summary>Lines telling what the service received and answered.</summary>
		public event Action<string> Trace;

		public void Start()
		{
			_listener.Start();
			// Start returns at once; requests are accepted on a pool thread.
			Task.Run(AcceptLoop);
		}

		/// <summary>
		/// The port is free only when probed; it is released before the HttpListener binds it.
		/// </summary>
		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		protected abstract void Handle(HttpListenerRequest request, string body, HttpListenerResponse response);

		protected void Say(string line)
		{
			Trace?.Invoke(line);
		}

		protected static void Answer(HttpListenerResponse response, HttpStatusCode status, string contentType, string text)
		{
			response.StatusCode = (int)status;
			var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			response.ContentType = contentType;
			// The length is set before the body is written; a null text sends an empty body.
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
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
					// GetContextAsync fails once the listener is stopped, and that ends the loop.
					return;
				}

				// Each request runs on its own task, so Handle can run concurrently in derived
				// services.
				var _ = Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				string body;
				// The whole body is read as UTF-8 before Handle, whatever the content type.
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}

				Handle(context.Request, body, context.Response);
			}
			catch (Exception e)
			{
				// Answer can fail if Handle had already started the response; that failure is
				// dropped.
				try
				{
					Answer(context.Response, HttpStatusCode.InternalServerError, "text/plain", e.Message);
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				try
				{
					// Close sends the response; a client that is already gone must not fault the
					// task.
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		public void Dispose()
		{
			// Stop ends AcceptLoop; a second Dispose meets ObjectDisposedException, which is
			// ignored.
			try
			{
				_listener.Stop();
				_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
