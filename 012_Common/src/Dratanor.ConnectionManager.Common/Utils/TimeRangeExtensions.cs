/*
 * Turns a TimeRange choice and a reference date into an expiration DateTime. Fixed-length ranges
 * add an offset to currentDate and keep its Kind. End-of-day ranges build 23:59:59 either directly
 * as UTC or as local time converted to UTC. QuickPick and Custom return currentDate unchanged.
 */
using System;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Utils;

/// <summary>
/// Provides extension methods for TimeRange enumeration.
/// </summary>
public static class TimeRangeExtensions
{
    /// <summary>
    /// Gets the expiration date based on the given time range and current date.
    /// </summary>
    /// <param name="timeRange">The selected time range.</param>
    /// <param name="currentDate">The current date.</param>
    /// <returns>The expiration date.</returns>
    public static DateTime GetExpirationDate(this TimeRange timeRange, DateTime currentDate)
    {
        // This DateTime.Now value is returned only when timeRange matches none of the cases below,
        // since the switch has no default.
        var expirationOn = DateTime.Now;

        switch (timeRange)
        {
            case TimeRange.QuickPick:
            case TimeRange.Custom:
                expirationOn = currentDate;
                break;

            case TimeRange.Minutes30:
                expirationOn = currentDate.AddMinutes(30);
                break;

            case TimeRange.OneHour:
                expirationOn = currentDate.AddHours(1);
                break;

            case TimeRange.FourHours:
                expirationOn = currentDate.AddHours(4);
                break;

            case TimeRange.EightHours:
                expirationOn = currentDate.AddHours(8);
                break;

            case TimeRange.EndOfDay:
                // The calendar day of currentDate is taken as is and labelled Utc without any
                // conversion, so the result is 23:59:59 UTC on that same day.
                expirationOn = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59, DateTimeKind.Utc);
                break;

            case TimeRange.Hours24:
                expirationOn = currentDate.AddHours(24);
                break;

            case TimeRange.EndOfNextDay:
                // AddDays(1) rolls over month and year ends, so the last day of a month yields
                // 23:59:59 on the first of the next month.
                var nextDate = currentDate.AddDays(1);
                expirationOn = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, 23, 59, 59, DateTimeKind.Utc);
                break;

            case TimeRange.OneWeek:
                expirationOn = currentDate.AddDays(7);
                break;

            case TimeRange.OneMonth:
                // AddMonths clamps to the last valid day, so day 31 in a month followed by a
                // 30-day month becomes day 30.
                expirationOn = currentDate.AddMonths(1);
                break;

            case TimeRange.EndOfDayLocal:
                // Local 23:59:59 is converted to UTC, so at UTC+2 the result is 21:59:59 UTC on
                // the same day.
                expirationOn = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59, DateTimeKind.Local).ToUniversalTime();
                break;

            case TimeRange.EndOfNextDayLocal:
                var nextDateLocal = currentDate.AddDays(1);
                expirationOn = new DateTime(nextDateLocal.Year, nextDateLocal.Month, nextDateLocal.Day, 23, 59, 59, DateTimeKind.Local).ToUniversalTime();
                break;
        }

        return expirationOn;
    }
}
