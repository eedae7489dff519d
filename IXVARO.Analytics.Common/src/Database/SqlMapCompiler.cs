/*
 * Builds per-row parsers that turn the current row of a DbDataReader into a value of a requested
 * type. TryGetBinding picks one of three strategies in order: a registered atomic type reads
 * column 0, a Tuple of up to seven registered types reads columns by position, and any other type
 * is matched to the result set by column name. That last path first tries settable public
 * properties, then falls back to the public constructor with the fewest parameters whose
 * parameters match the columns. Generic helpers are reached through reflection, so the runtime
 * Type values become type arguments. The returned parser closes over bindings resolved once and is
 * then called per row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace IXVARO.Analytics.Common.Database
{
	public partial class SqlMapCompiler : ISqlMapper
	{
		/// <summary>
		/// The order of checks matters: a type registered in SqlMapping.AtomicBindings is read as a
		/// single value even if it is also a Tuple or a class with properties.
		/// </summary>
		public ResultParser<T> TryGetBinding<T>(DbDataReader reader)
		{
			// Atomic type mapping exists
			Type type = typeof(T);
			if (SqlMapping.AtomicBindings.ContainsKey(type))
			{
				return CreateAtomicBinding<T>();
			}

			// Tuple mapping exists
			Type[] typeArgs;
			if (SqlMapping.IsGeneric(typeof(Tuple), type, out typeArgs))
			{
				return CreateTupleBinding<T>(reader, typeArgs);
			}

			// POCO mapping exists
			return CreatePocoBinding<T>(reader);
		}

		/// <summary>
		/// Only column 0 is read, so any extra columns in the result set are ignored.
		/// </summary>
		private static ResultParser<T> CreateAtomicBinding<T>()
		{
			var binding = (Func<DbDataReader, int, T>)SqlMapping.AtomicBindings[typeof(T)];
			return r => binding(r, 0);
		}


		/// <summary>
		/// The reader is used only for the column-count check, so a null reader skips it. Extra
		/// columns beyond the tuple's arity are allowed and ignored. For example, a 3-column result
		/// bound to Tuple&lt;int,string&gt; reads columns 0 and 1.
		/// </summary>
		private static ResultParser<T> CreateTupleBinding<T>(DbDataReader reader, Type[] typeArgs)
		{
			if (reader != null && typeArgs.Length > reader.VisibleFieldCount)
			{
				throw new Exception(string.Format("Cannot bind {0}-column result set to {1}-field tuple", reader.VisibleFieldCount, typeArgs.Length));
			}
			// This runs after the column check, so an 8-field tuple against 7 columns reports the
			// column mismatch rather than this limit.
			if (typeArgs.Length > 7)
			{
				throw new NotSupportedException("Cannot bind tuple of greater than 7 fields");
			}

			// Okay, time to get down and dirty... bind a tuple
			var method = typeof(SqlMapCompiler).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(m => m.Name == "CompileTupleBinding")
				.Select(m => new { m, args = m.GetGenericArguments() })
				.Where(b => b.args.Length == typeArgs.Length)
				.Select(b => b.m).SingleOrDefault();

			if (method == null)
			{
				throw new Exception(string.Format("Could not find appropriate mapping for type Tuple<{0}>",
						string.Join(",", typeArgs.Select(x => x.Name))));
			}
			// MakeGenericMethod supplies the tuple's element types, and Invoke returns the boxed
			// parser, which is cast back to the caller's T.
			return (ResultParser<T>)(method.MakeGenericMethod(typeArgs).Invoke(null, new object[0]));
		}

		/// <summary>
		/// Each element type must have an entry in SqlMapping.AtomicBindings. The lookup happens
		/// here, once, rather than for each row.
		/// </summary>
		private static ResultParser<Tuple<T1>> CompileTupleBinding<T1>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			return result => Tuple.Create(binding1(result, 0));
		}

		/// <summary>
		/// Element i is always read from column i. The column names are not consulted.
		/// </summary>
		private static ResultParser<Tuple<T1, T2>> CompileTupleBinding<T1, T2>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1));
		}

		private static ResultParser<Tuple<T1, T2, T3>> CompileTupleBinding<T1, T2, T3>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			var binding3 = (Func<DbDataReader, int, T3>)SqlMapping.AtomicBindings[typeof(T3)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1),
				binding3(result, 2));
		}

		private static ResultParser<Tuple<T1, T2, T3, T4>> CompileTupleBinding<T1, T2, T3, T4>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			var binding3 = (Func<DbDataReader, int, T3>)SqlMapping.AtomicBindings[typeof(T3)];
			var binding4 = (Func<DbDataReader, int, T4>)SqlMapping.AtomicBindings[typeof(T4)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1),
				binding3(result, 2), binding4(result, 3));
		}

		private static ResultParser<Tuple<T1, T2, T3, T4, T5>> CompileTupleBinding<T1, T2, T3, T4, T5>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			var binding3 = (Func<DbDataReader, int, T3>)SqlMapping.AtomicBindings[typeof(T3)];
			var binding4 = (Func<DbDataReader, int, T4>)SqlMapping.AtomicBindings[typeof(T4)];
			var binding5 = (Func<DbDataReader, int, T5>)SqlMapping.AtomicBindings[typeof(T5)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1),
				binding3(result, 2), binding4(result, 3), binding5(result, 4));
		}

		private static ResultParser<Tuple<T1, T2, T3, T4, T5, T6>> CompileTupleBinding<T1, T2, T3, T4, T5, T6>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			var binding3 = (Func<DbDataReader, int, T3>)SqlMapping.AtomicBindings[typeof(T3)];
			var binding4 = (Func<DbDataReader, int, T4>)SqlMapping.AtomicBindings[typeof(T4)];
			var binding5 = (Func<DbDataReader, int, T5>)SqlMapping.AtomicBindings[typeof(T5)];
			var binding6 = (Func<DbDataReader, int, T6>)SqlMapping.AtomicBindings[typeof(T6)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1),
				binding3(result, 2), binding4(result, 3), binding5(result, 4), binding6(result, 5));
		}

		private static ResultParser<Tuple<T1, T2, T3, T4, T5, T6, T7>> CompileTupleBinding<T1, T2, T3, T4, T5, T6, T7>()
		{
			var binding1 = (Func<DbDataReader, int, T1>)SqlMapping.AtomicBindings[typeof(T1)];
			var binding2 = (Func<DbDataReader, int, T2>)SqlMapping.AtomicBindings[typeof(T2)];
			var binding3 = (Func<DbDataReader, int, T3>)SqlMapping.AtomicBindings[typeof(T3)];
			var binding4 = (Func<DbDataReader, int, T4>)SqlMapping.AtomicBindings[typeof(T4)];
			var binding5 = (Func<DbDataReader, int, T5>)SqlMapping.AtomicBindings[typeof(T5)];
			var binding6 = (Func<DbDataReader, int, T6>)SqlMapping.AtomicBindings[typeof(T6)];
			var binding7 = (Func<DbDataReader, int, T7>)SqlMapping.AtomicBindings[typeof(T7)];
			return result => Tuple.Create(binding1(result, 0), binding2(result, 1),
				binding3(result, 2), binding4(result, 3), binding5(result, 4), binding6(result, 5),
				binding7(result, 6));
		}


		/// <summary>
		/// CompilePropertyBinding requires a new() constraint that T does not carry here, so both
		/// compile methods are reached through reflection with T as the type argument.
		/// </summary>
		private static ResultParser<T> CreatePocoBinding<T>(DbDataReader reader)
		{
			var mapping = TryGetMapping<T>(reader);
			if (mapping == null)
			{
				throw new InvalidOperationException("Cannot map fields to object's properties");
			}
			if (mapping is PropertyDependencyMapping)
			{
				return (ResultParser<T>)typeof(SqlMapCompiler).GetMethod("CompilePropertyBinding", BindingFlags.Static | BindingFlags.NonPublic)
					.MakeGenericMethod(typeof(T)).Invoke(null, new object[] { mapping });
			}
			else
			{
				return (ResultParser<T>)typeof(SqlMapCompiler).GetMethod("CompileCtorBinding", BindingFlags.Static | BindingFlags.NonPublic)
					.MakeGenericMethod(typeof(T)).Invoke(null, new object[] { mapping });
			}
		}

		/// <summary>
		/// The field-to-property bindings are resolved once. Each call of the returned parser then
		/// creates a fresh T and assigns only the mapped properties, so unmatched properties keep
		/// whatever the parameterless constructor set.
		/// </summary>
		private static ResultParser<T> CompilePropertyBinding<T>(PropertyDependencyMapping mapping) where T : new()
		{
			var properties = mapping.Select(m => new
			{
				property = m.Item2,
				@field = m.Item1
			}).Select(b => new
			{
				property = b.property,
				binding = CompileReaderBinding(b.property.PropertyType, b.@field.Ordinal)
			}).Select(b => Tuple.Create(b.property, b.binding)).ToArray();

			return reader =>
						{
							T obj = new T();
							foreach (var p in properties)
							{
								var property = p.Item1;
								var binding = p.Item2;
								// The column is found by the ordinal recorded in SqlFieldInfo, not
								// by name, so the parser assumes every reader it sees has the same
								// column layout as the one used to build it.
								property.SetValue(obj, binding(reader), null);
							}
							return obj;
						};
		}

		/// <summary>
		/// This bridges from a runtime Type to the generic typed binding, and returns an
		/// object-typed delegate so that properties and parameters of different types fit in one
		/// array.
		/// </summary>
		private static Func<DbDataReader, object> CompileReaderBinding(Type propertyType, int ordinal)
		{
			return (Func<DbDataReader, object>)typeof(SqlMapCompiler).GetMethod("CompileTypedReaderBinding", BindingFlags.Static | BindingFlags.NonPublic)
					.MakeGenericMethod(propertyType).Invoke(null, new object[] { ordinal });
		}

		/// <summary>
		/// The lookup uses the exact property or parameter type. A Nullable&lt;int&gt; target
		/// therefore needs its own entry in AtomicBindings, even though TypesAreCompatible accepted
		/// it against an int column.
		/// </summary>
		private static Func<DbDataReader, object> CompileTypedReaderBinding<T>(int ordinal)
		{
			var binding = (Func<DbDataReader, int, T>)SqlMapping.AtomicBindings[typeof(T)];
			return reader => binding(reader, ordinal);
		}

		/// <summary>
		/// The bindings come out in constructor-parameter order because TryMapFields stores each
		/// match at its parameter's index. That order is what lets the array be passed straight to
		/// Constructor.Invoke.
		/// </summary>
		private static ResultParser<T> CompileCtorBinding<T>(CtorDependencyMapping mapping)
		{
			var bindings = mapping.Select(m => new
			{
				parameter = m.Item2,
				@field = m.Item1
			}).Select(b => CompileReaderBinding(b.parameter.ParameterType, b.@field.Ordinal)
			).ToArray();

			return reader =>
						{
							var parameters = bindings.Select(b => b(reader));
							return (T)mapping.Constructor.Invoke(parameters.ToArray());
						};
		}


		/// <summary>
		/// GetSetMethod() without arguments returns only a public setter, so read-only properties
		/// and properties with private setters are never candidates.
		/// </summary>
		private static IDependencyInfo[] GetPropertyInfo<T>()
		{
			return typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.GetSetMethod() != null)
				.Select(p => (IDependencyInfo)new PropertyDependencyInfo(p)).ToArray();
		}

		private class PropertyDependencyInfo : IDependencyInfo
		{
			private readonly PropertyInfo _propertyInfo;

			public PropertyDependencyInfo(PropertyInfo propertyInfo)
			{
				_propertyInfo = propertyInfo;
			}

			public string Name { get { return _propertyInfo.Name; } }
			public Type PropertyType { get { return _propertyInfo.PropertyType; } }
			public PropertyInfo Property { get { return _propertyInfo; } }
		}

		private class ParameterDependencyInfo : IDependencyInfo
		{
			private readonly ParameterInfo _parameterInfo;

			public ParameterDependencyInfo(ParameterInfo parameterInfo)
			{
				_parameterInfo = parameterInfo;
			}

			public string Name { get { return _parameterInfo.Name; } }
			public Type PropertyType { get { return _parameterInfo.ParameterType; } }
			public ParameterInfo Parameter { get { return _parameterInfo; } }
		}

		/// <summary>
		/// The cast in the constructor requires every entry to come from PropertyDependencyInfo.
		/// Null entries must be filtered out before this type is built.
		/// </summary>
		private class PropertyDependencyMapping : IDependencyMapping, IEnumerable<Tuple<SqlFieldInfo, PropertyInfo>>
		{
			private readonly Tuple<SqlFieldInfo, PropertyInfo>[] _mappings;

			public PropertyDependencyMapping(IEnumerable<Tuple<SqlFieldInfo, IDependencyInfo>> mapping)
			{
				_mappings = mapping.Select(x => Tuple.Create(x.Item1, ((PropertyDependencyInfo)x.Item2).Property)).ToArray();
			}

			public IEnumerator<Tuple<SqlFieldInfo, PropertyInfo>> GetEnumerator()
			{
				return _mappings.AsEnumerable().GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// The mappings hold one entry per constructor parameter, in parameter order. Constructor
		/// is the ConstructorInfo that CompileCtorBinding invokes with the values read for those
		/// parameters.
		/// </summary>
		private class CtorDependencyMapping : IDependencyMapping, IEnumerable<Tuple<SqlFieldInfo, ParameterInfo>>
		{
			private readonly ConstructorInfo _info;
			private readonly Tuple<SqlFieldInfo, ParameterInfo>[] _mappings;

			public CtorDependencyMapping(ConstructorInfo info, IEnumerable<Tuple<SqlFieldInfo, IDependencyInfo>> mapping)
			{
				_info = info;
				_mappings = mapping.Select(x => Tuple.Create(x.Item1, ((ParameterDependencyInfo)x.Item2).Parameter)).ToArray();
			}


			public ConstructorInfo Constructor { get { return _info; } }
			public IEnumerator<Tuple<SqlFieldInfo, ParameterInfo>> GetEnumerator()
			{
				return _mappings.AsEnumerable().GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}


		/// <summary>
		/// Property mapping wins whenever it succeeds, so the constructor search runs only when
		/// some column has no matching settable property.
		/// </summary>
		private static IDependencyMapping TryGetMapping<T>(DbDataReader reader)
		{
			var fieldInfo = SqlMapping.GetFieldInfo(reader);
			return TryGetPropertyMapping<T>(fieldInfo) ?? TryGetCtorMapping<T>(fieldInfo);
		}

		/// <summary>
		/// Properties without a matching column leave null slots, which are dropped here. Every
		/// column must still match a property, but not every property needs a column.
		/// </summary>
		private static IDependencyMapping TryGetPropertyMapping<T>(IEnumerable<SqlFieldInfo> fieldList)
		{
			var propertyInfo = TryMapFields(GetPropertyInfo<T>(), fieldList);
			if (propertyInfo == null) return null;
			return new PropertyDependencyMapping(propertyInfo.Where(m => m != null));
		}

		/// <summary>
		/// Constructors are tried from fewest to most parameters, and the first one where every
		/// column matches a parameter and every parameter gets a column wins. For example, with
		/// columns id and name, the constructors () and (id) are rejected, because name finds no
		/// parameter, and (id, name) is chosen.
		/// </summary>
		private static IDependencyMapping TryGetCtorMapping<T>(IEnumerable<SqlFieldInfo> fieldList)
		{
			return GetConstructors<T>().Select(c => new
			{
				c,
				p = GetConstructorParameters(c)
			}).OrderBy(b => b.p.Length).Select(b => new
			{
				b,
				mapping = TryMapFields(b.p, fieldList)
			})
			.Where(b => b.mapping != null && b.mapping.All(x => x != null))
			.Select(b => new CtorDependencyMapping(b.b.c, b.mapping))
			.FirstOrDefault();
		}

		private static IEnumerable<ConstructorInfo> GetConstructors<T>()
		{
			return typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.Public);
		}

		private static IDependencyInfo[] GetConstructorParameters(ConstructorInfo info)
		{
			return info.GetParameters().Select(p => (IDependencyInfo)new ParameterDependencyInfo(p)).ToArray();
		}

		/// <summary>
		/// Returns null as soon as any column lacks a same-named dependency of a compatible type.
		/// Otherwise it returns an array aligned with deps, where a null slot means no column
		/// supplied that dependency. With no columns, the array is all nulls rather than null.
		/// </summary>
		private static IList<Tuple<SqlFieldInfo, IDependencyInfo>> TryMapFields(IList<IDependencyInfo> deps, IEnumerable<SqlFieldInfo> fields)
		{
			var fieldList = new Tuple<SqlFieldInfo, IDependencyInfo>[deps.Count];

			foreach (var field in fields)
			{
				// Names match case-insensitively. SingleOrDefault throws if two dependencies
				// differ only by case, such as properties Id and ID. If two columns share a name,
				// the later one overwrites the slot.
				IDependencyInfo info = deps.SingleOrDefault(x => x.Name.Equals(field.Name, StringComparison.OrdinalIgnoreCase));
				if (info == null || !TypesAreCompatible(info.PropertyType, field.Type))
				{
					return null;
				}

				int index = deps.IndexOf(info);
				fieldList[index] = Tuple.Create(field, info);
			}

			return fieldList;
		}

		/// <summary>
		/// Only an exact type match or a Nullable of the column type is accepted. An int? property
		/// matches an int column, but a long property does not match an int column.
		/// </summary>
		private static bool TypesAreCompatible(Type propertyType, Type fieldType)
		{
			// Account for nullable
			if (propertyType == fieldType)
			{
				return true;
			}
			else if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && propertyType.GetGenericArguments()[0] == fieldType)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gives properties and constructor parameters a common shape for name and type matching.
		/// For a parameter, PropertyType holds the parameter's type.
		/// </summary>
		private interface IDependencyInfo
		{
			string Name { get; }
			Type PropertyType { get; }
		}
	}
}
