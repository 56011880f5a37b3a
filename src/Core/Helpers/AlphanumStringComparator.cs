/*
 * Compares strings in natural order, so numbers inside text sort by value and "file9" comes before
 * "file10". Each string is cut into alternating runs of digits and non-digits. Runs at the same
 * position are compared pair by pair: digit runs as 64-bit integers, other runs ordinally, and the
 * first unequal pair decides. DateTime and decimal pairs skip this and use their own CompareTo.
 * The string IComparer wrapper delegates to the non-generic class, and the generic class repeats
 * the same logic over boxed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DORNEFEN.Core.Helpers;

public class AlphanumStringComparator : IComparer<string>
{
    /// <summary>
    /// Delegates to the non-generic comparator and creates a new instance on every call.
    /// </summary>
    public int Compare(string x, string y)
    {
        var comparer = new AlphanumComparator();
        return comparer.Compare(x, y);
    }


    /// <summary>
    /// Returns x only when it sorts strictly after y; on a tie or when y is greater, y is returned.
    /// For example, "a2" against "a10" gives "a10".
    /// </summary>
    public static string Hoogste(string x, string y)
    {
        var comparer = new AlphanumStringComparator();
        var result = comparer.Compare(x, y);
        if (result > 0)
            return x;
        else
        {
            return y;
        }
    }
}

public class AlphanumComparator : IComparer
{
    /// <summary>
    /// Mixed input follows these rules: matching DateTime or decimal pairs compare by value, a null
    /// x against a string gives -1, and a string x against null gives 1. Any other non-string pair
    /// returns 0, including DateTime against decimal.
    /// </summary>
    public int Compare(object x, object y)
    {
        if (x is DateTime && y is DateTime)
        {
            var dx = (DateTime)x;
            return dx.CompareTo((DateTime)y);
        }

        if (x is decimal && y is decimal)
        {
            return ((decimal)x).CompareTo((decimal)y);
        }

        var s1 = x as string;
        if (s1 == null)
        {
            // A null x sorts before a string, but null against null or against a non-string counts
            // as equal.
            return x == null && y is string ? -1 : 0;
        }

        var s2 = y as string;
        if (s2 == null)
        {
            return y == null ? 1 : 0;
        }

        // The two markers move independently because runs at the same position can differ in
        // length, as in "ab12" against "abc3".
        var len1 = s1.Length;
        var len2 = s2.Length;
        var marker1 = 0;
        var marker2 = 0;

        // Walk through two the strings with two markers.
        while (marker1 < len1 && marker2 < len2)
        {
            var ch1 = s1[marker1];
            var ch2 = s2[marker2];

            // Some buffers we can build up characters in for each chunk.
            var space1 = new char[len1];
            // loc1 and loc2 count how many characters of the fresh buffers belong to the current
            // run. Each buffer is sized to its whole string because a run can span all of it.
            var loc1 = 0;
            var space2 = new char[len2];
            var loc2 = 0;

            // Walk through all following characters that are digits or
            // characters in BOTH strings starting at the appropriate marker.
            // Collect char arrays.
            do
            {
                // A run goes on while each next character has the same digit-ness as the run's
                // first character. Reaching the end of the string breaks out before that test, so
                // the last character is still kept. Example: from marker 0 in "file10", the run is
                // "file" and marker1 stops at 4, on the '1'.
                space1[loc1++] = ch1;
                marker1++;

                if (marker1 < len1)
                {
                    ch1 = s1[marker1];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

            // The second string is collected the same way with its own marker, so the two runs can
            // end at different offsets.
            do
            {
                space2[loc2++] = ch2;
                marker2++;

                if (marker2 < len2)
                {
                    ch2 = s2[marker2];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

            // If we have collected numbers, compare them numerically.
            // Otherwise, if we have strings, compare them alphabetically.
            var str1 = new string(space1, 0, loc1);
            var str2 = new string(space2, 0, loc2);

            int result;

            // Runs are compared as numbers only when both are digit runs. A digit run against a
            // letter run is compared ordinally, which puts ASCII digits before letters.
            if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
            {
                try
                {
                    // Leading zeros vanish here, so "007" and "7" compare equal at this step and
                    // the loop moves on to the next run.
                    var thisNumericChunk = long.Parse(str1);
                    var thatNumericChunk = long.Parse(str2);
                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                catch
                {
                    // long.Parse throws for values above long.MaxValue and for characters outside
                    // 0-9 that char.IsDigit still accepts. Such runs are then compared as ordinal
                    // text.
                    result = string.Compare(str1, str2, StringComparison.Ordinal);
                }
            }
            else
            {
                result = string.Compare(str1, str2, StringComparison.Ordinal);
            }

            // The first unequal pair of runs decides the order. Equal pairs continue the loop,
            // with both markers already past their runs.
            if (result != 0)
            {
                return result;
            }
        }

        // When one string runs out and all runs so far were equal, the longer original string
        // sorts after. For example, "a1" against "a01" compares "a"="a" and 1=1, then returns 2 -
        // 3 = -1.
        return len1 - len2;
    }
}

/// <summary>
/// Uses the same algorithm as the non-generic comparator on boxed TCompareType values. For value
/// types other than DateTime and decimal, such as int, every pair compares as 0 because neither
/// side is a string.
/// </summary>
public class AlphanumComparator<TCompareType> : IComparer<TCompareType>
{
    public int Compare(TCompareType tx, TCompareType ty)
    {
        // Boxing lets the type tests and the as-string cast work for any TCompareType.
        object x = tx; object y = ty;
        if (x is DateTime && y is DateTime)
        {
            var dx = (DateTime)x;
            return dx.CompareTo((DateTime)y);
        }

        if (x is decimal && y is decimal)
        {
            return ((decimal)x).CompareTo((decimal)y);
        }

        var s1 = x as string;
        if (s1 == null)
        {
            return x == null && y is string ? -1 : 0;
        }

        var s2 = y as string;
        if (s2 == null)
        {
            return y == null ? 1 : 0;
        }

        var len1 = s1.Length;
        var len2 = s2.Length;
        var marker1 = 0;
        var marker2 = 0;

        // Walk through two the strings with two markers.
        while (marker1 < len1 && marker2 < len2)
        {
            var ch1 = s1[marker1];
            var ch2 = s2[marker2];

            // Some buffers we can build up characters in for each chunk.
            var space1 = new char[len1];
            var loc1 = 0;
            var space2 = new char[len2];
            var loc2 = 0;

            // Walk through all following characters that are digits or
            // characters in BOTH strings starting at the appropriate marker.
            // Collect char arrays.
            do
            {
                space1[loc1++] = ch1;
                marker1++;

                if (marker1 < len1)
                {
                    ch1 = s1[marker1];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

            do
            {
                space2[loc2++] = ch2;
                marker2++;

                if (marker2 < len2)
                {
                    ch2 = s2[marker2];
                }
                else
                {
                    break;
                }
            } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

            // If we have collected numbers, compare them numerically.
            // Otherwise, if we have strings, compare them alphabetically.
            var str1 = new string(space1, 0, loc1);
            var str2 = new string(space2, 0, loc2);

            int result;

            if (char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
            {
                try
                {
                    var thisNumericChunk = long.Parse(str1);
                    var thatNumericChunk = long.Parse(str2);
                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                catch
                {
                    result = string.Compare(str1, str2, StringComparison.Ordinal);
                }
            }
            else
            {
                result = string.Compare(str1, str2, StringComparison.Ordinal);
            }

            if (result != 0)
            {
                return result;
            }
        }

        return len1 - len2;
    }
}
