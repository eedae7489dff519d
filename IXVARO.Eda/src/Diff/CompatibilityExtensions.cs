/*
 * Adapts list splicing and end-index substring calls onto List<T> and string.Substring.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IXVARO.Eda.Diff
{
  [ExcludeFromCodeCoverage]
  internal static class CompatibilityExtensions
  {
    public static List<T> Splice<T>(this List<T> input, int start, int count, params T[] objects)
    {
      List<T> removed = input.GetRange(start, count);
      input.RemoveRange(start, count);
      input.InsertRange(start, objects);
      return removed;
    }

    public static string JavaSubstring(this string s, int begin, int end)
    {
      // Turns the exclusive end index into a length: begin 2, end 5 takes 3 characters.
      return s.Substring(begin, end - begin);
    }
  }
}
