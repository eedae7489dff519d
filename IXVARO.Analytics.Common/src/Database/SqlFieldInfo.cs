/*
 * Describes one result column by its ordinal, name and CLR type, with value equality that ignores
 * case in the name so that columns can be compared or used as dictionary keys.
 */
using System;

namespace IXVARO.Analytics.Common.Database
{
    internal class SqlFieldInfo
    {
        private readonly int _ordinal;
        private readonly string _name;
        private readonly Type _type;

        public SqlFieldInfo(int ordinal, string name, Type type)
        {
            _ordinal = ordinal;
            // A null name becomes the empty string and a null type becomes object, so hashing and
            // equality never meet a null.
            _name = name ?? string.Empty;
            _type = type ?? typeof (object);
        }

        public int Ordinal
        {
            get { return _ordinal; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Type Type
        {
            get { return _type; }
        }

        public override string ToString()
        {
            return String.Format("[{0}: {1} ({2})", Ordinal, Name, Type);
        }

        public override int GetHashCode()
        {
            // The name is lowercased before hashing, so names that are equal under the
            // case-insensitive Equals also hash alike.
            return _ordinal ^ _name.ToLowerInvariant().GetHashCode() ^ _type.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SqlFieldInfo);
        }

        private bool Equals(SqlFieldInfo other)
        {
            return other != null &&
                _ordinal == other._ordinal &&
                _type == other._type &&
                _name.Equals(other._name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
