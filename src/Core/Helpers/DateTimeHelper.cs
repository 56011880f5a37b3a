/*
 * Completes partly typed date and time text. The typed characters are laid over the current date
 * or time, formatted with the same pattern, and the result is checked with exact parsing.
 * CompleteDate and CompleteTime parse the text built by CompleteDateString and CompleteTimeString.
 * FixPattern and GetSeparator shape the pattern so that typed digits line up with its character
 * slots. The class also computes a March or April date from the year using integer arithmetic, and
 * tests whether a date is a Sunday or one of a set of dates derived from that date and the
 * calendar.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DORNEFEN.Core.Helpers;

public static class DateTimeHelper
{
    /// <summary>
    /// Builds the completed text first and parses it with the same pattern. On a false result,
    /// dateTime is left at DateTime.MinValue in both branches.
    /// </summary>
    public static bool CompleteDate(string date, DateTime currentDate, string pattern, out DateTime dateTime)
    {
        string completedDate;
        if (CompleteDateString(date, currentDate, pattern, out completedDate))
        {
            return DateTime.TryParseExact(completedDate, pattern, null, DateTimeStyles.None, out dateTime);
        }
        else
        {
            dateTime = DateTime.MinValue;
            return false;
        }
    }
    /// <summary>
    /// Precondition: the date without its separators must fit into the pattern's letter slots, or
    /// GetDateArray writes past its array. Example with pattern dd-MM-yyyy and input "12": the slot
    /// array becomes "12-  -    " and copying stops at the first blank, so the result keeps day 12
    /// and takes month and year from currentDate.
    /// </summary>
    public static bool CompleteDateString(string date, DateTime currentDate, string pattern, out string completedDate)
    {
        completedDate = date;
        pattern = FixPattern(pattern);
        // Input with no blanks and the full pattern length is returned unchanged, without being
        // parsed.
        if (!date.Contains(" ") && date.Length == pattern.Length) return true;
        char[] dateArray = GetDateArray(date, pattern);
        // Null means the pattern did not yield a separator character.
        if (dateArray == null) return false;
        char[] currentDateArray = currentDate.ToString(pattern).ToCharArray();
        for (int index = 0; index < dateArray.Length; ++index)
        {
            if (dateArray[index] == ' ')
                break;
            currentDateArray[index] = dateArray[index];
        }

        completedDate = new string(currentDateArray);
        return IsValidDate(completedDate, pattern);
    }

    /// <summary>
    /// Lays the typed characters over DateTime.Now formatted as HH:mm, the same way as for dates.
    /// Characters up to the first blank replace the leading positions, so "14:  " keeps the current
    /// minutes.
    /// </summary>
    public static bool CompleteTimeString(string time, out string completedTime)
    {
        completedTime = time;
        if (!time.Contains(" ") && time.Length == 5) return true;
        char[] currentDateArray = DateTime.Now.ToString("HH:mm").ToCharArray();
        char[] timeArray = time.ToCharArray();
        for (int index = 0; index < timeArray.Length; ++index)
        {
            if (timeArray[index] == ' ')
                break;
            currentDateArray[index] = timeArray[index];
        }

        completedTime = new string(currentDateArray);
        return IsValidTime(completedTime);
    }

	/// <summary>
	/// Right-aligned variant: the colon is removed and the digits are padded on the left to four,
	/// so "930" becomes "0930" and then "09:30". A complete five-character entry without blanks is
	/// only validated.
	/// </summary>
	public static bool CompleteTimeStringRight(string time, out string completedTime)
	{
        string timeCalc = time.Replace(":", "").Trim();
		completedTime = time;
		if (!time.Contains(" ") && time.Length == 5) return IsValidTime(completedTime);
        timeCalc = timeCalc.PadLeft(4, '0');
		char[] currentDateArray = DateTime.Now.ToString("00:00").ToCharArray();
        char[] timeArray = timeCalc.ToCharArray();
        currentDateArray[0] = timeArray[0];
		currentDateArray[1] = timeArray[1];
		currentDateArray[3] = timeArray[2];
		currentDateArray[4] = timeArray[3];

		completedTime = new string(currentDateArray);
		return IsValidTime(completedTime);
	}
    /// <summary>
    /// The completed time is parsed on DateTime.MinValue's date, so only Hour and Minute of the
    /// result carry meaning.
    /// </summary>
    public static bool CompleteTime(string time, out DateTime completedTime)
    {
        string completedTimeString;
        if (CompleteTimeString(time, out completedTimeString))
        {
            string completedDateTime = $"{DateTime.MinValue.Year.ToString("0000")}-{DateTime.MinValue.Month.ToString("00")}-{DateTime.MinValue.Day.ToString("00")} {completedTimeString}";
            return DateTime.TryParseExact(completedDateTime, "yyyy-MM-dd HH:mm", null, DateTimeStyles.None, out completedTime);
        }
        else
        {
            completedTime = DateTime.MinValue;
            return false;
        }
    }
    /// <summary>
    /// Only 8-character patterns are changed: every d or M run is widened to two letters, so
    /// d-M-yyyy becomes dd-MM-yyyy and each typed digit gets its own slot.
    /// </summary>
    public static string FixPattern(string pattern)
    {
        if (pattern.Length != 8) return pattern;
        pattern = Regex.Replace(pattern, "d+", "dd");
        pattern = Regex.Replace(pattern, "M+", "MM");
        return pattern;
    }
    /// <summary>
    /// Turns every letter of the fixed pattern into a blank, then writes the typed characters into
    /// those blanks in order, stepping over separator positions. Separators in date are removed
    /// first, so only the typed content is placed.
    /// </summary>
    private static char[] GetDateArray(string date, string pattern)
    {
        char[] dateArray = Regex.Replace(FixPattern(pattern), "[A-Za-z]", " ").ToCharArray();
        string separator = GetSeparator(pattern);
        if (separator.Length != 1) return null;
        char separatorChar = separator.ToCharArray()[0];
        date = date.Replace(separator, string.Empty);
        char[] charDateArray = date.ToArray();
        int arrayIndex = 0;

        for (int dateIndex = 0; dateIndex < date.Length; ++dateIndex)
        {
            if (dateArray[arrayIndex] == separatorChar)
                ++arrayIndex;
            dateArray[arrayIndex++] = charDateArray[dateIndex];
        }

        return dateArray;
    }

    /// <summary>
    /// Strips digits, letters and spaces from the pattern and returns the first leftover character,
    /// but only when at least two are left. So dd-MM-yyyy gives "-", while yyyyMMdd gives an empty
    /// string.
    /// </summary>
    private static string GetSeparator(string pattern)
    {
        string result = Regex.Replace(pattern, @"[\d]", string.Empty);
        result = Regex.Replace(result, "[A-Za-z]", string.Empty);
        result = result.Replace(" ", string.Empty);
        return result.Length > 1 ? result.Substring(0, 1) : string.Empty;
    }

    public static bool IsValidDate(string date, string pattern)
    {
        return DateTime.TryParseExact(date, pattern, null, DateTimeStyles.None, out _);
    }

    /// <summary>
    /// Puts DateTime.MinValue's date in front so that TryParseExact checks only the hours and
    /// minutes against HH:mm.
    /// </summary>
    public static bool IsValidTime(string time)
    {
        string completedTime = $"{DateTime.MinValue.Year.ToString("0000")}-{DateTime.MinValue.Month.ToString("00")}-{DateTime.MinValue.Day.ToString("00")} {time}";
        return DateTime.TryParseExact(completedTime, "yyyy-MM-dd HH:mm", null, DateTimeStyles.None, out _);
    }

    /// <summary>
    /// Parse failures are not reported. A date that fails to parse leaves year 1, month 1, day 1,
    /// and a time that fails gives 00:00, both from DateTime.MinValue.
    /// </summary>
    public static DateTime CombineDateAndTime(string date, string time)
    {
        DateTime datum;
        DateTime.TryParseExact(date, DateTimeFormatInfo.CurrentInfo.ShortDatePattern, null, DateTimeStyles.None, out datum);
        DateTime tijd;
        CompleteTime(time, out tijd);
        return new DateTime(datum.Year, datum.Month, datum.Day, tijd.Hour, tijd.Minute, 0);
    }
	/// <summary>
	/// Matches month and day only, so the time of day plays no part.
	/// </summary>
	public static bool IsPasen(DateTime date)
	{
        DateTime paasdag = EerstePaasdag(date.Year);
        return (date.Month == paasdag.Month && date.Day == paasdag.Day);
	}
	/// <summary>
	/// Uses integer-only arithmetic. a is year % 19 plus one, b is the century plus one, c and d
	/// depend only on b, and e mixes the year with c. f is bumped when it equals 24, or 25 with a
	/// above 11. g = 44 - f is kept between 21 and 50. h lies one to seven days after g, and a
	/// value above 31 rolls into April, so h = 35 gives April day 4.
	/// </summary>
	public static DateTime EerstePaasdag(int year)
	{
		int m = 3;
		int a = year % 19 + 1;
		int b = year / 100 + 1;
		int c = 3 * b / 4 - 12;
		int d = (8 * b + 5) / 25 - 5;
		int e = 5 * year / 4 - c - 10;

		int f = (11 * a + 20 + d - c) % 30;
		if (f == 24)
		{
			f += 1;
		}
		if ((f == 25) && (a > 11))
		{
			f += 1;
		}
		int g = 44 - f;
		if (g < 21)
		{
			g += 30;
		}
		int h = g + 7 - (e + g) % 7;
		if (h > 31)
		{
			h -= 31;
			m = 4;
		}

		return new DateTime(year, m, h);
	}

	/// <summary>
	/// Time is dropped so the DateTime.Equals checks compare calendar days. The result is true for
	/// Sundays, for the computed day itself and days 1, 39 and 50 after it, and for four fixed
	/// month-day pairs. It is also true for 5 May, but only in years divisible by five.
	/// </summary>
	public static bool IsZonOfFeestdag(DateTime date)
    {
        // Geen tijd. Zon kan niet worden gekalculeerd zonder tijd
        var datum = new DateTime(date.Year, date.Month, date.Day);
        var paasdag = EerstePaasdag(datum.Year);
		DateTime paasMaandag = paasdag.AddDays(1);   // Paasmaandag
		DateTime hemelvaart = paasdag.AddDays(39); // Hemelvaartsdag
		DateTime pinksteren = paasdag.AddDays(50); // Pinksterdag
		DateTime nieuwjaarsdag = new DateTime(datum.Year, 1, 1);
		DateTime kerstmis1 = new DateTime(datum.Year, 12, 25);
        DateTime kerstmis2 = new DateTime(datum.Year, 12, 26);
		DateTime koningsdag = new DateTime(datum.Year, 4, 27);
		DateTime bevrijdingsdag = new DateTime(datum.Year, 5, 5);
		// A year such as 2030 turns on the extra check; 2031 does not.
		bool isLustrum = (datum.Year %5 == 0? true: false); // controle lustrum

        return (
            DateTime.Equals(datum, paasdag)
            || DateTime.Equals(datum, paasMaandag)
            || DateTime.Equals(datum, hemelvaart)
            || DateTime.Equals(datum, pinksteren)
            || DateTime.Equals(datum, nieuwjaarsdag)
            || DateTime.Equals(datum, kerstmis1)
            || DateTime.Equals(datum, kerstmis2)
            || DateTime.Equals(datum, koningsdag)
            || (isLustrum == true && DateTime.Equals(datum, bevrijdingsdag))
            || date.DayOfWeek == DayOfWeek.Sunday
            );
	}

}
