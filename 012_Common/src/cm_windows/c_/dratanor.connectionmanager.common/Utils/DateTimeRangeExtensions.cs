/*
 * Turns a DateTime into English text relative to now, and into a two-line tooltip.
 * GetStringRepesantation buckets the total elapsed time against fixed thresholds. Description
 * works on calendar fields instead, borrowing between years, months, days, hours and minutes, and
 * names at most two units. Before borrowing, Description writes the day count of the given date's
 * month into the shared static sDividers array.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public static class DateTimeRangeExtensions
    {
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 3600;
        private const int DAY = 86400;
        private const int MONTH = 2592000;

        /// <summary>
        /// Borrow sizes indexed by unit: slot 1 is months per year, slot 2 is days per month and is
        /// overwritten on each call, slot 3 is hours per day and slot 4 is minutes per hour; slot 0
        /// is never read.
        /// </summary>
        private static int[] sDividers = new[] { 0, 12, 30, 24, 60 };
        /// <summary>
        /// Plural then singular label for each unit, in the same order as the differences array, so
        /// an index picks its label directly.
        /// </summary>
        private static string[] sComponents = new[] { " years", " year", " months", " month", " days", " day", " hours", " hour", " minutes", " minute" };

        public static string GetStringRepesantation(this DateTime timeRange)
        {
            long timeRangeTicks = DateTime.Now.Ticks - timeRange.Ticks;

            // If difference is negative, then it means that the date is in the future, the most likely scenario is that computer clock is wrong
            if (timeRangeTicks < 0)
                timeRangeTicks = 0;

            var time = new TimeSpan(timeRangeTicks);
            var totalSeconds = Math.Abs(time.TotalSeconds);

            if (totalSeconds < MINUTE)
            {
                // Only exactly one second gives "Just then"; zero seconds reads "0 seconds ago".
                if (time.Seconds == 1)
                    return "Just then";

                return time.Seconds + " seconds ago";
            }

            if (totalSeconds < 2 * MINUTE)
                return "a min ago";

            if (totalSeconds < 45 * MINUTE)
                return time.Minutes + "  min ago";

            if (totalSeconds < 90 * MINUTE)
                return "an hour ago";

            if (totalSeconds < DAY)
                return time.Hours + " hours ago";

            if (totalSeconds < 2 * DAY)
                return "yesterday";

            if (totalSeconds < MONTH)
                return time.Days + " days ago";

            if (totalSeconds < 12 * MONTH)
            {
                int months = Convert.ToInt32(Math.Floor((double)time.Days / 30));
                return months <= 1 ? "a month ago" : months + " months ago";
            }

            // Whole 365-day years, floored: 400 days gives 1 and reads "a year ago", while 800
            // days gives 2. The 360 to 364 day range floors to 0 and also reads "a year ago".
            int years = Convert.ToInt32(Math.Floor((double)time.Days / 365));
            return years <= 1 ? "a year ago" : years + " years ago";
        }


        public static string Description(this DateTime date)
        {
            var now = DateTime.Now;
            sDividers[2] = DateTime.DaysInMonth(date.Year, date.Month);

            int[] diffs = new[]
            {
                now.Year,  date.Year,
                now.Month,  date.Month,
                now.Day,  date.Day,
                now.Hour, date.Hour,
                now.Minute, date.Minute
            };

            for (int i = 0; i < 10; i += 2)
                diffs[i] -= diffs[i + 1];

            for (int i = 2; i < 10; i += 2)
            {
                if (diffs[i] < 0)
                {
                    // Borrow from the next larger unit if it is positive, else (from days down)
                    // from two units up, else from nowhere, which gives i + 1 so nothing is
                    // decremented. Example: date 20 March 2023 and now 5 March 2024 give year 1,
                    // month 0, day -15; the year drops to 0, months become 11 and days become 31 -
                    // 15 = 16.
                    int reduceIndex = diffs[i - 2] > 0 ? 2 : i >= 4 && diffs[i - 4] > 0 ? 4 : i + 1;

                    if (reduceIndex <= i)
                        diffs[i - reduceIndex]--;

                    if (reduceIndex == 4)
                        diffs[i - 2] += sDividers[(i - 2) / 2] - 1;

                    diffs[i] += sDividers[i / 2];
                }
            }

            for (int i = 0; i < 10; i += 2)
            {
                // The odd slot becomes 1 for a count of exactly one, which selects the singular
                // label, and the even slot keeps only counts above one.
                diffs[i + 1] = diffs[i] == 1 ? 1 : 0;
                diffs[i] = diffs[i] > 1 ? diffs[i] : 0;
            }

            for (int i = 0; i < 10; i++)
            {
                if (diffs[i] > 0)
                {
                    int j = i - (i % 2) + 2;
                    // Pair this unit with the next smaller unit's plural or singular slot; years
                    // with no months fall back to days.
                    j = j < 10 && diffs[j] > 0 ? j : j < 9 && diffs[j + 1] > 0 ? j + 1 : -1;

                    if (j < 0 && i < 2)
                        j = diffs[4] > 0 ? 4 : diffs[5] > 0 ? 5 : -1;

                    if (j < 0)
                        return diffs[i] + sComponents[i] + " ago";

                    return diffs[i] + sComponents[i] + " and " + diffs[j] + sComponents[j] + " ago";
                }
            }

            // Reached when no unit from minutes up is set, for example when less than a minute has
            // passed.
            return string.Empty;
        }

        public static string Tooltip(this DateTime date)
        {
            return date.ToString("dd/MM/yyyy hh:mm tt") + Environment.NewLine + Environment.NewLine +
                date.ToLocalTime().ToString("dddd, dd/MMMM/yyyy hh:mm:ss tt") + TimeZoneInfo.Local.DisplayName;
        }
    }
}
