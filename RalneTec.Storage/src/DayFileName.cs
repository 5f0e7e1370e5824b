using System;
using System.Globalization;
using RalneTec.Core;
using Calendar = RalneTec.Core.Calendar;

namespace RalneTec.Storage;

internal static class DayFileName
{
  internal static string Name(DateTimeOffset @for, Calendar calendar)
  {
    DateComponents parts = calendar.DateComponents(
      new Calendar.Component[]
      {
        Calendar.Component.Year, Calendar.Component.Month, Calendar.Component.Day,
      },
      @for);
    // Zero padding with invariant digits makes names sort in date order. For example, year 5,
    // month 3, day 7 gives "0005-03-07". A missing component is written as 0.
    return
      parts.Year.GetValueOrDefault().ToString("D4", CultureInfo.InvariantCulture) + "-" +
      parts.Month.GetValueOrDefault().ToString("D2", CultureInfo.InvariantCulture) + "-" +
      parts.Day.GetValueOrDefault().ToString("D2", CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// The midnight instant — in the calendar's timezone — of the day a day-file name
  /// represents, or null for a name that is not year-month-day.
  /// </summary>
  internal static DateTimeOffset? DayStart(string fromName, Calendar calendar)
  {
    string[] parts = fromName.Split('-');
    // Anything other than exactly three dash-separated parts is not a day-file name.
    if (parts.Length != 3) return null;

    int[] values = new int[3];
    for (int index = 0; index < 3; index++)
    {
      // Any part that is not an integer rejects the whole name.
      if (!int.TryParse(parts[index],
          NumberStyles.AllowLeadingSign,
          CultureInfo.InvariantCulture,
          out values[index])) return null;
    }
    return calendar.Date(new DateComponents(values[0], values[1], values[2]));
  }
}
