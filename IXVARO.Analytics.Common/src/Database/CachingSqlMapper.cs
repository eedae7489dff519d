/*
 * Memoizes result-row bindings produced by another ISqlMapper. TryGetBinding builds a key from the
 * target type and, unless that type is atomic or a Tuple, from the reader's column info; on a miss
 * it asks the wrapped mapper and stores the answer. The dictionary is shared by every caller of
 * one instance and guarded by locking on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace IXVARO.Analytics.Common.Database
{
    public class CachingSqlMapper : ISqlMapper
    {
        private readonly ISqlMapper _base;
        /// <summary>
        /// Values are stored as object because one dictionary holds ResultParser&lt;T&gt; for many
        /// different T; the cast back happens on return.
        /// </summary>
        private readonly Dictionary<QuerySignature, object> _bindings = new Dictionary<QuerySignature, object>();

        public CachingSqlMapper(ISqlMapper @base)
        {
            if (@base == null)
            {
                throw new ArgumentNullException("base");
            }

            _base = @base;
        }

        public ResultParser<T> TryGetBinding<T>(DbDataReader reader)
        {
            object cachedBinding;
            var signature = QuerySignature.Create(typeof(T), reader);
            // The dictionary is read and written under a lock, but the binding is built outside it. Two threads can both
            // build the same binding; only the first one is stored, and the second caller still
            // returns its own copy.
            bool found;
            lock (_bindings)
            {
                found = _bindings.TryGetValue(signature, out cachedBinding);
            }

            if (!found)
            {
                cachedBinding = _base.TryGetBinding<T>(reader);
                lock (_bindings)
                {
                    if (!_bindings.ContainsKey(signature))
                    {
                        // A null binding from the wrapped mapper is stored as well, so later
                        // lookups with the same signature return null without asking the wrapped
                        // mapper again.
                        _bindings.Add(signature, cachedBinding);
                    }
                }
            }

            // The key includes typeof(T), so the stored object is the one the wrapped mapper
            // returned for this same T, or null.
            return cachedBinding as ResultParser<T>;
        }

        /// <summary>
        /// Identifies a binding by target type plus the ordered column descriptions; the hash is
        /// computed once in the constructor, since the fields are readonly.
        /// </summary>
        private class QuerySignature
        {
            private readonly Type _type;
            private readonly SqlFieldInfo[] _fieldInfo;
            private readonly int _hashcode;

            private QuerySignature(Type type, SqlFieldInfo[] fieldInfo)
            {
                this._type = type;
                this._fieldInfo = fieldInfo;
                this._hashcode = CreateHashCode(type, fieldInfo);
            }

            override public int GetHashCode()
            {
                return this._hashcode;
            }

            override public bool Equals(object obj)
            {
                return Equals(obj as QuerySignature);
            }

            private bool Equals(QuerySignature other)
            {
                if (other == null || this._type != other._type)
                {
                    return false;
                }

                // Null field info marks an atomic or Tuple type; it matches only another null, so
                // such types are keyed by type alone.
                if(this._fieldInfo == null && other._fieldInfo == null)
                {
                    return true;
                }

                if(this._fieldInfo == null || other._fieldInfo == null)
                {
                    return false;
                }

                if(this._fieldInfo.Length != other._fieldInfo.Length)
                {
                    return false;
                }

                for(int i = 0; i < this._fieldInfo.Length; i++)
                {
                    if (!this._fieldInfo[i].Equals(other._fieldInfo[i]))
                    {
                        return false;        
                    }
                }

                return true;
            }

            public static QuerySignature Create(Type type, DbDataReader reader)
            {
                // For atomic and Tuple types the columns are left out of the key, so one cached
                // binding is reused whatever columns the reader returns.
                if (SqlMapping.AtomicBindings.ContainsKey(type))
                {
                    return new QuerySignature(type, null);
                }

                Type[] genericTypes;
                if (SqlMapping.IsGeneric(typeof(System.Tuple), type, out genericTypes))
                {
                    return new QuerySignature(type, null);
                }

                var fieldInfo = SqlMapping.GetFieldInfo(reader);
                return new QuerySignature(type, fieldInfo);
            }

            private static int CreateHashCode(Type type, SqlFieldInfo[] fieldInfo)
            {
                var code = type.GetHashCode();
                if (fieldInfo != null)
                {
                    foreach(var info in fieldInfo)
                    {
                        // XOR ignores order and cancels pairs: two equal field infos contribute
                        // nothing, so reordered or duplicated columns can share a hash. Equals
                        // compares position by position and still tells them apart.
                        code ^= info.GetHashCode();
                    }
                }

                return code;
            }
        }
    }
}
