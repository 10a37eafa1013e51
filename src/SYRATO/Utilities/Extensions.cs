/*
 * Provides string and sequence helpers: null-or-empty checks, default replacement, lenient number
 * parsing, null tests, and a sliding-window search for runs of matching items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYRATO.Utilities
{
    public static class Extensions
    {

        /// <summary>
        /// using to check if string is empty
        /// </summary>
        /// <param name="source">input string</param>
        /// <returns>true if string is empty</returns>
        public static bool IsNullOrEmpty(this string source)
        {
            return string.IsNullOrEmpty(source);
        }
        public static IEnumerable<IEnumerable<T>> FindConsecutiveGroups<T>(
       this IEnumerable<T> sequence,
       Predicate<T> predicate,
       int count)
        {
            // Slides a window of count items one step at a time and yields each window whose items
            // all match; for T,T,T,T with count 3 it yields two overlapping windows.
            while (sequence.Count() >= count)
            {
                var group = sequence.Take(count);
                if (group.Where(x => predicate(x)).Count() >= count)
                    yield return group;

                sequence = sequence.Skip(1);
            }
        }
        public static double ToNumber(this string v)
        {
            if (v.IsNullOrEmpty()) return 0;
            double num = 0;
            // TryParse leaves num at 0 when parsing fails, so text that is not a number also gives
            // 0.
            double.TryParse(v, out num);
            return num;
        }
        public static bool IsNull(this object s) { return s is null; }
        public static bool IsNotNull(this object s) { return !(s is null); }
        public static string StringValue(this string source, string replacement = "")
        {
            if (source.IsNullOrEmpty())
                return replacement;
            else
                return source;
        }
    }
}
