namespace Relativity.TransferApi.Interfaces.Dto
{
	using System.Collections.Generic;

	/// <summary>
    /// Represents a read-only data transfer reference.
    /// </summary>
    public interface IReadOnlyReference : ITransferItemReference
    {
        /// <summary>
        /// Gets the readable user-defined metadata associated with the transfer item.
        /// </summary>
        /// <returns>An <see cref="IReadOnlyDictionary{TKey, TValue}"/> ofr the metadata associated with the transfer item.</returns>
        IReadOnlyDictionary<string, string> CustomProperties { get; }

        /// <summary>
        /// Gets the built-in metadata associated with the transfer item.
        /// </summary>
        /// <returns>An <see cref="IReadOnlyDictionary{TKey, TValue}"/> ofr the metadata associated with the transfer item.</returns>
        IReadOnlyDictionary<string, object> SystemProperties { get; }
    }
}
