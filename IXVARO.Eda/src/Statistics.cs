/*
 * Gathers case-wide processing counters from the Sources table and exposes them as
 * change-notifying properties for data binding. The constructor builds two reusable SQL commands.
 * Refresh runs the aggregate query once and copies the 22 columns of its single row into the
 * properties by position. It then derives the two ratio properties and records a checksum of the
 * Sources table. IsRefreshRequired compares a fresh checksum against that recorded one, so callers
 * can skip the heavier aggregate query when nothing has changed. A pending flag latches any
 * detected change until the next successful Refresh.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;
using Microsoft.Data.SqlClient;

namespace IXVARO.Eda
{
    public class Statistics : DataManagerBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Bytes per megabyte (1,048,576). Refresh divides byte totals by this using integer
        /// division, so 3,000,000 bytes becomes 2 and anything under 1 MB becomes 0.
        /// </summary>
        private readonly long Megabyte = (1 << 20); //1MB

        /// <summary>
        /// Checksum text recorded at the end of the last successful Refresh; IsRefreshRequired
        /// compares the current table checksum against it.
        /// </summary>
        private string _refreshCheckSum = "";

        /// <summary>
        /// Latch set by IsRefreshRequired when the checksum differs; only a successful Refresh
        /// clears it, so repeated checks keep answering true without querying again.
        /// </summary>
        private bool _isRefreshPending = false;

        /// <summary>
        /// Both commands are created once in PrepareCommands and reused on every call; no
        /// connection is assigned here, so running them is left to the inherited FillTable and
        /// ExecuteScalar.
        /// </summary>
        private SqlCommand _statsCommand;
        private SqlCommand _checksumCommand;

        #region properties

        #region counters

        /// <summary>
        /// Backing fields for the counters; every setter below returns early on an equal value, so
        /// PropertyChanged fires only when a refresh actually changes a number.
        /// </summary>
        private int _sourceCount;
        private DateTime _lastRefreshed;
        private int _total;
        private int _analyzed;
        private int _yield;
        private long _yieldSize;
        private int _exceptions;
        private long _size;
        private int _duplicates;
        private int _nist;
        private int _customFileHash;
        private int _failures;
        private int _errors;
        private double _percentComplete;
        private double _yieldGrowthPercent;
        private int _emails;
        private int _emailAttachments;
        private int _mailstores;
        private int _archives;
        private int _archiveFiles;
        private int _forensicImages;
        private int _forensicImageAttachments;
        private int _inventoried;
        private long _inventorySize;
        private int _eDocs;

        /// <summary>
        /// Filled from column 18, which is the row count of the Sources table rather than a sum.
        /// </summary>
        public int SourceCount
        {
            get { return _sourceCount; }
            set
            {
                if (value == _sourceCount) return;
                _sourceCount = value;

                RaisePropertyChanged();
            }

        }
        public DateTime LastRefreshed
        {
            get { return _lastRefreshed; }
            set
            {
                if (value == _lastRefreshed) return;
                _lastRefreshed = value;

                RaisePropertyChanged();
            }

        }
        /// <summary>
        /// Starts true, turns false when Refresh throws, and returns to true after the next
        /// successful Refresh.
        /// </summary>
        private bool _appearsValid = true;

        public bool AppearsValid
        {
            get { return _appearsValid; }
            set
            {
                if (value == _appearsValid) return;
                _appearsValid = value;

                RaisePropertyChanged();
            }

        }
        public int Total
        {
            get { return _total; }
            set
            {
                if (value == _total) return;
                _total = value;

                RaisePropertyChanged();
            }

        }
        public int Analyzed
        {
            get { return _analyzed; }
            set
            {
                if (value == _analyzed) return;
                _analyzed = value;

                RaisePropertyChanged();
            }

        }
        public int Yield
        {
            get { return _yield; }
            set
            {
                if (value == _yield) return;
                _yield = value;

                RaisePropertyChanged();
            }

        }
        /// <summary>
        /// After Refresh this holds whole megabytes, not bytes, as do Size and InventorySize.
        /// </summary>
        public long YieldSize
        {
            get { return _yieldSize; }
            set
            {
                if (value == _yieldSize) return;
                _yieldSize = value;

                RaisePropertyChanged();
            }

        }
        public int Exceptions
        {
            get { return _exceptions; }
            set
            {
                if (value == _exceptions) return;
                _exceptions = value;

                RaisePropertyChanged();
            }

        }
        public long Size
        {
            get { return _size; }
            set
            {
                if (value == _size) return;
                _size = value;

                RaisePropertyChanged();
            }

        }
        public int Duplicates
        {
            get { return _duplicates; }
            set
            {
                if (value == _duplicates) return;
                _duplicates = value;

                RaisePropertyChanged();
            }

        }
        public int Nist
        {
            get { return _nist; }
            set
            {
                if (value == _nist) return;
                _nist = value;

                RaisePropertyChanged();
            }

        }
        public int CustomFileHash
        {
            get { return _customFileHash; }
            set
            {
                if (value == _customFileHash) return;
                _customFileHash = value;

                RaisePropertyChanged();
            }

        }
        public int Failures
        {
            get { return _failures; }
            set
            {
                if (value == _failures) return;
                _failures = value;

                RaisePropertyChanged();
            }

        }
        public int Errors
        {
            get { return _errors; }
            set
            {
                if (value == _errors) return;
                _errors = value;

                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Stored as a fraction rather than 0 to 100: with Analyzed 40, Failures 10 and Inventoried
        /// 200, Refresh sets 0.25.
        /// </summary>
        public double PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                if (value == _percentComplete) return;
                _percentComplete = value;

                RaisePropertyChanged();
            }
        }
        public double YieldGrowthPercent
        {
            get { return _yieldGrowthPercent; }
            set
            {
                if (value == _yieldGrowthPercent) return;
                _yieldGrowthPercent = value;

                RaisePropertyChanged();
            }
        }
        public int Emails
        {
            get { return _emails; }
            set
            {
                if (value == _emails) return;
                _emails = value;

                RaisePropertyChanged();
            }
        }
        public int EmailAttachments
        {
            get { return _emailAttachments; }
            set
            {
                if (value == _emailAttachments) return;
                _emailAttachments = value;

                RaisePropertyChanged();
            }
        }
        public int MailStores
        {
            get { return _mailstores; }
            set
            {
                if (value == _mailstores) return;
                _mailstores = value;

                RaisePropertyChanged();
            }
        }
        public int Archives
        {
            get { return _archives; }
            set
            {
                if (value == _archives) return;
                _archives = value;

                RaisePropertyChanged();
            }
        }
        public int ArchiveFiles
        {
            get { return _archiveFiles; }
            set
            {
                if (value == _archiveFiles) return;
                _archiveFiles = value;

                RaisePropertyChanged();
            }
        }

        public int ForensicImages
        {
            get { return _forensicImages; }
            set
            {
                if (value == _forensicImages) return;
                _forensicImages = value;

                RaisePropertyChanged();
            }
        }
        public int ForensicImageAttachments
        {
            get { return _forensicImageAttachments; }
            set
            {
                if (value == _forensicImageAttachments) return;
                _forensicImageAttachments = value;

                RaisePropertyChanged();
            }
        }

        public int Inventoried
        {
            get { return _inventoried; }
            set
            {
                if (value == _inventoried) return;
                _inventoried = value;

                RaisePropertyChanged();
            }
        }
        public long InventorySize
        {
            get { return _inventorySize; }
            set
            {
                if (value == _inventorySize) return;
                _inventorySize = value;

                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Computed in SQL as Total minus all container and mail counts, so it can come back
        /// negative.
        /// </summary>
        public int EDocs
        {
            get { return _eDocs; }
            set
            {
                // The equality check runs before clamping, so a negative input compares against
                // the unclamped value.
                if (value == _eDocs) return;

                //value will be negative on a bad DB
                if (value < 0)
                {
                    value = 0;
                }

                _eDocs = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new DataSet on every read, holding a snapshot of the eight file-category
        /// counters in a fixed row order. The Count column is long while the counters are int. No
        /// setter in this class raises a change notification for this property, so bindings must
        /// re-read it themselves.
        /// </summary>
        public DataSet AllFileTypeFields
        {
            get
            {
                var data = new DataSet();
                var fields = new DataTable("FileTypeFields");
                fields.Columns.Add("Name", typeof(string));
                fields.Columns.Add("Count", typeof(long));
                fields.Rows.Add("E-Docs", this.EDocs);
                fields.Rows.Add("Archives", this.Archives);
                fields.Rows.Add("Archive Att.", this.ArchiveFiles);
                fields.Rows.Add("Mail Stores", this.MailStores);
                fields.Rows.Add("E-Mails", this.Emails);
                fields.Rows.Add("E-Mail Att.", this.EmailAttachments);
                fields.Rows.Add("Forensic Images", this.ForensicImages);
                fields.Rows.Add("Forensic Image Att.", this.ForensicImageAttachments);
                data.Tables.Add(fields);
                return data;
            }
        }

        #endregion counters
        #endregion properties

        /// <summary>
        /// PrepareCommands runs here so both commands exist before IsRefreshRequired or Refresh can
        /// be called.
        /// </summary>
        public Statistics(IEdaCase edaCase)
            : base(edaCase)
        {
            PrepareCommands();
        }

        /// <summary>
        /// Determine if a refresh is necessary to conserve resources and time
        /// </summary>
        /// <returns></returns>
        public bool IsRefreshRequired()
        {
            // A change already seen stays pending, so no checksum query is issued until Refresh
            // clears the flag.
            if (_isRefreshPending)
            {
                return _isRefreshPending;
            }

            var chksum = GetStatisticsChecksum();
            // Any textual difference counts as a change, including the "<ERROR>" marker that
            // GetStatisticsChecksum returns when no result comes back.
            _isRefreshPending = (chksum != _refreshCheckSum);
            return _isRefreshPending;
        }

        /// <summary>
        /// Refresh the statistics information
        /// </summary>
        public void Refresh()
        {
            // The indexes passed to Field below are positions in the final SELECT list of
            // _statsCommand, not the DECLARE order. Reordering either side silently misassigns
            // counters. Field<int?> also requires the column to really be an int, or the cast
            // throws.
            try
            {
                //use the results table to bulk down critical information in a single call.
                var data = FillTable(_statsCommand).Rows[0];

                #region process results

                //these values are off because there are inherent duplicates from extracted items.
                Inventoried = data.Field<int?>(0) ?? 0;
                // SUM over an empty Sources table yields NULL; the ?? 0 turns that into zero
                // before the megabyte division.
                InventorySize = (data.Field<long?>(1) ?? 0) / Megabyte;

                Analyzed = data.Field<int?>(2) ?? 0;
                Yield = data.Field<int?>(3) ?? 0;
                YieldSize = (data.Field<long?>(4) ?? 0) / Megabyte;
                // Total and Size are sums already computed in SQL as Inventoried plus Yield and
                // InventorySize plus YieldSize. If either operand is NULL, the result is NULL and
                // becomes 0 here.
                Total = data.Field<int?>(5) ?? 0;
                Size = (data.Field<long?>(6) ?? 0) / Megabyte;

                Exceptions = data.Field<int?>(7) ?? 0;
                Failures = data.Field<int?>(8) ?? 0;
                Errors = data.Field<int?>(9) ?? 0;
                Duplicates = data.Field<int?>(10) ?? 0;
                Nist = data.Field<int?>(11) ?? 0;


                Emails = data.Field<int?>(12) ?? 0;
                EmailAttachments = data.Field<int?>(13) ?? 0;


                Archives = data.Field<int?>(14) ?? 0;
                ArchiveFiles = data.Field<int?>(15) ?? 0;
                MailStores = data.Field<int?>(16) ?? 0;
                // Passes through the EDocs setter, which clamps a negative SQL result to 0.
                EDocs = data.Field<int?>(17) ?? 0;
                // Column 18 is the Sources count and column 19 is CustomFileHash, matching the
                // tail of the SELECT list.
                SourceCount = data.Field<int?>(18) ?? 0;
                CustomFileHash = data.Field<int?>(19) ?? 0;

                ForensicImages = data.Field<int?>(20) ?? 0;
                ForensicImageAttachments = data.Field<int?>(21) ?? 0;


                // Guards the division; an empty or all-NULL table gives Inventoried 0, and
                // PercentComplete is then forced to 0.
                if (Inventoried > 0)
                {
                    // The cast to double keeps the division fractional; without it, integer
                    // division would give 0 for anything under 100 percent.
                    PercentComplete = (((double)Analyzed + Failures) / Inventoried);
                }
                else
                {
                    PercentComplete = 0;
                }

                // Both operands are already truncated megabytes, so sizes under 1 MB produce 0
                // here. For example, YieldSize 50 and InventorySize 200 give 0.25.
                if (InventorySize > 0 && YieldSize > 0)
                {
                    YieldGrowthPercent = (YieldSize / (double)InventorySize);
                }
                else
                {
                    YieldGrowthPercent = 0;
                }
                #endregion process results

                // Local time of the last successful refresh.
                LastRefreshed = DateTime.Now;
                AppearsValid = true;
                _isRefreshPending = false;
                // The checksum is recorded only after every property is set, so a refresh that
                // throws keeps the old checksum and the pending flag.
                _refreshCheckSum = GetStatisticsChecksum();

            }
            catch (Exception)
            {
                // Properties assigned before the failure keep their new values. The flag and
                // checksum are untouched, and the original exception is rethrown with its stack
                // intact.
                this.AppearsValid = false;
                throw;
            }
        }

        /// <summary>
        /// Returns the scalar's text; a null result maps to the fixed "&lt;ERROR&gt;" marker
        /// instead of throwing.
        /// </summary>
        private string GetStatisticsChecksum()
        {
            var result = ExecuteScalar(_checksumCommand);
            if (result != null)
            {
                return result.ToString();
            }
            else
            {
                return "<ERROR>";
            }
        }

        private void PrepareCommands()
        {
            // One batch aggregates every Sources row into variables and derives Total, Size and
            // EDocs from values assigned earlier in the same SELECT. It counts sources in a
            // separate statement and returns a single row of 22 columns. For example, Total 1000
            // minus Emails 300, EmailAttachments 200, Archives 10, ArchiveFiles 150 and MailStores
            // 5 gives EDocs 335.
            _statsCommand = new SqlCommand()
            {
                CommandType = System.Data.CommandType.Text,
                CommandText = " DECLARE @Total INT\r\n" +
                              "            DECLARE @Inventoried INT\r\n" +
                              "            DECLARE @InventorySize BIGINT\r\n" +
                              "            DECLARE @Analyzed INT\r\n" +
                              "            DECLARE @Exceptions INT\r\n" +
                              "            DECLARE @Failures INT\r\n" +
                              "            DECLARE @Errors INT\r\n" +
                              "            DECLARE @Yield INT\r\n" +
                              "            DECLARE @YieldSize BIGINT\r\n" +
                              "            DECLARE @Duplicates INT\r\n" +
                              "            DECLARE @Nist INT\r\n" +
                              "            DECLARE @CustomFileHash INT\r\n" +
                              "            DECLARE @Size BIGINT\r\n" +
                              "            DECLARE @Emails INT\r\n" +
                              "            DECLARE @EmailAttachments INT\r\n" +
                              "            DECLARE @Archives INT\r\n" +
                              "            DECLARE @ArchiveFiles INT\r\n" +
                              "            DECLARE @ForensicImages INT\r\n" +
                              "            DECLARE @ForensicImageAttachments INT\r\n" +
                              "            DECLARE @MailStores INT\r\n" +
                              "            DECLARE @Sources INT\r\n" +
                              "            DECLARE @EDocs INT\r\n" +
                              "            \r\n" +
                              "            SELECT \r\n" +
                              "               @Inventoried = SUM([Inventoried]),\r\n" +
                              "               @InventorySize = SUM([InventorySize]),   \r\n" +
                              "               @Analyzed= SUM([Analyzed]),   \r\n" +
                              "               @Yield = SUM([AnalysisYield]),\r\n" +
                              "               @YieldSize = SUM([AnalysisYieldSize]),\r\n" +
                              "               @Total = @Inventoried + @Yield,\r\n" +
                              "               @Size = @InventorySize + @YieldSize,\r\n" +
                              "               @Exceptions = SUM([Exceptions]),\r\n" +
                              "               @Failures = SUM([Failures]),\r\n" +
                              "               @Errors = SUM([Errors]),\r\n" +
                              "               @Duplicates = SUM([Duplicates]),\r\n" +
                              "               @Nist = SUM([Nisted]),\r\n" +
                              "               @CustomFileHash = SUM([CustomFileHashes]),\r\n" +
                              "               @Emails = SUM([Emails]),\r\n" +
                              "               @EmailAttachments = Sum([EmailAttachments]),\r\n" +
                              "               @Archives = SUM([Archives]),\r\n" +
                              "               @ArchiveFiles = SUM([ArchiveFiles]),\r\n" +
                              "               @ForensicImages = SUM([ForensicImages]),\r\n" +
                              "               @ForensicImageAttachments = SUM([ForensicImageAttachments]),\r\n" +
                              "               @Mailstores = SUM([Mailstores]),\r\n" +
                              "               @EDocs = @Total - (@Emails + @EmailAttachments + @Archives + @ArchiveFiles + @MailStores + @ForensicImages + @ForensicImageAttachments)\r\n" +
                              "            FROM [dbo].[Sources];\r\n" +
                              "\r\n" +
                              "            SET @Sources = (SELECT COUNT(0) FROM [dbo].[Sources]);\r\n" +
                              "            \r\n" +
                              "            SELECT \r\n" +
                              "            @Inventoried AS [Inventoried],\r\n" +
                              "            @InventorySize AS [InventorySize],\r\n" +
                              "            @Analyzed AS [Analyzed],\r\n" +
                              "            @Yield AS [Yield],\r\n" +
                              "            @YieldSize AS [YieldSize],\r\n" +
                              "            @Total AS [Total],\r\n" +
                              "            @Size AS [Size],\r\n" +
                              "            @Exceptions AS [Exceptions],\r\n" +
                              "            @Failures AS [Failures],\r\n" +
                              "            @Errors AS [Errors],\r\n" +
                              "            @Duplicates AS [Duplicates],\r\n" +
                              "            @Nist AS [Nist],\r\n" +
                              "            @Emails AS [Emails],\r\n" +
                              "            @EmailAttachments AS [EmailAttachments],\r\n" +
                              "            @Archives AS [Archives],\r\n" +
                              "            @ArchiveFiles AS [ArchiveFiles],\r\n" +
                              "            @MailStores AS [MailStores],\r\n" +
                              "            @EDocs AS [EDocs],\r\n" +
                              "            @Sources AS [Sources],\r\n" +
                              "            @CustomFileHash AS [CustomFileHash],\r\n" +
                              "            @ForensicImages AS [ForensicImages],\r\n" +
                              "            @ForensicImageAttachments AS [ForensicImageAttachments]"
            };

            // Reduces the whole Sources table to one number by averaging each row's
            // BINARY_CHECKSUM as a float, so most edits to any row change the result. NOLOCK reads
            // without taking shared locks and may see uncommitted rows.
            _checksumCommand = new SqlCommand()
            {
                CommandType = System.Data.CommandType.Text,
                CommandText = "SELECT AVG(CAST(BINARY_CHECKSUM(*) AS FLOAT)) AS CHKSUMVALUE FROM [dbo].[Sources] WITH (NOLOCK);"
            };

        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when nothing is subscribed; handlers run
            // synchronously on the thread that set the property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged implementation
    }
}
