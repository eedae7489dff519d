/*
 * Exception message texts. The status format takes the expected status as {0} and the found status
 * as {1}.
 */
namespace IXVARO.SchemaManager
{
    internal static class Strings
    {
        public const string CannotConnectExceptionMessage = "Unable to connect to database server.";

        public const string InvalidSchemaStatusExceptionFormat = "Invalid status, expected {0}, but found {1}";

        public const string MigrationExceptionMessage =
            "Migrations failed, see inner exception for more information";
    }
}
