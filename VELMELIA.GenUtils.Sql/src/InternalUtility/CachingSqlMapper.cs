using System;
using System.Collections.Generic;
using System.Data.Common;

namespace VELMELIA.GenUtils.Sql.InternalUtility
{
	/// <summary>
	/// Wraps another mapper and keeps one binding per combination of target type and result-set
	/// shape, so the inner mapper runs only on the first sight of each shape.
	/// </summary>
	internal class CachingSqlMapper : ISqlMapper
	{
		private readonly ISqlMapper _base;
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
			object result;
			// The signature is built from the reader's fields, so the same type read from
			// differently shaped results gets separate entries.
			var signature = QuerySignature.Create(typeof(T), reader);
			// The lookup runs under the lock, but the binding is built outside it, so two threads can
			// both miss and both build a binding; only the first one added is kept.
			bool found;
			lock (_bindings)
			{
				found = _bindings.TryGetValue(signature, out result);
			}

			if (!found)
			{
				result = _base.TryGetBinding<T>(reader);
				lock (_bindings)
				{
					// Just in case one of the other methods put a mapping in while we weren't locked
					if (!_bindings.ContainsKey(signature))
					{
						_bindings.Add(signature, result);
					}
				}
			}

			// A cached binding built for a different T would come back as null here, since the
			// cast fails quietly instead of throwing.
			return result as ResultParser<T>;
		}

		private class QuerySignature
		{
			private readonly Type _type;
			private readonly SqlFieldInfo[] _fieldInfo;
			private readonly int _hashcode;

			private QuerySignature(Type type, SqlFieldInfo[] fieldInfo)
			{
				_type = type;
				_fieldInfo = fieldInfo;

				_hashcode = CreateHashCode(type, fieldInfo);
			}

			public override int GetHashCode()
			{
				return _hashcode;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as QuerySignature);
			}

			private bool Equals(QuerySignature other)
			{
				// Two signatures match only when both the type and every field entry, in order,
				// are equal.
				if (other == null || _type != other._type)
				{
					return false;
				}
				// ReSharper disable PossibleNullReferenceException
				if (_fieldInfo == null && other._fieldInfo == null)
				{
					return true;
				}
				if (_fieldInfo == null || other._fieldInfo == null)
				{
					return false;
				}
				if (_fieldInfo.Length != other._fieldInfo.Length)
				{
					return false;
				}

				for (int i = 0; i < _fieldInfo.Length; i++)
				{
					if (!_fieldInfo[i].Equals(other._fieldInfo[i]))
					{
						return false;
					}
				}
				// ReSharper restore PossibleNullReferenceException

				return true;
			}

			public static QuerySignature Create(Type type, DbDataReader reader)
			{
				// Atomic types and Tuples get no field info, so every result shape for them shares
				// a single cache entry.
				if (SqlMapping.AtomicBindings.ContainsKey(type))
				{
					return new QuerySignature(type, null);
				}

				Type[] args;
				if (SqlMapping.IsGeneric(typeof(Tuple), type, out args))
				{
					// For Tuple types, there's no need to create the fieldinfo as the type alone is sufficient to write the Select query
					return new QuerySignature(type, null);
				}

				return new QuerySignature(type, SqlMapping.GetFieldInfo(reader));
			}

			/// <summary>
			/// XOR ignores field order, so reordered columns hash alike; Equals still compares them
			/// position by position, which keeps such entries apart.
			/// </summary>
			private static int CreateHashCode(Type type, SqlFieldInfo[] fieldInfo)
			{
				int result = type.GetHashCode();
				if (fieldInfo != null)
				{
					foreach (var f in fieldInfo)
					{
						result ^= f.GetHashCode();
					}
				}

				return result;
			}
		}
	}
}
