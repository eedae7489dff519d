/*
 * Changes the case of only the first character of a string and leaves the rest untouched.
 */
namespace DiscoveryPortal.Infrastructure.Util
{
  using System;

  public static class StringExtensions
  {

    public static string ToLowerFirstChar(this string input)
    {
      string newString = input;
      // Null or empty input is returned unchanged, as is input whose first character already has
      // the target case or is not a letter.
      if(!string.IsNullOrEmpty(newString) && Char.IsUpper(newString[0]))
        newString = Char.ToLower(newString[0]) + newString.Substring(1);
      return newString;
    }

    public static string ToUpperFirstChar(this string input)
    {
      string newString = input;
      if(!string.IsNullOrEmpty(newString) && Char.IsLower(newString[0]))
        newString = Char.ToUpper(newString[0]) + newString.Substring(1);
      return newString;
    }
  }
}
