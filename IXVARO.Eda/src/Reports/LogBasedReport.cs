#region Using directives
using IXVARO.Eda.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
#endregion

namespace IXVARO.Eda.Reports
{
	/// <summary>
	/// Base for reports written as delimited text files, one line per item, in batches of
	/// BATCH_SIZE item IDs.
	/// </summary>
	public abstract class LogBasedReport
	{
		#region Constants and Read-only fields
		protected const int BATCH_SIZE = 1000;
		#endregion

		#region Private fields
		string _logFilePath;
		#endregion

		#region Public properties

		public abstract IEnumerable<int> Items { get; }

		public int ItemsLogged { get; set; }

		protected IEdaCase ParentCase
		{
			get;
			private set;
		}

		protected IEdaCase EdaCase { get; }

		/// <summary>
		/// Holds the value of the Number of Items to be logged.
		/// </summary>
		public int TotalItemsToLog { get; set; }

		/// <summary>
		/// Setting a .csv path switches to comma fields with double quotes, and a .txt path to tab
		/// fields without quotes. Any other extension keeps the earlier separators.
		/// </summary>
		public string LogFilePath
		{
			get
			{
				return _logFilePath;
			}
			set
			{
				if (!String.IsNullOrWhiteSpace(value))
				{
					if (Path.GetExtension(value).ToLower() == ".csv")
					{
						CommaChar = ",";
						QuoteChar = "\"";
					}
					else if (Path.GetExtension(value).ToLower() == ".txt")
					{
						CommaChar = "\t";
						QuoteChar = "";
					}
				}
				_logFilePath = value;
			}
		}

		#endregion

		#region Private properties

		/// <summary>
		/// Holds the value of the comma separator to log
		/// </summary>
		internal string CommaChar { get; private set; }

		/// <summary>
		/// Holds the value of the interval quote that needs to be used before and after comma separator to log
		/// </summary>
		internal string QuoteChar { get; private set; }

		/// <summary>
		/// Text put between two quoted fields, e.g. "," for CSV and a lone tab for text files.
		/// </summary>
		internal string CommaQuote { get { return QuoteChar + CommaChar + QuoteChar; } }

		#endregion

		#region Public methods
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="CurrentCase">EdaCase object</param>
		public LogBasedReport(IEdaCase CurrentCase)
		{
			ParentCase = CurrentCase;
			EdaCase = CurrentCase;
		}

		#region WriteLog Methods
		/// <summary>
		/// Writes the log file
		/// </summary>
		public void WriteLog()
		{
			try
			{
				// Items may be enumerated again for the count and for each batch, so it should
				// give the same sequence each time.
				var itemIDs = Items;
				TotalItemsToLog = itemIDs.Count();

				using (StreamWriter writer = new StreamWriter(LogFilePath))
				{
					writer.AutoFlush = true;

					writer.WriteLine(GetHeader());

					int batchNum = 0;
					while (true)
					{
						// Batch n covers items n*1000 to n*1000+999; the loop stops at the first
						// empty batch.
						var itemIDsBatch = itemIDs.Skip(batchNum * BATCH_SIZE).Take(BATCH_SIZE);

						if (itemIDsBatch.Count() == 0)
						{
							break;
						}

						foreach (var line in GetLines(itemIDsBatch))
						{
							writer.WriteLine(line);
						}

						this.ItemsLogged += itemIDsBatch.Count();

						batchNum++;
					}

				}
			}
			catch (Exception ex)
			{
				// Errors are kept, not rethrown; callers have to check LastException after
				// WriteLog returns.
				this.LastException = ex;
			}
		}
		#endregion

		#region Exception handling
		public Exception LastException { get; private set; }
		#endregion

		public abstract string GetHeader();
		protected abstract IEnumerable<string> GetLines(IEnumerable<int> itemIDs);
		#endregion
	}

}
