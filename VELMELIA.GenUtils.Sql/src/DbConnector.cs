using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using NLog;
using SqlConnectionStringBuilder = Microsoft.Data.SqlClient.SqlConnectionStringBuilder;

namespace VELMELIA.GenUtils.Sql
{
    [DebuggerDisplay("Server: {" + nameof(Server) + "}, DB: {" + nameof(Database) + "}")]
    public sealed class DbConnector
    {
        /// <summary>The default timeout setting for a database connection.</summary>
        private const int DefaultTimeoutSetting = 5;

        /// <summary>
        /// Parses a connection string. Any parse failure is swallowed and leaves every field empty
        /// with Windows authentication, so the result is never partially filled.
        /// </summary>
        public DbConnector(string connectionString)
        {
            // No early return here, so a blank string still reaches the builder below; any failure
            // there is caught and ends in the same empty state.
            if (String.IsNullOrWhiteSpace(connectionString))
            {
                this.Login = String.Empty;
                this.Password = String.Empty;
                this.AuthMode = SqlAuthenticationMode.Windows;
                this.Database = String.Empty;
                this.Server = String.Empty;
            }

            try
            {
                var sqlConnectionBuilder = new SqlConnectionStringBuilder(connectionString);
                // Integrated Security in the string decides the mode; without it, SQL
                // authentication is assumed.
                var sqlAuthMode = sqlConnectionBuilder.IntegratedSecurity ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;

                this.Server = sqlConnectionBuilder.DataSource; // Server parameter (which is what we use) maps to the Data Source parameter (which is the term used in the MS Docs).
                this.Database = sqlConnectionBuilder.InitialCatalog; // Database parameter (which is what we use) maps to the Initial Catalog parameter (which is the term used in the MS Docs). 
                this.Login = sqlConnectionBuilder.UserID;
                this.Password = sqlConnectionBuilder.Password;
                this.AuthMode = sqlAuthMode;
            }
            catch
            {
                this.Login = String.Empty;
                this.Password = String.Empty;
                this.AuthMode = SqlAuthenticationMode.Windows;
                this.Database = String.Empty;
                this.Server = String.Empty;
            }
        }

        public DbConnector(string server, string database, string login, string password, bool useWindowsAuth) : this(server, database, login, password, useWindowsAuth ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql) { }

        /// <summary>
        /// Null arguments are stored as empty strings, so the string properties start out non-null.
        /// </summary>
        public DbConnector(string server, string database, string login, string password, SqlAuthenticationMode authMode = SqlAuthenticationMode.Sql)
        {
            this.Login = login ?? String.Empty;
            this.Password = password ?? String.Empty;
            this.AuthMode = authMode;
            this.Database = database ?? String.Empty;
            this.Server = server ?? String.Empty;

            // Add in default properties.
            this.Properties.Add("Persist Security Info", "True");
        }

        private DbConnector() : this(String.Empty, String.Empty, String.Empty, String.Empty, SqlAuthenticationMode.Sql) { }

        /// <summary>
        /// Returns an empty instance of a DbConnector object.
        /// </summary>
        public static DbConnector Empty => new DbConnector();

        /// <summary>
        /// Denotes the type of authentication mode that the SQL Server uses to authenticate users.
        /// </summary>
        public SqlAuthenticationMode AuthMode { get; private set; }

        /// <summary>
        /// The name of the database.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Simple string descriptor that indicates the Server and Database.
        /// </summary>
        public string Descriptor => String.IsNullOrWhiteSpace(this.Server) ? this.Database : $@"{this.Server}\{this.Database}";

