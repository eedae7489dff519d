using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace GenUtils.Sql.Tests
{
    public class SqlCommandTests
    {
        /// <summary>
        /// DbException has a constructor taking a message and an error code, so a test can set
        /// ErrorCode without a server.
        /// </summary>
        private sealed class TestDbException : DbException
        {
            public TestDbException(int code) : base("test", code) { }
        }

        [Fact]
        public void FluentQueryBuildsTheCommandTextAndTypedParameters()
        {
            // No query is executed in this test; only the built command is inspected.
            var executor = QueryStart.WithDatabase(new DbConnector("srv", "CaseDb", "sa", "pw"))
                .ReturnsNothing()
                .WithText("UPDATE Tags SET Name = @Name WHERE ID = @Id AND GroupId IN (SELECT Value FROM @Groups)")
                .AddIntParameter("@Id", 7)
                .AddNVarCharParameter("@Name", "Hot", 100)
                .AddIntListParameter("@Groups", new[] { 1, 2 });

            // InternalQuery is the command being built, exposed for inspection.
            var query = executor.InternalQuery;
            Assert.StartsWith("UPDATE Tags", query.Text);
            var id = (SqlParameter)query.Parameters.Single(p => p.ParameterName == "@Id");
            Assert.Equal(SqlDbType.Int, id.SqlDbType);
            Assert.Equal(7, id.Value);
            var name = (SqlParameter)query.Parameters.Single(p => p.ParameterName == "@Name");
            Assert.Equal(SqlDbType.NVarChar, name.SqlDbType);
            // The NVarChar length comes from the size argument, 100.
            Assert.Equal(100, name.Size);
            var groups = (SqlParameter)query.Parameters.Single(p => p.ParameterName == "@Groups");
            // The int list becomes a table-valued parameter with one row per value: two rows for {
            // 1, 2 }.
            Assert.Equal(SqlDbType.Structured, groups.SqlDbType);
            Assert.Equal(2, ((DataTable)groups.Value).Rows.Count);

            // The same name twice is refused; the editor changes the same query.
            Assert.Throws<DbParameterAlreadyExists>(() => query.AddIntParameter("@Id", 8));
            // The editor works on the same query object, so a parameter added through it appears
            // in query.Parameters.
            executor.GetQueryEditor().AddIntParameter("@Other", 1);
            Assert.Contains(query.Parameters, p => p.ParameterName == "@Other");
        }

        [Fact]
        public void ParameterCreatorTakesEitherSqlDbTypeOrDbType()
        {
            var creator = new VELMELIA.GenUtils.Sql.SqlServer.SqlServerParameterCreator();
            // A VarChar with size 20 holding "x".
            var bySql = (SqlParameter)creator.CreateDbParameter("@a", "x", SqlDbType.VarChar, 20);
            Assert.Equal(SqlDbType.VarChar, bySql.SqlDbType);
            Assert.Equal(20, bySql.Size);
            var byDb = creator.CreateDbParameter("@b", 5L, DbType.Int64);
            Assert.Equal(DbType.Int64, byDb.DbType);
            Assert.Equal(5L, byDb.Value);
            // An enum that is neither SqlDbType nor DbType is refused.
            Assert.Throws<ArgumentException>(() => creator.CreateDbParameter("@c", 1, DayOfWeek.Monday));
        }

        [Fact]
        public void DbConnectorBuildsConnectionStringsAndMasksThePassword()
        {
            var sql = new DbConnector("srv", "CaseDb", "sa", "pw", SqlAuthenticationMode.Sql);
            // Parsing the generated string back checks each part without depending on its exact
            // text.
            var builder = new SqlConnectionStringBuilder(sql.GenerateConnectionString());
            Assert.Equal("srv", builder.DataSource);
            Assert.Equal("CaseDb", builder.InitialCatalog);
            Assert.Equal("sa", builder.UserID);
            Assert.Equal("pw", builder.Password);
            // Once the mask is removed, "pw" must appear nowhere else in ToString.
            Assert.DoesNotContain("pw", sql.ToString().Replace("Password: ********", ""));
            Assert.Contains("Password: ********", sql.ToString());
            Assert.Contains("********", sql.ToLogString());
            // Only the display forms are masked. The property keeps the real value.
            Assert.Equal("pw", sql.Password);

            // Windows mode needs no user or password, so nulls are passed.
            var windows = new DbConnector("srv", "CaseDb", null, null, SqlAuthenticationMode.Windows);
            var text = windows.GenerateConnectionString(ignoreDatabase: true);
            Assert.Contains("Integrated Security=SSPI", text);
            Assert.DoesNotContain("CaseDb", text);
            // The Empty connector gives an empty string and does not throw.
            Assert.Equal(string.Empty, DbConnector.Empty.GenerateConnectionString());
        }

        [Fact]
        public void NullBlobsBecomeSqlNullAndDateLiteralsIgnoreTheThreadCulture()
        {
            Assert.Equal(DBNull.Value, DataUtil.CreateVarBlobNullableDbParameter("@b", null).Value);

            // A clone, because InvariantCulture is read-only. Only the time separator changes, to
            // ".".
            var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            // The finally block restores the thread culture so later tests on this thread see the
            // original.
            try
            {
                // If the culture were used, the time would read 03.04.05. The expected literal
                // keeps colons.
                Assert.Equal("'2020-01-02 03:04:05'", new DateTime(2020, 1, 2, 3, 4, 5).ToSqlDateSqlString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void SqlErrorsAreClassifiedByNumber()
        {
            Assert.Equal(SqlErrorCode.PrimaryKeyViolation, SqlExceptionHelper.Interpret(new TestDbException((int)SqlErrorCode.PrimaryKeyViolation)));
            Assert.True(SqlExceptionHelper.Interpret(new TestDbException((int)SqlErrorCode.UniqueKeyViolation)).IsDuplicateError());
            // A number not in the enum maps to Unknown.
            Assert.Equal(SqlErrorCode.Unknown, SqlExceptionHelper.Interpret(new TestDbException(-123456)));
        }

        /// <summary>
        /// Maps each pair to two columns: Id at 0 and Name at 1.
        /// </summary>
        private sealed class PairReader : CustomDataReader<KeyValuePair<int, string>>
        {
            public PairReader(IList<KeyValuePair<int, string>> rows) : base(rows) { }
            protected override int PropertyCount => 2;
            /// <summary>
            /// Any name other than "Id" maps to 1, which is why GetOrdinal("Name") gives 1.
            /// </summary>
            protected override int GetPropertyIndex(string name) => name == "Id" ? 0 : 1;
            protected override object GetPropertyValue(KeyValuePair<int, string> row, int index) => index == 0 ? (object)row.Key : row.Value;
        }

        [Fact]
        public void CustomDataReaderServesListItemsAsRowsForBulkCopy()
        {
            var reader = new PairReader(new[] { new KeyValuePair<int, string>(1, "a"), new KeyValuePair<int, string>(2, null) });
            Assert.Equal(2, reader.FieldCount);
            Assert.Equal(1, reader.GetOrdinal("Name"));
            Assert.True(reader.Read());
            Assert.Equal(1, reader.GetInt32(0));
            Assert.Equal("a", reader["Name"]);
            Assert.True(reader.Read());
            // A null string value reads as DBNull.
            Assert.True(reader.IsDBNull(1));
            // Read returns false once the last row has been read.
            Assert.False(reader.Read());

            var single = new SingleValueCustomDataReader<string>(new[] { "h1" });
            Assert.True(single.Read());
            // A single-column reader, so any name maps to that column.
            Assert.Equal("h1", single.GetValue(single.GetOrdinal("anything")));
        }

        [Fact]
        public void ScalingExecutorPicksTheSmallestFittingThresholdAndRefusesRepeats()
        {
            var scaling = new ScalingExecutor<int>();
            // A target with threshold 10. The next call shows the same threshold cannot be added
            // twice.
            scaling.AddExecutionTarget(() => 1, 10);
            Assert.Throws<DuplicateExecutionTargetException>(() => scaling.AddExecutionTarget(() => 2, 10));
            // A target with no threshold takes inputs above every threshold.
            scaling.AddExecutionTarget(() => 3);
            // 5 is within 10, so the first target is used. 50 is above it, so the target without a
            // threshold is used.
            Assert.Equal(1, scaling.Execute(5));
            Assert.Equal(3, scaling.Execute(50));
            // An executor with no targets throws instead of returning a default.
            Assert.Throws<NoValidExecutionTargetException>(() => new ScalingExecutor<int>().Execute(1));
        }
    }
}
