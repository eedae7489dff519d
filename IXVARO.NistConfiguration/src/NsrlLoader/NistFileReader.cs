/*
 * Base for NSRL readers: subclasses validate an input and extract the hash source into a temporary
 * file, and the shared methods then stream SHA-1 hashes from that file, either as quoted text
 * lines or as rows of a SQLite FILE table. IsSqlLiteFile lets a caller pick the matching
 * enumerator. Both enumerators are lazy, so PercentYielded advances only as the caller iterates
 * and reaches 100 only after the last row.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.EdaCommon;

namespace IXVARO.NistConfiguration.NsrlLoader
{
    public abstract class NistFileReader
    {
        protected static readonly string NistTempFileName = "NistLoadTemp.tmp";
        protected static readonly string TempDir = Paths.EdaTempDir;
        /// <summary>
        /// All subclasses share this one path, and extraction deletes any earlier copy before
        /// writing it again.
        /// </summary>
        protected static readonly string TempFile = Path.Combine(TempDir, NistTempFileName);

        public int PercentYielded { get; private set; }

        public IEnumerable<string> AllSha1Hashes(string tempFileName)
        {
            var total = (double)new FileInfo(tempFileName).Length;
            double read = 0;
            using (var reader = new StreamReader(tempFileName)) {
                while (reader.ReadLine() is string line)
                {
                    // Adds two for the line terminator that ReadLine strips, so the count
                    // approximates bytes read for CRLF files.
                    read += line.Length + 2;
                    PercentYielded = (int)((read)*100 / total);
                    if (line.StartsWith("\"SHA-1", StringComparison.Ordinal)) continue;
                    // A data row needs at least the opening quote, 40 hex digits and the closing
                    // quote, which is 42 characters.
                    if (line.Length < 42) continue;
                    // For a row starting with a quoted 40-digit hash, the closing quote sits at
                    // index 41; searching from 40 finds it, so Substring(1, 40) returns the bare
                    // hash.
                    yield return line.Substring(1, line.IndexOf('"', 40) - 1);
                }
                PercentYielded = 100;
            }
        }

        public IEnumerable<string> AllSha1HashesFromSqlLiteDb(string tempFileName)
        {
            string connString = "Data Source=" + tempFileName + ";Version=3;PRAGMA cache_size=20000; PRAGMA page_size=32768; PRAGMA synchronous=off;";
            var total = (double)new FileInfo(tempFileName).Length;
            double read = 0;
            using (var sqliteConn = new SQLiteConnection(connString))
            {
                sqliteConn.Open();
                int fixed_length_size = 148;
                var sqLiteCommand = new SQLiteCommand("select sha1, file_name, file_size, package_id from FILE", sqliteConn);
                var previousValue = string.Empty; 
                var currentValue = string.Empty;
                var dr = sqLiteCommand.ExecuteReader();
                int tmpLength = 0;                
                double size;
                while (dr.Read())
                {                    
                    size = fixed_length_size;
                    currentValue = dr["sha1"].ToString();                    
                    size += dr["file_name"].ToString().Length + 1;                    
                    // A value that does not parse leaves tmpLength at 0, which adds no bytes to
                    // the estimate.
                    int.TryParse(dr["file_size"].ToString(), out tmpLength);
                    byte[] bytes = BitConverter.GetBytes(tmpLength);
                    size += bytes.Where(x => x > 0).Count();                    
                    int.TryParse(dr["package_id"].ToString(), out tmpLength);
                    bytes = BitConverter.GetBytes(tmpLength);
                    size += bytes.Where(x => x > 0).Count();                    
                    // Example: file_name a.dll gives 148 + 6 = 154, file_size 1024 has one
                    // non-zero byte (155), package_id 7 adds one more (156), and doubling adds 312
                    // to read.
                    read += size * 2;                    
                    PercentYielded = (int)((read) * 100 / total);
                    // Only a hash equal to the immediately preceding row is skipped, so
                    // consecutive duplicate rows yield once.
                    if (previousValue != currentValue){
                        yield return currentValue;
                        previousValue = currentValue;
                    }
                    
                }
                PercentYielded = 100;
                dr.Close();
                dr.Dispose();
                sqLiteCommand.Dispose();
                sqliteConn.Close();           
            }
        }

        public bool IsSqlLiteFile(string filename)
        {
            bool sqliteFile = false;
            try
            {
                if (!File.Exists(filename))
                {
                    Log.Warning($"Unable to locate file/db to import.{Environment.NewLine}FileName: {filename}");
                    // This ArgumentException is caught by the catch below, so a missing file also
                    // returns false after both warnings are logged.
                    throw new ArgumentException("Unable to locate file/db to import.");
                }
                using (var sqliteConn = new SQLiteConnection("Data Source=" + filename + ";Version=3;PRAGMA cache_size=20000; PRAGMA page_size=32768; PRAGMA synchronous=off; PRAGMA journal_mode=WAL;"))
                {
                    sqliteConn.Open();
                    var sqLiteCommand = new SQLiteCommand("select sha1 from FILE LIMIT 1", sqliteConn);
                    var processed = sqLiteCommand.ExecuteScalar();
                    // Reaching here means the file opened as SQLite and has a FILE table with a
                    // sha1 column; an empty table still counts.
                    sqliteFile = true;
                    sqLiteCommand.Dispose();
                    sqliteConn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"File is not a sqllite file.{Environment.NewLine}FileName: {filename}{Environment.NewLine}{ex.ToLogMessage()}");
            }
            return sqliteFile;
        }
        
        public abstract string ExtractNistFile(string nsrlFile);

        public abstract bool Validate(string nsrlFile);
    }
}
