using MvvmCross.Localization;
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Utils;

/// <summary>
/// Convert to day, hour and minute from session timeout or secret timeout.
/// </summary>
public static class TimeMinutesToDayHourMinuteExtension
{
    /// <summary>
    /// Get readable day, hour and minute format (The Day: 3, Hour: 20, Minute: 30)
    /// </summary>
    /// <param name="minutes">minutes value</param>
    /// <param name="textSource">label or localizaed text</param>
    /// <returns>string value that return derived from minutes parameter</returns>
    public static string GetDayHourMinute(this int? minutes, IMvxLanguageBinder textSource)
    {
        // Null yields an empty string, while zero yields the zero-minute text.
        if (minutes == null)
        {
            return string.Empty;
        }

        // TimeSpan splits the total into components, e.g. 5430 minutes is 3 days, 18 hours and 30
        // minutes.
        var minutesTimeSpan = TimeSpan.FromMinutes(minutes.Value);
        // Each caption ends with a space, and Trim removes the last one. Zero days or hours are
        // omitted, but minutes always appear, so 60 gives the hour text followed by the
        // zero-minute text.
        return (CreateCaptionTime(minutesTimeSpan.Days, false, "Day", "The_Day", textSource) +
            CreateCaptionTime(minutesTimeSpan.Hours, false, "Hour", "The_hour", textSource) +
            CreateCaptionTime(minutesTimeSpan.Minutes, true, "Minute", "The_minute", textSource))
            .Trim();
    }

    /// <summary>
    /// Get readable day, hour and minute format (The Day: 3, Hour: 20, Minute: 30)
    /// </summary>
    /// <param name="minutes">minutes value</param>
    /// <param name="textSource">label or localizaed text</param>
    /// <returns>string value that return derived from minutes parameter</returns>
    public static string GetDayHourMinute(this int minutes, IMvxLanguageBinder textSource)
    {
        int? minutesNullable = minutes;
        return minutesNullable.GetDayHourMinute(textSource);
    }

    /// <summary>
    /// Get Caption Time
    /// </summary>
    /// <param name="value">value</param>
    /// <param name="allowEmptyString">allow empty string value</param>
    /// <param name="singleLocalText">single local txt value</param>
    /// <param name="pluralLocalText">plural local txt value</param>
    /// <param name="textSource">localized text source</param>
    /// <returns>Caption string</returns>
    private static string CreateCaptionTime(int value, bool allowEmptyString, string singleLocalText, string pluralLocalText, IMvxLanguageBinder textSource)
    {
        switch (value)
        {
            // Zero is dropped only when empty output is not allowed. With allowEmptyString true,
            // zero falls through to the plural format.
            case 0 when !allowEmptyString:
                return string.Empty;

            case 1:
                // The singular text is used as is, with no number inserted.
                return $"{textSource.GetText(singleLocalText)} ";

            default:
                // The plural text is a format string that receives the value as {0}. A malformed
                // placeholder throws FormatException.
                return $"{string.Format(textSource.GetText(pluralLocalText), value)} ";
        }
    }
}
