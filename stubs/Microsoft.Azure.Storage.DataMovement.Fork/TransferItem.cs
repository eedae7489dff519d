// Stand-in for Microsoft.Azure.Storage.DataMovement.Dto.TransferItem of the vendor's modified DataMovement library:
// one entry of an item-list upload, a local source path and a destination path relative to the destination directory.
namespace Microsoft.Azure.Storage.DataMovement.Dto
{
	public sealed class TransferItem
	{
		public TransferItem(string source, string destination)
		{
			Source = source;
			Destination = destination;
		}

		public string Source { get; }

		public string Destination { get; }
	}
}
