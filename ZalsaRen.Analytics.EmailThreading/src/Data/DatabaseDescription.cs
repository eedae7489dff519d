/*
 * Holds SQL Server connection settings as an immutable value and turns them into a connection
 * string. With copies an instance while overriding chosen settings. Equality and hashing look only
 * at the server and database names, ignore case, and disregard credentials and authentication
 * mode.
 */
using System;
using System.Data.SqlClient;

namespace ZalsaRen.Analytics.EmailThreading.Data
{
    public class DatabaseDescription
    {
        private readonly string _server;
        private readonly string _database;
        private readonly string _username;
        private readonly string _password;
        private readonly bool _sqlAuthentication;

        /// <summary>
        /// server and database must be non-null. username and password may be null but never empty,
        /// and they must be both null or both set. Because empty strings are rejected, With can use
        /// "" as its keep-current marker.
        /// </summary>
        public DatabaseDescription(string server, string database, bool sqlAuthentication, string username, string password)
        {
            if (server == null) throw new ArgumentNullException("server");
            if (database == null) throw new ArgumentNullException("database");
            if(username == String.Empty) throw new ArgumentException("Value cannot be empty string", "username");
            if (password == String.Empty) throw new ArgumentException("Value cannot be empty string", "password");
            if ((username == null) != (password == null)) throw new ArgumentException("username and password must be supplied together");

            _server = server;
            _database = database;
            _username = username;
            _password = password;
            _sqlAuthentication = sqlAuthentication;
        }

        public string Server
        {
            get
            {
                return _server;
            }
        }

        public string Database
        {
            get
            {
                return _database;
            }
        }

        public bool SqlAuthentication
        {
            get
            {
                return _sqlAuthentication;
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// Each argument left at its default keeps the current value: "" for the strings and null
        /// for sqlAuthentication. For example, With(database: "Archive") keeps the server, mode and
        /// credentials and changes only the database. Passing null for both username and password
        /// clears the credentials, while nulling only one of them fails the constructor's pairing
        /// check.
        /// </summary>
        public DatabaseDescription With(string server = "", string database = "", bool? sqlAuthentication = null, string username = "", string password = "")
        {
            if (server == "") server = Server;
            if (database == "") database = Database;
            if (sqlAuthentication == null) sqlAuthentication = SqlAuthentication;
            if (username == "") username = Username;
            if (password == "") password = Password;
            return new DatabaseDescription(server, database, (bool)sqlAuthentication, username, password);
        }

        /// <summary>
        /// Built afresh on every read. Without SQL authentication, integrated Windows security is
        /// used and the stored username and password are left out of the string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var connectionString = new SqlConnectionStringBuilder
                                           {
                                               DataSource = Server,
                                               InitialCatalog = Database,
                                               IntegratedSecurity = !SqlAuthentication
                                           };
                if (SqlAuthentication)
                {
                    connectionString.UserID = Username;
                    connectionString.Password = Password;
                }
                return connectionString.ConnectionString;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this)) return true;
            // The exact-type check means an instance of a derived class never equals a
            // DatabaseDescription.
            if (obj == null || obj.GetType() != typeof(DatabaseDescription)) return false;
            return Equals((DatabaseDescription)obj);
        }

        /// <summary>
        /// Two descriptions with the same server and database but different credentials or
        /// authentication mode compare equal.
        /// </summary>
        public bool Equals(DatabaseDescription obj)
        {
            if (obj == null) return false;
            if (String.Compare(Server, obj.Server, StringComparison.OrdinalIgnoreCase) != 0) return false;
            if (String.Compare(Database, obj.Database, StringComparison.OrdinalIgnoreCase) != 0) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Lower-cases both names so that values differing only in case, which Equals treats as
            // equal, produce the same hash.
            return Server.ToLowerInvariant().GetHashCode() ^ Database.ToLowerInvariant().GetHashCode();
        }
    }
}
