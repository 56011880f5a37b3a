/*
 * Tests the date helpers under nl-NL, set for each test and restored in Dispose, because parsing
 * and short date strings depend on the culture. CompleteDate fills missing parts of a typed date
 * from a reference date and a pattern. The holiday checks rest on the Easter computation, and the
 * week helpers follow ISO 8601 with Monday first. The rounding helpers snap DateTime and TimeSpan
 * values to minute intervals in a chosen direction.
 */
using System.Globalization;
using DORNEFEN.Core.Helpers;
using DORNEFEN.Extensions;
using Xunit;
using static DORNEFEN.Extensions.TimeSpanEx;

namespace DORNEFEN.Tests.Helpers;

public class DateTimeTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so this holds the culture in place
    /// before nl-NL replaces it.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    public DateTimeTests() => CultureInfo.CurrentCulture = new CultureInfo("nl-NL");

    public void Dispose() => CultureInfo.CurrentCulture = _culture;

    [Fact]
    public void CompletesTypedDateAndFindsHolidaysAndWeeks()
    {
        // The blank year positions are filled from the reference date's year.
        Assert.True(DateTimeHelper.CompleteDate("15-04-    ", new DateTime(2026, 3, 10), "dd-MM-yyyy", out var datum));
        Assert.Equal(new DateTime(2026, 4, 15), datum);
        Assert.Equal(new DateTime(2026, 4, 5), DateTimeHelper.EerstePaasdag(2026));
        // Ascension Day falls 39 days after Easter Sunday; a time of day does not stop the match.
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 5, 14, 10, 0, 0))); // Hemelvaart
        Assert.Equal(16, new DateTime(2026, 4, 15).GetWeekNummer());
        // 8 min 40 s into the quarter is past its 7.5 minute midpoint, so Round goes up.
        Assert.Equal(new DateTime(2026, 6, 15, 10, 15, 0),
            new DateTime(2026, 6, 15, 10, 8, 40).RoundDateToMinuteInterval(15, RoundingDirection.Round));
    }

    [Fact]
    public void CompletesDatesAndTimes()
    {
        var nu = new DateTime(2026, 2, 10);
        // Four bare digits are read as day and month, with the year from the reference date.
        Assert.True(DateTimeHelper.CompleteDate("1504", nu, "dd-MM-yyyy", out var d));
        Assert.Equal(new DateTime(2026, 4, 15), d);
        Assert.True(DateTimeHelper.CompleteDate("01-12-2027", nu, "dd-MM-yyyy", out d)); // complete: kept
        Assert.Equal(new DateTime(2027, 12, 1), d);
        Assert.True(DateTimeHelper.CompleteDate("05-01-    ", nu, "d-M-yyyy", out d)); // pattern widened to dd-MM-yyyy
        Assert.Equal(new DateTime(2026, 1, 5), d);
        Assert.False(DateTimeHelper.CompleteDate("31", nu, "dd-MM-yyyy", out _)); // 31 February
        Assert.False(DateTimeHelper.CompleteDate("31", nu, "ddMMyyyy", out _)); // no separator
        // Three digits read as h mm: 930 becomes 09:30.
        Assert.True(DateTimeHelper.CompleteTimeStringRight("930", out var t));
        Assert.Equal("09:30", t);
        // Hour 25 is out of range.
        Assert.False(DateTimeHelper.CompleteTimeStringRight("25:00", out _));
        Assert.True(DateTimeHelper.CompleteTimeString("14:  ", out t));
        // Only the hour is asserted; the filled-in minutes are left unchecked.
        Assert.StartsWith("14:", t);
        // The date text comes from the culture's short date format, so this relies on nl-NL.
        Assert.Equal(new DateTime(2026, 5, 3, 8, 15, 0), DateTimeHelper.CombineDateAndTime(new DateTime(2026, 5, 3).ToShortDateString(), "08:15"));
    }

    /// <summary>
    /// IsPasen is asked at noon, so it has to compare the date part only.
    /// </summary>
    [Theory]
    [InlineData(2024, 3, 31)]
    [InlineData(2025, 4, 20)]
    [InlineData(1981, 4, 19)] // f == 24
    [InlineData(1954, 4, 18)] // f == 25 and a > 11
    public void EasterSunday(int year, int month, int day)
    {
        Assert.Equal(new DateTime(year, month, day), DateTimeHelper.EerstePaasdag(year));
        Assert.True(DateTimeHelper.IsPasen(new DateTime(year, month, day, 12, 0, 0)));
    }

    [Fact]
    public void HolidaysAndSundays()
    {
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 4, 6)));   // Paasmaandag
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 5, 25)));  // Pinkstermaandag
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 4, 27)));  // Koningsdag
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 12, 26)));
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2025, 5, 5)));   // lustrum
        // The same day a year later is no lustrum year and falls on a weekday, so it is not a
        // holiday.
        Assert.False(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 5, 5)));
        Assert.True(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 3, 8)));   // Sunday
        Assert.False(DateTimeHelper.IsZonOfFeestdag(new DateTime(2026, 3, 9)));
    }

    [Theory]
    [InlineData("2026-01-01")] // Thursday: week 1
    [InlineData("2027-01-01")] // week 53 of the year before
    [InlineData("2026-12-31")] // week 53
    [InlineData("2024-12-30")] // week 1 of the next year
    [InlineData("2021-01-04")] // year starting on Friday
    public void WeekNumberIsIso(string date)
    {
        var d = DateTime.Parse(date, CultureInfo.InvariantCulture);
        // ISOWeek from the BCL is the reference, so the days around New Year must agree with it.
        Assert.Equal(ISOWeek.GetWeekOfYear(d), d.GetWeekNummer());
    }

    [Theory]
    [InlineData("2026-03-18", "2026-03-16")] // 1 January in week 1
    [InlineData("2021-03-17", "2021-03-15")] // 1 January in last year's week 53
    [InlineData("2023-03-15", "2023-03-13")] // 1 January on a Sunday
    [InlineData("2021-01-01", "2020-12-28")] // in last year's week 53
    [InlineData("2019-12-31", "2019-12-30")] // in next year's week 1
    public void FirstAndLastDayOfWeek(string date, string monday)
    {
        var d = DateTime.Parse(date, CultureInfo.InvariantCulture);
        var m = DateTime.Parse(monday, CultureInfo.InvariantCulture);
        Assert.Equal(m, d.GetFirstDayDateOfWeek());
        Assert.Equal(m.AddDays(6), d.GetLastDayDateOfWeek());
        // Fifteen hours are added, yet midnight on Monday comes back: StartVanDezeWeek drops the
        // time.
        Assert.Equal(m, d.AddHours(15).StartVanDezeWeek());
    }

    [Fact]
    public void RoundsTimes()
    {
        var t = new TimeSpan(10, 7, 30);
        // 7 min 30 s is under half of 15 minutes, so it goes down to the hour.
        Assert.Equal(new TimeSpan(10, 0, 0), t.RoundDateToMinuteInterval(15, RoundingDirection.Round));
        Assert.Equal(new TimeSpan(10, 15, 0), t.RoundDateToMinuteInterval(15, RoundingDirection.RoundUp));
        Assert.Equal(new TimeSpan(10, 0, 0), new TimeSpan(10, 14, 59).RoundDateToMinuteInterval(15, RoundingDirection.RoundDown));
        // Rounding up from 50 minutes crosses into the next hour.
        Assert.Equal(new TimeSpan(11, 0, 0), new TimeSpan(10, 50, 0).RoundDateToMinuteInterval(15, RoundingDirection.RoundUp));
        // RoundUp leaves 10:00:30 unchanged: a time in the first minute of an interval is not
        // moved.
        Assert.Equal(new TimeSpan(10, 0, 30), new TimeSpan(10, 0, 30).RoundDateToMinuteInterval(15, RoundingDirection.RoundUp));
        // A zero interval returns the value as it is.
        Assert.Equal(t, t.RoundDateToMinuteInterval(0, RoundingDirection.RoundUp));
        // Rounding up near midnight rolls into the next day.
        Assert.Equal(new DateTime(2026, 6, 16), new DateTime(2026, 6, 15, 23, 50, 0).RoundDateToMinuteInterval(15, RoundingDirection.RoundUp));
        // Any leftover seconds push the minute up by one.
        Assert.Equal(new DateTime(2026, 6, 15, 10, 16, 0), new DateTime(2026, 6, 15, 10, 15, 30).RondMinutenNaarBovenAfBehalveNaarMiddernacht());
        var laat = new DateTime(2026, 6, 15, 23, 59, 30, 250);
        // In the last minute before midnight the value stays, so it never rolls into the next day.
        Assert.Equal(laat, laat.RondMinutenNaarBovenAfBehalveNaarMiddernacht());
    }

    [Fact]
    public void IntervalsDaysOfMonthAndCodes()
    {
        var d = new DateTime(2026, 3, 8, 12, 0, 0); // second Sunday of March 2026
        // U is hours, M minutes and S seconds; any other code returns the date unchanged.
        Assert.Equal(d.AddHours(2), d.AddInterval("U", 2));
        Assert.Equal(d.AddMinutes(2), d.AddInterval("M", 2));
        Assert.Equal(d.AddSeconds(2), d.AddInterval("S", 2));
        Assert.Equal(d, d.AddInterval("X", 2));
        // The first argument picks the weekday (2 Tuesday, 5 Friday, 7 Sunday here), the second
        // the occurrence in the month.
        Assert.True(d.IsSpecifiekeDagVanDeMaand(7, 2));
        Assert.False(d.IsSpecifiekeDagVanDeMaand(7, 1));
        Assert.True(new DateTime(2026, 3, 10).IsSpecifiekeDagVanDeMaand(2, 2));  // second Tuesday
        // The 27th is the fourth Friday but also the last, and occurrence 5 matches the last one.
        Assert.True(new DateTime(2026, 3, 27).IsSpecifiekeDagVanDeMaand(5, 5));  // last Friday
        Assert.False(new DateTime(2026, 3, 20).IsSpecifiekeDagVanDeMaand(5, 5));
        Assert.True(new DateTime(2026, 3, 7).IsSpecifiekeDagVanDeMaand(10, 1));  // first Saturday
        Assert.False(new DateTime(2026, 3, 10).IsSpecifiekeDagVanDeMaand(8, 2)); // not a Monday
        // 1 asks for the month's last Monday.
        Assert.Equal(new DateTime(2026, 3, 30), new DateTime(2026, 3, 5).LaatsteSpecifiekeDagVanDeMaand(1));
        Assert.Equal("C3", new DateTime(2026, 1, 14).NaarWeekEnDagCode());
        Assert.Equal("CC3", new DateTime(2026, 7, 15).NaarWeekEnDagCode());
        // False changes only the leading letter of the code for the same date.
        Assert.Equal("AC3", new DateTime(2026, 7, 15).NaarWeekEnDagCode(false));
        // Monday-based numbering: Sunday is 7.
        Assert.Equal(7, d.DagVanDeWeek());
    }
}
