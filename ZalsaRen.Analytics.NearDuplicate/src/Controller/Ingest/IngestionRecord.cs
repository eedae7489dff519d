/*
 * Carries one document's ingestion data and converts it into a SqlDataRecord whose columns are
 * described by the static Metadata array. Only the document ID is required, and the other values
 * default to null or -1. ToSqlDataRecord writes the fields by column ordinal, so the order of
 * Metadata and the ordinals used there must stay in step.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.SqlServer.Server;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Ingest
{
    public class IngestionRecord
    {
        #region Consts

        /// <summary>
        /// Column order here defines ordinals 0 to 5 used by ToSqlDataRecord; docId is limited to
        /// 100 characters and hash to 32 bytes.
        /// </summary>
        private static readonly SqlMetaData[] Metadata = new[]
        {
            new SqlMetaData("docId", SqlDbType.NVarChar, 100),
            new SqlMetaData("numBytes", SqlDbType.Int),
            new SqlMetaData("hash", SqlDbType.VarBinary, 32),
            new SqlMetaData("tCode", SqlDbType.VarBinary, SqlMetaData.Max),
            new SqlMetaData("characterCount", SqlDbType.Int),
            new SqlMetaData("SourceTimestamp", SqlDbType.DateTime)
        };

        #endregion

        #region Fields

        private readonly string _docID;
        private readonly string _text;
        private readonly byte[] _hashCode;
        private readonly TCode _tCode;
        private readonly int _byteCount;
        private readonly DateTime? _sourceTimeStamp;

        #endregion

        #region Properties

        public string DocID
        {
            get { return _docID; }
        }

        public string Text
        {
            get { return _text; }
        }

        public byte[] HashCode
        {
            get { return _hashCode; }
        }

        public TCode TCode
        {
            get { return _tCode; }
        }

        public int ByteCount
        {
            get { return _byteCount; }
        }

        public DateTime? SourceTimeStamp
        {
            get { return _sourceTimeStamp; }
        }

        #endregion

        #region Constructors

        public IngestionRecord(string docId, string text = null, byte[] hashCode = null, TCode tCode = null, int byteCount = -1, DateTime? sourceTimeStamp = null)
        {
            if (docId == null)
                throw new ArgumentNullException("docId");

            _docID = docId;
            _text = text;
            _hashCode = hashCode;
            _tCode = tCode;
            _byteCount = byteCount;
            _sourceTimeStamp = sourceTimeStamp;
        }

        #endregion

        #region Public Methods

        public SqlDataRecord ToSqlDataRecord()
        {
            // Write the parameters
            var dataRecord = new SqlDataRecord(Metadata);
            // HashCode and TCode are read without null checks, so both must be set before this
            // call; Text is not written to the record at all.
            dataRecord.SetString(0, DocID);
            // ByteCount is written as it stands, including the -1 default when no count was
            // supplied.
            dataRecord.SetInt32(1, ByteCount);
            dataRecord.SetBytes(2, 0, HashCode, 0, HashCode.Length);

            var tCode = TCode.UshortCodeToByteCode(this.TCode.Code);
            dataRecord.SetBytes(3, 0, tCode, 0, tCode.Length);

            dataRecord.SetInt32(4, this.TCode.CharacterCount);

            // A missing timestamp becomes a database NULL rather than a default date.
            if (SourceTimeStamp.HasValue)
                dataRecord.SetDateTime(5, SourceTimeStamp.Value);
            else
                dataRecord.SetDBNull(5);

            return dataRecord;
        }

        #endregion
    }
}
