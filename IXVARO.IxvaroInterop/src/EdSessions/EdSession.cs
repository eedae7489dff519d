/*
 * Mutable record of one session's counters, size and status. The id is fixed at construction and
 * the title must not be null.
 */
using System;

namespace IXVARO.IxvaroInterop.EdSessions
{
	public class EdSession
	{
		public int Errors { get; set; }

		public int Id { get; }

		public int ItemCount { get; set; }

		public int ItemTotal { get; set; }

		public int RecordsWritten { get; set; }

		public long Size { get; set; }

		public EdSessionStatus Status { get; set; }

		/// <summary>
		/// Integer view of Status. The setter casts any int to the enum without checking it, so the
		/// number is stored as given.
		/// </summary>
		public int StatusCode
		{
			get
			{
				return (int)Status;
			}
			set
			{
				Status = (EdSessionStatus)value;
			}
		}

		public string Title { get; set; }

		/// <summary>
		/// Counters, size and Status are left at zero.
		/// </summary>
		public EdSession(int id, string title)
		{
			if (title == null)
			{
				throw new ArgumentNullException("title");
			}
			Id = id;
			Title = title;
		}

		public EdSession(int id, string title, int itemTotal, int itemCount, int recordsWritten, int errors, long size, int statusCode)
		{
			Id = id;
			Title = title ?? throw new ArgumentNullException("title");
			ItemTotal = itemTotal;
			ItemCount = itemCount;
			RecordsWritten = recordsWritten;
			Errors = errors;
			Size = size;
			// This goes through the StatusCode setter, so the raw code is cast to EdSessionStatus
			// unchecked.
			StatusCode = statusCode;
		}
	}
}
