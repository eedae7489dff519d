/*
 * Builds SqlDataRecord rows for the table-valued parameters used by the NearDupe repositories,
 * each overload filling a fixed SqlMetaData column layout by ordinal. It also packs and unpacks
 * the similars blob. In that blob each similar fingerprint takes 8 bytes: its Int32 id followed by
 * its Single score, both in BitConverter's machine byte order. BinaryEncode and BinaryDecode must
 * therefore keep the same layout.
 */
using System ;
using System.Collections.Generic ;
using System.Data ;
using System.Data.SqlTypes ;
using System.Linq ;
using ZalsaRen.Analytics.NearDuplicate.Project.Database ;
using ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash ;
using Microsoft.SqlServer.Server ;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories
{
    static class SqlHelpers
    {
        public static SqlDataRecord ToSqlDataRecord(int arg)
        {
            var result = new SqlDataRecord(IntegerMetadata) ;
            result.SetInt32(0, arg) ;
            return result ;
        }
        internal static SqlDataRecord ToSqlDataRecord(ComparisonResult comparison)
        {
            // Similars are sorted by descending similarity before packing, so the blob lists the
            // closest matches first. Example: (7, 0.5) and (3, 0.9) pack as 3, 0.9, 7, 0.5 in 16
            // bytes.
            var bin = comparison.Similars.OrderByDescending(x => x.Similarity).SelectMany(BinaryEncode).ToArray() ;
            var result = new SqlDataRecord(SimilarMetadata) ;
            result.SetInt32(0, comparison.Id) ;
            result.SetValue(1, bin) ;
            return result ;
        }
        private static byte[] BinaryEncode(SimilarityResult similar)
        {
            // Bytes 0 to 3 hold the id and bytes 4 to 7 the score; GetBytes of an int or a float
            // yields exactly 4 bytes.
            byte[] bin = new byte[8];
            Array.Copy(BitConverter.GetBytes(similar.Id), bin, 4);
            Array.Copy(BitConverter.GetBytes(similar.Similarity), 0, bin, 4, 4);

            return bin;
        }
        public static IEnumerable<SimilarFingerprintRecord> BinaryDecode(int baseId,byte[] rawResults)
        {
            if (rawResults == null)
                yield break ;

            // Reads in 8-byte steps from offset 0, and nothing is read until the iterator is
            // enumerated. A blob whose length is not a multiple of 8 makes the last ToInt32 or
            // ToSingle throw.
            for(var i = 0 ; i < rawResults.Length ; i += 8)
            {
                var id = BitConverter.ToInt32(rawResults,i) ;
                var similarity = BitConverter.ToSingle(rawResults,i+4) ;

                yield return new SimilarFingerprintRecord(baseId,id,similarity) ;
            }
        }
        /// <summary>
        /// Columns are filled in DocumentMetadata order, which gives the hash 16 bytes and the
        /// fingerprint up to 8000 bytes.
        /// </summary>
        public static SqlDataRecord ToSqlDataRecord(string docId, int textSize, byte[] md5Hash, byte[] fingerprint)
        {
            var record = new SqlDataRecord(DocumentMetadata) ;
            record.SetString(0,docId) ;
            record.SetInt32(1, textSize) ;
            record.SetBytes(2,0, md5Hash, 0, md5Hash.Length);
            record.SetValue(3, new SqlBinary(fingerprint)) ;

            return record ;
        }
        private static readonly SqlMetaData[] IntegerMetadata =
        {
            new SqlMetaData("value", SqlDbType.Int)
        };
        /// <summary>
        /// Supplies the id and similars columns that InsertResults joins on and copies; the Max
        /// length lets the blob hold any number of 8-byte entries.
        /// </summary>
        private static readonly SqlMetaData[] SimilarMetadata =
        {
            new SqlMetaData("id", SqlDbType.Int),
            new SqlMetaData("similars", SqlDbType.VarBinary, SqlMetaData.Max),
        } ;
        private static readonly SqlMetaData[] DocumentMetadata =
        {
            new SqlMetaData("@docId",SqlDbType.NVarChar,100),
            new SqlMetaData("@textSize",SqlDbType.Int),
            new SqlMetaData("@hashCode",SqlDbType.Binary,16),
            new SqlMetaData("@fingerprint",SqlDbType.VarBinary,8000)
        } ;
        public static SqlDataRecord ToSqlDataRecord(string value)
        {
            var record = new SqlDataRecord(DocIdMetadata) ;
            record.SetString(0,value) ;

            return record ;
        }
        private static readonly SqlMetaData[] DocIdMetadata =
        {
            new SqlMetaData("@docId",SqlDbType.NVarChar,100),
        } ;
        /// <summary>
        /// The key goes in the first column and the value in the second.
        /// </summary>
        public static SqlDataRecord ToSqlDataRecord(KeyValuePair<int,int> value)
        {
            var record = new SqlDataRecord(ClusterAssignmentMetadata) ;
            record.SetInt32(0,value.Key) ;
            record.SetInt32(1,value.Value) ;

            return record ;
        }
        private static readonly SqlMetaData[] ClusterAssignmentMetadata =
        {
                new SqlMetaData("@fingerprint",SqlDbType.Int),
                new SqlMetaData("@master", SqlDbType.Int),
        };
        /// <summary>
        /// Writes BaseId, SimilarId and Score in that order, with the score in a Real column.
        /// </summary>
        internal static SqlDataRecord ToSqlDataRecord(SimilarFingerprintRecord fingerprint)
        {
            var record = new SqlDataRecord(SimilarityRecordMetadata) ;
            record.SetInt32(0,fingerprint.BaseId) ;
            record.SetInt32(1,fingerprint.SimilarId) ;
            record.SetFloat(2,fingerprint.Score) ;

            return record ;
        }
        private static readonly SqlMetaData[] SimilarityRecordMetadata =
        {
                new SqlMetaData("@original",SqlDbType.Int),
                new SqlMetaData("@similar", SqlDbType.Int),
                new SqlMetaData("@similarity",SqlDbType.Real),
        } ;
    }
}
