/*
 * One named progress entry. Total is nullable and may be absent, while Processed and Errored
 * always hold integers.
 */
namespace Relativity.Import.V1.Models
{
	public class ProgressElement
	{
		public ProgressElement(string name, int? total, int processed, int errored)
		{
			Name = name;
			Total = total;
			Processed = processed;
			Errored = errored;
		}

		public string Name { get; set; }
		public int? Total { get; set; }
		public int Processed { get; set; }
		public int Errored { get; set; }
	}
}
