namespace Relativity.TransferApi.Azure.Cloud.Adapters.Dto
{
	/// <summary>
	/// Organizes input for cloud transfers
	/// </summary>
	/// <typeparam name="TSource">Source type</typeparam>
	/// <typeparam name="TDestination">Destination type</typeparam>
	internal class CloudInput<TSource, TDestination>
	{
		public CloudInput(TSource source, TDestination destination)
		{
			Source = source;
			Destination = destination;
		}

		public TSource Source { get; }
		public TDestination Destination { get; }
	}

	/// <summary>
	/// Organized input for cloud transfer (including options)
	/// </summary>
	/// <typeparam name="TSource">Source</typeparam>
	/// <typeparam name="TDestination">Destination</typeparam>
	/// <typeparam name="TOptions">Options</typeparam>
	internal class CloudTransferInput<TSource, TDestination, TOptions>
	{
		/// <summary>
		/// Copies Source and Destination out of the input, so later changes to the input object are
		/// not seen.
		/// </summary>
		public CloudTransferInput(CloudInput<TSource, TDestination> input, TOptions options)
		{
			Source = input.Source;
			Destination = input.Destination;
			Options = options;
		}

		public TSource Source { get; }
		public TDestination Destination { get; }
		public TOptions Options { get; }
	}
}