        /// <summary>
        /// The login used to establish the connection.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// The password used to establish the connection.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The SQL server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Extra info for the connection string.
        /// </summary>
        public IDictionary<string, string> Properties { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// The type of authentication that will be used.  True for Windows authentication, false for SQL authentication.
        /// </summary>
        public bool UseWindowsAuthentication
        {
            get
            {
                return AuthMode == SqlAuthenticationMode.Windows;
            }
            set
            {
                AuthMode = value ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;
            }
        }

        /// <summary>
        /// Unlike the string constructor, this and Parse let parse errors and a null builder
        /// propagate to the caller.
        /// </summary>
        public static DbConnector Create(SqlConnectionStringBuilder sqlConnectionBuilder)
        {
            var sqlAuthMode = sqlConnectionBuilder.IntegratedSecurity ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;
            var result = new DbConnector(sqlConnectionBuilder.DataSource, sqlConnectionBuilder.InitialCatalog, sqlConnectionBuilder.UserID, sqlConnectionBuilder.Password, sqlAuthMode);
            return result;
        }

        /// <summary>
        /// Takes in <paramref name="connectionString"/> and parses it into a DbConnector that represents the information that was passed in.  If the passed in <paramref name="connectionString"/> is null, empty or
        /// white-space, then an Empty DbConnector will be returned.
        /// </summary>
        public static DbConnector Parse(string connectionString)
        {
            // A blank input gives an empty connector instead of an exception; a malformed
            // non-blank string still throws from the builder.
            if (String.IsNullOrWhiteSpace(connectionString)) { return DbConnector.Empty; }

            var sqlConnectionBuilder = new SqlConnectionStringBuilder(connectionString);
            var sqlAuthMode = sqlConnectionBuilder.IntegratedSecurity ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.Sql;

            var result = new DbConnector(sqlConnectionBuilder.DataSource, sqlConnectionBuilder.InitialCatalog, sqlConnectionBuilder.UserID, sqlConnectionBuilder.Password, sqlAuthMode);
            return result;
        }

        /// <summary>
        /// A very basic sanity check to make sure that key fields are filled out.  Not a full-fledged validity check.
        /// </summary>
        public bool AppearsValid()
        {
            // Only checks that the values are present; it never opens a connection.
            if (String.IsNullOrWhiteSpace(this.Server)) { return false; }
            if (String.IsNullOrWhiteSpace(this.Database)) { return false; }

            if (this.AuthMode == SqlAuthenticationMode.Windows) { return true; }

            //  Is SQL authentication and the login fields aren't filled out.
            return !String.IsNullOrWhiteSpace(this.Login);
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        public DbConnector Clone()
        {
            // Properties is copied into a new dictionary, so changes to the clone's properties do
            // not affect this instance.
            return new DbConnector(this.Server, this.Database, this.Login, this.Password, this.AuthMode)
            {
                Properties = this.Properties.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
            };
        }

        public override bool Equals(object obj)
        {
            var other = obj as DbConnector;
            // Properties take no part in equality or the hash code, so connectors that differ only
            // in extra properties compare equal.
            return other != null && this.AuthMode == other.AuthMode && this.Database == other.Database && this.Login == other.Login && this.Password == other.Password && this.Server == other.Server;
        }

        public string GenerateConnectionString(int timeout)
        {
            return GenerateConnectionString(false, timeout);
        }

        /// <summary>
        /// A timeout equal to DbConstants.DefaultDbTimeout (-1) leaves Connect Timeout unset, so
        /// the library default applies; the default value here is 5 seconds.
        /// </summary>
        public string GenerateConnectionString(bool ignoreDatabase = false, int timeout = DefaultTimeoutSetting)
        {
            // If this DbConnector instance is empty, return empty string.
            if (this.IsEmpty()) { return String.Empty; }

            var conStrBuild = new SqlConnectionStringBuilder() { DataSource = this.Server };
            if (this.AuthMode == SqlAuthenticationMode.Sql)
            {
                conStrBuild.UserID = this.Login;
                conStrBuild.Password = this.Password;
            }
            else
            {
                //添加集成认证
                conStrBuild.IntegratedSecurity = true;//使用集成认证登录数据库
            }

            if (timeout != DbConstants.DefaultDbTimeout)
            {
                conStrBuild.ConnectTimeout = timeout;
            }

            if (!ignoreDatabase && !String.IsNullOrWhiteSpace(this.Database))
            {
                conStrBuild.InitialCatalog = this.Database;
            }

            // Properties are applied last, so a key that matches a built-in setting overrides the
            // value set above. An unknown key makes the builder throw.
            foreach (var property in this.Properties)
            {
                conStrBuild[property.Key] = property.Value; // Using the indexer allows for addition of new keys or just changing the value for an existing key, very nice.
            }

            // The builder writes Integrated Security=True; this swaps in the equivalent SSPI form
            // in the output text.
            return conStrBuild.ConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI"); // That's the string that Microsoft uses for the connection of Integrated Security.
        }

        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares, so equal instances give equal hashes;
            // overflow simply wraps in the default unchecked context.
            int hashCode = -443980679;
            hashCode = hashCode * -1521134295 + this.AuthMode.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Database);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Login);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Password);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Server);
            return hashCode;
        }

        /// <summary>
        /// Returns true if the Server, Database, Login & Password are all empty.  This will return false if any one of those fields has a value.  This is deeper than simply checking if the resultant connection string is empty.
        /// </summary>
        public bool IsEmpty()
        {
            return String.IsNullOrWhiteSpace(this.Server) && String.IsNullOrWhiteSpace(this.Database) && String.IsNullOrWhiteSpace(this.Login) && String.IsNullOrWhiteSpace(this.Password);
        }

        /// <summary>
        /// Returns a string representation of this instance, but with the password redacted (if one is set) and with a 5 second database connection timeout.  If you need a specific, custom timeout, then you need to use the GenerateConnectionString method, which takes in a timeout parameter.
        /// </summary>
        public string ToLogString()
        {
            // The password is masked on a clone, so the real password on this instance is never
            // changed; a blank password stays blank.
            if (IsEmpty()) { return String.Empty; }

            var logConnector = this.Clone();
            logConnector.Password = String.IsNullOrWhiteSpace(logConnector.Password) ? String.Empty : "********";

            // Always uses the 5 second default timeout, whatever timeout the caller may use
            // elsewhere.
            return logConnector.GenerateConnectionString(false, DefaultTimeoutSetting);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Server: " + this.Server);
            sb.Append(", Database: " + this.Database);
            sb.Append(", Authentication: " + this.AuthMode.ToString());

            if (this.AuthMode == SqlAuthenticationMode.Sql)
            {
                sb.Append(", Login: " + this.Login);
                sb.Append(", Password: ");
                // Blank passwords are shown as they are; any other password is masked.
                sb.Append(String.IsNullOrWhiteSpace(this.Password) ? this.Password : "********");
            }

            return sb.ToString();
        }
    }
}
