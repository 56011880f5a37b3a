using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

using static DORNEFEN.Extensions.TimeSpanEx;

namespace DORNEFEN.Extensions {

  [DebuggerStepThrough]
  public static class DateTimeEx {

    /// <summary>
    /// Midnight on the first day SQL Server's datetime type accepts, so the value can be stored
    /// without falling outside its range.
    /// </summary>
    public static DateTime SqlMinValue => new DateTime(SqlDateTime.MinValue.Value.Year, SqlDateTime.MinValue.Value.Month, SqlDateTime.MinValue.Value.Day, 0, 0, 0);

    /// <summary>
    /// Last second of SQL Server's last datetime day; fractional seconds are dropped, so this sits
    /// just under the type's true maximum.
    /// </summary>
    public static DateTime SqlMaxValue => new DateTime(SqlDateTime.MaxValue.Value.Year, SqlDateTime.MaxValue.Value.Month, SqlDateTime.MaxValue.Value.Day, 23, 59, 59);
    
    /// <summary>
    /// Steps back to Monday: DagVanDeWeek gives 1 for Monday and 7 for Sunday, so a Sunday moves
    /// back 6 days.
    /// </summary>
    public static DateTime StartVanDezeWeek(this DateTime dateTime) => dateTime.AddDays((dateTime.DagVanDeWeek() - 1) * -1).MetTijdBeginDag();
    
    /// <summary>
    /// DateTime.Now is read once, so the time of day comes from one moment.
    /// </summary>
    public static DateTime MetHuidigeTijd(this DateTime dateTime) => dateTime.MetTijd(DateTime.Now.TimeOfDay);

    public static DateTime MetTijdBeginDag(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);

    public static DateTime MetTijdEindDag(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
    
    public static DateTime MetTijd(this DateTime dateTime, DateTime tijd) => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, tijd.Hour, tijd.Minute, tijd.Second);

    public static DateTime MetTijd(this DateTime dateTime, TimeSpan tijd) => dateTime.MetTijdBeginDag() + tijd;
    
    public static DateTime ZonderSeconden(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);

    /// <summary>
    /// Keeps whole milliseconds and drops the sub-millisecond ticks, so values compare equal after
    /// a round trip through millisecond-precision storage.
    /// </summary>
    public static DateTime ZonderTicks(this DateTime dateTime) => new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);

    public static int TijdInMinuten(this DateTime dateTime) {
      return (dateTime.Hour * 60 + dateTime.Minute);
    }

    public static string SqlFormat = "yyyy-MM-dd HH:mm:ss";
 
    public static string ToSQLString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd HH:mm:ss");
    public static string ToSQLDateString(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd");

    /// <summary>
    /// Style 121 tells SQL Server how to read the yyyy-MM-dd HH:mm:ss text, so the result does not
    /// depend on the server's language setting.
    /// </summary>
    public static string ToSQLStringWithConvert(this DateTime dateTime) => "CONVERT(datetime, '" + dateTime.ToString("yyyy-MM-dd HH:mm:ss") + "', 121)";

    public static int GetWeekNummer(this DateTime date) {
      
			var heeftVreemdeWeek = false;
			var doy = date.DayOfYear;

			// DayOfWeek counts Sunday as 0; it is moved to 7 below so that Monday is 1 through
			// Sunday 7.
			var jan1WeekVanDag = (int)new DateTime(date.Year, 1, 1).DayOfWeek;
			var dec31WeekVanDag = (int)new DateTime(date.Year, 12, 31).DayOfWeek;

			if (jan1WeekVanDag == 0) jan1WeekVanDag = 7;

      if (dec31WeekVanDag == 0) dec31WeekVanDag = 7;

      // Day of the year of the first Monday; if 1 January is a Thursday (4), the first Monday is 8
      // - 4 = 4 January.
      var eersteMaandag1 = 8 - jan1WeekVanDag;

			// A year that starts or ends on a Thursday has a week 53, so numbers above 52 are then
			// kept.
			if (jan1WeekVanDag == 4 || dec31WeekVanDag == 4) heeftVreemdeWeek = true;

			// Whole weeks counted from the first Monday; days before it give 0 or less.
			var weekNumber = (int) Math.Ceiling((doy - eersteMaandag1) / 7.0);

			// When 1 January falls Monday to Thursday, the partial week before the first Monday
			// counts as week 1.
			if (eersteMaandag1 >= 4) weekNumber++;

      // Als het resultaat groter dan 52 is, en er is geen vreemde week, dan is het een week van volgend jaar
      if (weekNumber > 52 && heeftVreemdeWeek == false) weekNumber = 1;

      // Als het resultaat 0 is, dan is het een week van vorig jaar, dus ga het aantal weken van vorig jaar bepalen
      if (weekNumber == 0) weekNumber = new DateTime(date.Year - 1, 12, 31).GetWeekNummer(); // bepaal weeknummer van 31-12 vorig jaar

      return weekNumber;
    }

    /// <summary>
    /// Geef de eerste dag van de huidige week tot middernacht
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static DateTime GetFirstDayDateOfWeek(this DateTime dateTime) => GetDateFromWeekNummer(dateTime);

    public static DateTime GetLastDayDateOfWeek(this DateTime dateTime) {
      var date = GetDateFromWeekNummer(dateTime);
      date = date.AddDays(6);
      return date;
    }
      
    /// <summary>
    /// The default -1 means "use the week number of dateTime itself".
    /// </summary>
    public static DateTime GetDateFromWeekNummer(DateTime dateTime, int weekOfYear = -1) {

      if (weekOfYear == -1) weekOfYear = dateTime.GetWeekNummer();

      // First day of the year that the week belongs to: early January can be in last year's week
      // 52 or 53, late December in next year's week 1.
      var jaar = dateTime.Month == 1 && weekOfYear > 50 ? dateTime.Year - 1 : dateTime.Month == 12 && weekOfYear == 1 ? dateTime.Year + 1 : dateTime.Year;
      DateTime jan1 = new DateTime(jaar, 1, 1);

      // Correction between first day of year and first day of configured week
      int corr = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - (int)jan1.DayOfWeek;
      // A positive corr would fall after 1 January, so step back a week to the start of 1 January's week.
      DateTime firstWeekDay = jan1.AddDays(corr > 0 ? corr - 7 : corr);

      // Check if the first (mostly incomplete) week 
      // counts as week 1 or is counted as "last week of last year"
      int weekNum = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(jan1, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
      // Culture-dependent: when 1 January is already in week 1, the week-1 start is firstWeekDay
      // itself, so the offset is one week less.
      if (weekNum <= 1) {
        weekOfYear -= 1;
      }
      return firstWeekDay.AddDays(weekOfYear * 7);
    }

    /// <summary>
    /// Seconds are kept by the TimeSpan rounding and copied here; sub-second parts are dropped.
    /// </summary>
    public static DateTime RoundDateToMinuteInterval(this DateTime datetime, int minuteInterval, RoundingDirection direction) {
      var newTime = datetime.TimeOfDay.RoundDateToMinuteInterval(minuteInterval, direction);
      return new DateTime(datetime.Year, datetime.Month, datetime.Day, newTime.Hours, newTime.Minutes, newTime.Seconds).AddDays(newTime.Days);
    }

    /// <summary>
    /// Example: week 3 on a Wednesday gives "C3"; week 29 gives "BB" + day when dubbel, "AC" + day
    /// otherwise.
    /// </summary>
    public static string NaarWeekEnDagCode(this DateTime datetime, bool dubbel = true) {
      var week = datetime.GetWeekNummer();
      string weekLetters = dubbel ? week.NaarLettersDubbel() : week.NaarLetters();
      int dag = datetime.DagVanDeWeek();

      return $"{weekLetters}{dag}";
    }

    /// <summary>
    /// Monday is 1 and Sunday is 7, unlike DayOfWeek, where Sunday is 0.
    /// </summary>
    public static int DagVanDeWeek(this DateTime datetime) {
      int dag = (int)datetime.DayOfWeek;
      return dag > 0 ? dag : 7; 

    }

    public static DateTime AddInterval(this DateTime datetime, string type, int interval) {
      if (type == "U") {
        return datetime.AddHours(interval);
      } else if (type == "M") {
        return datetime.AddMinutes(interval);
      } else if (type == "S") {
        return datetime.AddSeconds(interval);
      } else
        return datetime;
    }

    /// <summary>
    /// dag uses DagVanDeWeek numbering (1-7); any other value never matches and the loop keeps
    /// stepping back.
    /// </summary>
    public static DateTime LaatsteSpecifiekeDagVanDeMaand(this DateTime date, int dag) {

      // Bepaal laatste dag van de maand

      var lastDay = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));

      // Totdat de dag gevonden is

      while (lastDay.DagVanDeWeek() != dag) {
        lastDay = lastDay.AddDays(-1);
      }

      return lastDay;

    }

