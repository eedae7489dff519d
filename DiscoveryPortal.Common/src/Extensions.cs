/*
 * Adds string and sequence helpers: appending a trailing backslash, and picking one element from a
 * sequence, where TryGetFirst lets a caller transform settle ties and TryGetSingle needs exactly
 * one match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace DiscoveryPortal.Common
{
    public static class Extensions
    {
        public static string AddBackslash(this string s)
        {
            if(s == null)
            {
                return s;
            }
            // Only a backslash counts, so a path ending in a forward slash still gets one.
            if(!s.EndsWith("\\"))
            {
                return s + "\\";
            }
            return s;
        }

        public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<IEnumerable<T>, IEnumerable<T>> transform, out T result)
        {
            result = default(T);
            // Every element is a candidate here.
            return source.TryGetFirst(t => true, transform, out result);
        }

        public static bool TryGetFirst<T>(this IEnumerable<T> source,
                                          Func<T, bool> predicate,
                                          Func<IEnumerable<T>, IEnumerable<T>> transform
                                         , out T result)
        {
            result = default(T);

            var filtered = source.Where(predicate).ToList();
            if(!filtered.Any())
            {
                return false;
            }
            // A lone match returns at once, and transform is never called.
            if(filtered.Count() == 1)
            {
                result = filtered.First();
                return true;
            }
            // With several matches, transform's first element wins; if transform returns nothing,
            // result stays default.
            filtered = transform(filtered).ToList();
            if(filtered.Any())
            {
                result = filtered.First();
                return true;
            }
            return false;
        }

        public static bool TryGetSingle<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T result)
        {
            result = default(T);

            source.ToList();
            // Zero or several matches give false, leaving result at default.
            if(source.Count(predicate) == 1)
            {
                result = source.Single(predicate);
                return true;
            }
            return false;
        }
    }
}
