using System;
using System.Data;
using System.IO;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Configuration;
using IXVARO.IxvaroInterop.Encryption;
using IXVARO.IxvaroInterop.Fields;
using IXVARO.IxvaroInterop.TimeZones;
using Microsoft.Data.SqlClient;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace IXVARO.IxvaroInterop.Tests
{
    public class IxvaroInteropTests
    {
        [Fact]
        public void CaseConnectionStringComesFromTheProjectSettings()
        {
            // The string is built from the settings' Server, Name, Username and GetPassword.
            var sql = new SqlConnectionStringBuilder(new DatabaseConfiguration(new Settings(DatabaseEngine.SqlServer, windows: false)).ConnectionString);
            Assert.Equal(@"127.0.0.1\CASES", sql.DataSource);
            Assert.Equal("Case42", sql.InitialCatalog);
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal("reviewer", sql.UserID);
            // The password holds a semicolon, so it comes back whole only if the string quotes it.
            Assert.Equal("pw;1", sql.Password);

            var windows = new SqlConnectionStringBuilder(new DatabaseConfiguration(new Settings(DatabaseEngine.SqlServer, windows: true)).ConnectionString);
            Assert.True(windows.IntegratedSecurity);
            // With Windows authentication no user or password is written into the string.
            Assert.Equal(string.Empty, windows.UserID);
            Assert.Equal(string.Empty, windows.Password);

            // MSAccess is a known engine that cases don't support, while None is an invalid state
            // and throws a different exception.
            Assert.Throws<CaseNotSupportedException>(() => new DatabaseConfiguration(new Settings(DatabaseEngine.MSAccess, true)).ConnectionString);
            Assert.Throws<InvalidOperationException>(() => new DatabaseConfiguration(new Settings(DatabaseEngine.None, true)).ConnectionString);
        }

        [Fact]
        public void FieldTypesMapToTheirSqlTypesAndUnsupportedOnesAreFlagged()
        {
            Assert.Equal(SqlDbType.Int, FieldType.Numeric.GetSqlDbType());
            Assert.Equal(SqlDbType.DateTime, FieldType.Date.GetSqlDbType());
            // Both ANSI kinds map to VarChar, while Text maps to NVARCHAR.
            Assert.Equal(SqlDbType.VarChar, FieldType.AnsiText.GetSqlDbType());
            Assert.Equal(SqlDbType.VarChar, FieldType.AnsiMemo.GetSqlDbType());
            Assert.Equal("NVARCHAR", FieldSupportHelper.GetSqlTypeString(FieldType.Text));

            Assert.True(new FieldDefinition("Pages", FieldType.Numeric).IsSupported);
            Assert.False(new FieldDefinition("Counter", FieldType.AutoIncrement).IsSupported);
            // AutoIncrement is flagged as unsupported, and asking for its SQL type throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => FieldType.AutoIncrement.GetSqlDbType());
            // Extended fields take Text but not Memo.
            Assert.Throws<ArgumentException>(() => new FieldDefinition("Prop", FieldType.Memo, 0, isExtended: true));
            // DisplayAs falls back to the field name when none is given.
            Assert.Equal("Prop", new FieldDefinition("Prop", FieldType.Text, 0, isExtended: true).DisplayAs);
            Assert.Equal("Shown", new FieldDefinition("Prop", FieldType.Text, 0, displayAs: "Shown").DisplayAs);
        }

        [Fact]
        public void ADateWithoutATimeReadsAsTheDate()
        {
            var date = new DateField(new FieldDefinition("DateSent", FieldType.Date)) { Value = new DateTime(2020, 5, 17) };
            var time = new TextField(new FieldDefinition("TimeSent", FieldType.Text));
            // An empty time field leaves the date at midnight.
            Assert.Equal(new DateTime(2020, 5, 17), new DateTimeField(date, time).Value);
        }

        [Fact]
        public void VolumesEqualIgnoringCaseHashAlike()
        {
            // The two paths differ only in case, so Equals and GetHashCode must both ignore case
            // for the set to keep one volume.
            var volumes = new System.Collections.Generic.HashSet<IXVARO.IxvaroInterop.Volume.Volume>
            {
                new IXVARO.IxvaroInterop.Volume.Volume { ID = 1, Path = @".\Vol1\" },
                new IXVARO.IxvaroInterop.Volume.Volume { ID = 1, Path = @".\VOL1\" }
            };
            Assert.Single(volumes);
        }

        [Fact]
        public void FilePathsFollowTheCaseLayout()
        {
            var image = Path.Combine("cases", "c1");
            // The id is padded to eight digits and split into pairs: 1234567 gives 01/23/45 and a
            // file named 67.ntv plus the extension.
            Assert.Equal(Path.Combine(image, "$EDD", "$NativeFiles", "01", "23", "45", "67.ntv.pdf"), FilePathHelper.BuildNativeFilePath(image, 1234567, "pdf"));
            // A blank extension is dropped, leaving only .ntv.
            Assert.Equal(Path.Combine(image, "$EDD", "$NativeFiles", "00", "00", "00", "07.ntv"), FilePathHelper.BuildNativeFilePath(image, 7, " "));
            // A relative path passes; blank and rooted paths are rejected.
            FilePathHelper.ValidateRecordPath(Path.Combine("a", "b.tif"));
            Assert.Throws<ArgumentException>(() => FilePathHelper.ValidateRecordPath(" "));
            Assert.Throws<ArgumentException>(() => FilePathHelper.ValidateRecordPath(Path.GetFullPath("b.tif")));

            var home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ftm-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // With no database in the project folder, the default is the copy in the loader
                // directory.
                Assert.Equal(Path.Combine(Paths.EdLoaderDir, "ED.Loader.Ftm.mdb"), PathConfiguration.GetDefaultFileTypeManagerDatabasePath(home));
                Assert.False(new IxvaroIntegration().CaseManager.DefaultFileTypeManagerDatabaseExists(Path.Combine(home, "project.ini")));

                // An empty file is enough: only its presence is checked.
                File.WriteAllText(Path.Combine(home, "ED.Loader.Ftm.mdb"), "");
                Assert.Equal(Path.Combine(home, "ED.Loader.Ftm.mdb"), PathConfiguration.GetDefaultFileTypeManagerDatabasePath(home));
                Assert.True(new IxvaroIntegration().CaseManager.DefaultFileTypeManagerDatabaseExists(Path.Combine(home, "project.ini")));
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void LegacySecretsStayBehindTheRefusedCryptoLicence()
        {
            var encryptor = new LegacyEncryptor();
            // While the crypto licence is refused, encryption yields only the two-character prefix
            // and decrypting a prefixed value yields empty.
            Assert.Equal("¶¶", encryptor.Encrypt("s3cret"));
            Assert.Equal(string.Empty, encryptor.EncryptUsingLegacyIxvaro(""));
            Assert.Equal(string.Empty, encryptor.Decrypt("¶¶c2VjcmV0"));
            // Null decrypts to empty rather than throwing.
            Assert.Equal(string.Empty, encryptor.Decrypt(null));
            Assert.Throws<NotImplementedException>(() => encryptor.EncryptUsingEda("s3cret"));
        }

        [Fact]
        public void TimeZoneDisplayNamesLoseTheirGmtOffset()
        {
            // The "(GMT-hh:mm) " prefix is removed; a name without one comes back unchanged.
            Assert.Equal("Mountain Time (US)", TimeZoneCache.RemoveGmtOffset("(GMT-07:00) Mountain Time (US)"));
            Assert.Equal("UTC", TimeZoneCache.RemoveGmtOffset("UTC"));
            // A prefix with no offset is not removed.
            Assert.Equal("(GMT) ", TimeZoneCache.RemoveGmtOffset("(GMT) "));
        }

        private sealed class Settings : IProjectSettings
        {
            public Settings(DatabaseEngine engine, bool windows)
            {
                EngineType = engine;
                UseWindowsAuthentication = windows;
            }

            /// <summary>
            /// project.ini sits in cases/c1, the same image folder the path tests use.
            /// </summary>
            public string StoragePath => Path.Combine("cases", "c1", "project.ini");
            public DatabaseEngine EngineType { get; set; }
            public string Server { get; set; } = @"127.0.0.1\CASES";
            public string Name { get; set; } = "Case42";
            public string Username { get; set; } = "reviewer";
            public bool UseWindowsAuthentication { get; set; }
            public bool UseLegacyOcrMode { get; set; }
            public bool UpdateDeduplicationStatus { get; set; }
            public string Client { get; set; }
            public string Description { get; set; }
            public IXVARO.EdaCommon.Configuration.IxvaroProcessingEngine ProcessingEngineType { get; set; }
            public string GetPassword() => "pw;1";
            public void SetPassword(string password) { }
            public void Save() { }
        }
    }
}
