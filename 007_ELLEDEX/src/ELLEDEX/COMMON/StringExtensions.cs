/*
 * Adds a Contains overload that takes a StringComparison; it is true when IndexOf with that
 * comparison finds the substring at any index.
 */
using System;

namespace ELLEDEX.COMMON
{
  public static class StringExtensions
  {
    // .NET 4.0 lacks a case in-sensitive contains
    public static bool Contains(this string str, string substring, StringComparison comp)
    {
      // A null substring or an undefined comparison value throws before the search; calling it on
      // a null str throws at IndexOf.
      if (substring == null)
        throw new ArgumentNullException("substring", "substring cannot be null.");
      else if (!Enum.IsDefined(typeof(StringComparison), comp))
        throw new ArgumentException("comp is not a member of StringComparison", "comp");
      return str.IndexOf(substring, comp) >= 0;
    }
  }
}
