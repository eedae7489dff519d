// Stand-in for AutoMapper's static Mapper (AutoMapper 4.x API: CreateMap<TSource, TDestination>()
// then Map<TSource, TDestination>(source)). A map copies every public readable property of the
// source onto the destination's public writable property of the same name and an assignable type,
// as AutoMapper's flattening-free default convention does.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace AutoMapper
{
    public class AutoMapperMappingException : Exception
    {
        public AutoMapperMappingException(string message) : base(message) { }
    }

    public interface IMappingExpression<TSource, TDestination>
    {
    }

    public static class Mapper
    {
        private sealed class MappingExpression<TSource, TDestination> : IMappingExpression<TSource, TDestination>
        {
        }

        private static readonly ConcurrentDictionary<Tuple<Type, Type>, Tuple<PropertyInfo, PropertyInfo>[]> Maps =
            new ConcurrentDictionary<Tuple<Type, Type>, Tuple<PropertyInfo, PropertyInfo>[]>();

        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            Maps[Tuple.Create(typeof(TSource), typeof(TDestination))] = BuildPairs(typeof(TSource), typeof(TDestination));
            return new MappingExpression<TSource, TDestination>();
        }

        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            if (!Maps.TryGetValue(Tuple.Create(typeof(TSource), typeof(TDestination)), out var pairs))
                throw new AutoMapperMappingException($"Missing type map configuration: {typeof(TSource).Name} -> {typeof(TDestination).Name}");
            if (source == null)
                return default(TDestination);
            var destination = Activator.CreateInstance<TDestination>();
            foreach (var pair in pairs)
                pair.Item2.SetValue(destination, pair.Item1.GetValue(source, null), null);
            return destination;
        }

        private static Tuple<PropertyInfo, PropertyInfo>[] BuildPairs(Type source, Type destination)
        {
            var sourceProps = source.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
            return destination.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name).Select(g => g.First())
                .Where(p => sourceProps.ContainsKey(p.Name) && p.PropertyType.IsAssignableFrom(sourceProps[p.Name].PropertyType))
                .Select(p => Tuple.Create(sourceProps[p.Name], p))
                .ToArray();
        }
    }
}
