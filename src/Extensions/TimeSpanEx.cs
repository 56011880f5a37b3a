/*
 * Rounds the minutes of a TimeSpan to a multiple of an interval, up, down or to nearest, keeping
 * hours and days.
 */
using System;
using System.Runtime.CompilerServices;

namespace DORNEFEN.Extensions {
  public static class TimeSpanEx {

    public enum RoundingDirection {
      RoundUp,
      RoundDown,
      Round
    }

    public static TimeSpan RoundDateToMinuteInterval(this TimeSpan time, int minuteInterval, RoundingDirection direction) {

      if (minuteInterval == 0) {
        return time;
      }

      decimal roundInterval = minuteInterval;
      decimal currentMinutes = time.Minutes;

      // Zero minutes already fits any interval, so the time is returned with its seconds.
      if (currentMinutes == 0) {
        return time;
      }

      int newMinute;

      switch (direction) {

        case RoundingDirection.Round:
          // Minutes 50, interval 15: Round and RoundDown give 45, RoundUp gives 60, which carries
          // into the next hour.
          newMinute = (int)(Math.Round(currentMinutes / roundInterval) * roundInterval);
          break;

        case RoundingDirection.RoundDown:
          newMinute = (int)(Math.Truncate(currentMinutes / roundInterval) * roundInterval);
          break;

        case RoundingDirection.RoundUp:
          newMinute = (int)(Math.Ceiling(currentMinutes / roundInterval) * roundInterval);
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      // Minutes and seconds are cleared before the rounded minutes are added; milliseconds stay.
      time = time.Add(new TimeSpan(0, time.Minutes * -1, time.Seconds * -1));
      time = time.Add(new TimeSpan(0, newMinute, 0));

      return time;

    }

  }

}
