/*
 * Collects per-filetype file counts, sizes and date ranges into one summary; totals are summed on
 * each read, while the overall date range widens as each filetype entry is passed to
 * AddFiletypeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API
{
	internal class SourceSelectionFiletypeData
	{
		public SourceSelectionFiletypeData()
		{
			// These sentinel bounds mean no date is known, and AddFiletypeData skips them.
			MinDate = DateTime.MinValue;
			MaxDate = DateTime.MaxValue;
		}

		public int FileCount { get; set; }

		public DateTime MaxDate { get; set; }

		public DateTime MinDate { get; set; }

		public long TotalSize { get; set; }
	}

	internal class SourceSelectionSummaryData
	{
		public SourceSelectionSummaryData()
		{
			FiletypeData = new Dictionary<Filetype, SourceSelectionFiletypeData>();
			// Inverted bounds let the first real date replace each one.
			MinDate = DateTime.MaxValue;
			MaxDate = DateTime.MinValue;
		}

		public IDictionary<Filetype, SourceSelectionFiletypeData> FiletypeData { get; }

		public DateTime MaxDate { get; private set; }

		public DateTime MinDate { get; private set; }

		public int TotalFileCount
		{
			get
			{
				return FiletypeData.Values.Sum(p => p.FileCount);
			}
		}

		public long TotalFileSize
		{
			get
			{
				return FiletypeData.Values.Sum(p => p.TotalSize);
			}
		}

		public void AddFiletypeData(Filetype filetype, SourceSelectionFiletypeData filetypeData)
		{
			// Adding a filetype twice throws here, leaving the date range unchanged.
			FiletypeData.Add(filetype, filetypeData);
			if (filetypeData.MinDate < MinDate && filetypeData.MinDate != DateTime.MinValue)
			{
				MinDate = filetypeData.MinDate;
			}
			if (filetypeData.MaxDate > MaxDate && filetypeData.MaxDate != DateTime.MaxValue)
			{
				MaxDate = filetypeData.MaxDate;
			}
		}
	}
}
