using System;
using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Interfaces.Dto
{
	/// <summary>
	/// Represents an item in the transfer queue (file or directory)
	/// </summary>
	public sealed class TransferItem
	{
		/// <summary>
		/// Instantiates a new <see cref="TransferItem"/>.
		/// </summary>
		public TransferItem(INode source, string destination)
		{
			// Both arguments are required; an empty destination string is still accepted.
			source = source ?? throw new ArgumentNullException(nameof(source));
			destination = destination ?? throw new ArgumentNullException(nameof(destination));

			this.Source = source;
			this.Destination = destination;
		}

		/// <summary>
		/// The file node.
		/// </summary>
		public INode Source { get; private set; }

		/// <summary>
		/// The destination.
		/// </summary>
		public string Destination { get; private set; }
	}
}
