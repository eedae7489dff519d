/*
 * Mutable record for one item seen during quality checking; Id is fixed at construction, while the
 * nullable fields stay null until a stage sets them.
 */
namespace Relativity.TransferApi.Core.QualityCheck
{
	sealed class QualityCheckRecord
	{
		public QualityCheckRecord(string id)
		{
			Id = id;
		}

		public string Id { get; }
		public string AbsolutePath { get; set; }
		public long? Size { get; set; }
		public bool? IsFile { get; set; }
		public string Checksum { get; set; }
		public QcItemStatus Status { get; set; }
		public string Error { get; set; }
	}
}
