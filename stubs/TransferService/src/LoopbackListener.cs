// The HTTP listener loop the two stand-ins (the transfer service and the Data Lake endpoint) share:
// each request is handed to the subclass on the thread pool until the listener stops.
namespace TransferService
{
	using System;
	using System.Net;
	using System.Threading.Tasks;

	public abstract class LoopbackListener : IDisposable
	{
		protected readonly HttpListener _listener = new HttpListener();

		public void Dispose()
		{
			try
			{
				this._listener.Stop();
				this._listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		protected void StartListening()
		{
			this._listener.Start();
			_ = Task.Run(this.LoopAsync);
		}

		protected abstract Task HandleAsync(HttpListenerContext context);

		private async Task LoopAsync()
		{
			while (this._listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await this._listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception) when (!this._listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					return;
				}

				_ = Task.Run(() => this.HandleAsync(context));
			}
		}
	}
}
