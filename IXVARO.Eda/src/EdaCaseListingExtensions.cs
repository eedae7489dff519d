/*
 * Converts between a case listing's stored connection fields and a DbConnector, unprotecting or
 * encrypting the password on the way. It also compares the listing's schema version with the one
 * the program requires.
 */
using VELMELIA.GenUtils.Encryption;
using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon.Encryption;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository;

namespace IXVARO.Eda {
    public static class EdaCaseListingExtensions {
        public static SqlAuthenticationMode GetAuthenticationMode(this EdaCaseListing caseListing) {
            return (SqlAuthenticationMode) caseListing.AuthMode;
        }

        /// <summary>
        /// The password is unprotected on every call, so the connector receives the unprotected
        /// value.
        /// </summary>
        public static DbConnector GetDbConnector(this EdaCaseListing caseListing) {
            return new DbConnector(caseListing.Server, caseListing.DatabaseName, 
                caseListing.Login, GetPassword(caseListing), GetAuthenticationMode(caseListing));
        }

        public static string GetPassword(this EdaCaseListing caseListing) {
            var pw = PassProtector.Unprotect(caseListing.EncryptedPassword);
            return pw;
        }

        /// <summary>
        /// Equal versions make both this and IsSchemaMigrationsRequired false. A newer stored
        /// schema needs a newer program, and an older one needs migrations.
        /// </summary>
        public static bool IsProgramUpdateRequired(this EdaCaseListing caseListing) {
            return (caseListing.SchemaVersion > ManagementModel.RequiredSchemaVersion);
        }

        public static bool IsSchemaMigrationsRequired(this EdaCaseListing caseListing) {
            return (caseListing.SchemaVersion < ManagementModel.RequiredSchemaVersion);
        }

        /// <summary>
        /// The connector's password is encrypted through SetPassword before it is stored, and the
        /// auth mode is stored as its int value.
        /// </summary>
        public static void SetDbConnector(this EdaCaseListing caseListing, DbConnector connector) {
            caseListing.Server = connector.Server;
            caseListing.AuthMode = (int) connector.AuthMode;
            caseListing.Login = connector.Login;
            SetPassword(caseListing, connector.Password);
            caseListing.DatabaseName = connector.Database;
        }

        public static void SetPassword(this EdaCaseListing caseListing, string password) {
            IEncryptor encryptor = new Encryptor();
            string encryptedStr = encryptor.Encrypt(password);
            caseListing.EncryptedPassword = encryptedStr;
        }
    }
}
