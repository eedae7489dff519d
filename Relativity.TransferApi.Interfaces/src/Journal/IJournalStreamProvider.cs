namespace Relativity.TransferApi.Interfaces.Journal
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;

	/// <summary>
	/// Represents an interface of a provider of journal streams;
	/// all streams are preconfigured to provide appropriate encoding for stored records.
	/// </summary>
	[SuppressMessage("Performance", "CA1819:Properties should not return arrays", Justification = "All the arrays are read-only.")]
	public interface IJournalStreamProvider
	{
		/// <summary>
		/// Create a new stream for a given correlation identifier.
		/// After environment killed the stream can be recovered with <paramref name="correlationId"/>.
		/// </summary>
		/// <param name="correlationId">Unique identifier of journal.</param>
		/// <returns>
		/// An instance of <see cref="Stream"/> ready for usage, independent from removable drives or any other
		/// network resources.
		/// </returns>
		Stream CreateStream(Guid correlationId);
	}
}
