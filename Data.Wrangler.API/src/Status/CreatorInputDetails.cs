/*
 * Counters of folders and messages written for one input, plus a completion flag.
 */
namespace Data.Wrangler.API.Status
{
	public class CreatorInputDetails
	{

		public int FoldersWritten { get; set; }


		public bool InputFileCompleted { get; set; }


		public int MessagesWritten { get; set; }
	}
}
