/*
 * Holds a named SQL script; SqlSchemaManager sorts scripts by Name and reads upgrade versions from
 * the names.
 */
namespace IXVARO.Analytics.Common.Database
{
    public class SqlScript
    {
        private readonly string _name;
        private readonly string _sql;

        public SqlScript(string name, string sql)
        {
            _name = name;
            _sql = sql;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Sql
        {
            get { return _sql; }
        }
    }
}
