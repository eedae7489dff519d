/*
 * Groups a batch of ingestion records and flattens them into a DataTable with one row per record.
 * The constructor rejects null and copies the sequence into a private list. IngestionRecords hands
 * out that list itself, so changes made through it show up in later ToDataTable calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public class DocSetRecord
    {
        private readonly List<IngestionRecord> _ingestionRecords;

        public DocSetRecord(IEnumerable<IngestionRecord> ingestionRecords)
        {
            if (ingestionRecords == null)
            {
                throw new ArgumentNullException("ingestionRecords");
            }

            _ingestionRecords = ingestionRecords.ToList();
        }

        public List<IngestionRecord> IngestionRecords
        {
            get { return _ingestionRecords; }
        }

        public DataTable ToDataTable()
        {
            var dtable = new DataTable();
            dtable.Columns.Add("docId", typeof (string));
            dtable.Columns.Add("numBytes", typeof (int));
            dtable.Columns.Add("hash", typeof (byte[]));
            dtable.Columns.Add("tCode", typeof (byte[]));
            dtable.Columns.Add("characterCount", typeof (int));
            dtable.Columns.Add("sourceTimeStamp", typeof(DateTime));

            foreach (var rec in _ingestionRecords)
            {
                DataRow row = dtable.NewRow();
                row["docId"] = rec.DocID;
                row["numBytes"] = rec.ByteCount;
                row["hash"] = rec.HashCode;
                // The ushort code is stored as bytes through TCode.UshortCodeToByteCode, next to
                // the code's CharacterCount.
                row["tCode"] = TCode.UshortCodeToByteCode(rec.TCode.Code);
                row["characterCount"] = rec.TCode.CharacterCount;
                // Without a source time stamp the column is left unset, so the row holds DBNull
                // there.
                if (rec.SourceTimeStamp.HasValue)
                {
                    row["sourceTimeStamp"] = rec.SourceTimeStamp.Value;
                }

                dtable.Rows.Add(row);
            }

            return dtable;
        }
    }
}
