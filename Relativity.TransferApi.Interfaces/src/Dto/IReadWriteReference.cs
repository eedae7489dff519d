namespace Relativity.TransferApi.Interfaces.Dto
{
	using System.Collections.Generic;

	/// <summary>
	/// Represents a read/write data transfer reference.
	/// </summary>
	public interface IReadWriteReference : ITransferItemReference
	{
		/// <summary>
		/// Gets the readable and writable user-defined metadata associated with the transfer item.
		/// </summary>
		/// <returns>An <see cref="IDictionary{TKey, TValue}"/> of the metadata associated with the transfer item.</returns>
		IDictionary<string, string> CustomProperties { get; }
	}
}