    /// <summary>
    /// wat 1-7 is a weekday, 8 or 9 checks Mondays, and 10 checks Saturdays; welk 1-4 is the
    /// occurrence in the month, 5 or more means the last one.
    /// </summary>
    public static bool IsSpecifiekeDagVanDeMaand(this 
      DateTime date, int wat, int welk) {


      int wd = wat;
      var dagWeek = date.DagVanDeWeek();
      if (wat <= 7) {
        if (dagWeek != wat) return false;
      } else if (wat == 8 || wat == 9) {   // werkdagen
        if (dagWeek != 1) return false;
        wd = 1;
      } else if (wat == 10) {  // weekend
        if (dagWeek != 6) return false;
        wd = 6;
      }
      
      // For the 3rd Monday of a month that starts on a Monday (day 15): (15 - 1) / 7 + 1 = 3.
      var weeksnummer = ((date.Day - 1) / 7) + 1;

      if (welk < 5) {
        if (welk != weeksnummer) {
          return false;
        }
      } else {
        // laatste specifieke dag
        if (date.LaatsteSpecifiekeDagVanDeMaand(wd).Day != date.Day) return false;
      }

      return true;   
    }

    /// <summary>
    /// dag 1-7 is Monday to Sunday; anything else gives an empty string.
    /// </summary>
    public static string GetDagOmschrijving(int dag) {

      switch (dag) {
        case 1:
          return Core.sGlobals.GetRes("S01858");
        case 2:
          return Core.sGlobals.GetRes("S01859");
        case 3:
          return Core.sGlobals.GetRes("S01860");
        case 4:
          return Core.sGlobals.GetRes("S01861");
        case 5:
          return Core.sGlobals.GetRes("S01862");
        case 6:
          return Core.sGlobals.GetRes("S01863");
        case 7:
          return Core.sGlobals.GetRes("S01864");
        default:
          return "";
      }

    }

    public static string GetOmschrijving(this DayOfWeek dag) {

      var i = (int)dag;
      if (i == 0) i = 7;
      return GetDagOmschrijving(i);

    }

    public static DateTime RondMinutenNaarBovenAfBehalveNaarMiddernacht(this DateTime dateTime) {

      // A time on a whole minute is returned as is, with its milliseconds.
      if (dateTime.Second == 0) return dateTime;

      var newDateTime = dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerMinute)).AddMinutes(1);
      // Rounding up would roll over to the next day's midnight, so the time is returned unrounded
      // instead.
      if (newDateTime.MetTijdBeginDag() == newDateTime) return dateTime;

      return newDateTime;
    }


  }

  

}
