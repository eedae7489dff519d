using System;

namespace Relativity.TransferApi.Core.Transfers
{
	/// <summary>
	/// An <see cref="IProgress{T}"/> that runs the handler at once on the reporting thread
	/// (System.Progress posts to the captured context instead, so reports could arrive late or
	/// out of order).
	/// </summary>
	internal sealed class SynchronousProgress<T> : IProgress<T>
	{
		private readonly Action<T> _handler;

		public SynchronousProgress(Action<T> handler)
		{
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
		}

		public void Report(T value)
		{
			_handler(value);
		}
	}
}
