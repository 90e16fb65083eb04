/*
 * Turns a past DateTime into an English relative-time phrase such as "5 minutes ago" or "3 months
 * ago". The time is measured against the local clock at the moment Convert runs.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    internal class DateTimeToRangeStringConverter : IValueConverter
    {
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 3600;
        private const int DAY = 86400;
        private const int MONTH = 2592000;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a DateTime; the unboxing cast throws for anything else, including
            // null.
            var datetime = (DateTime)value;
            return conv(datetime);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private string conv(DateTime from)
        {
            // Future times clamp to zero and read as "0 seconds ago".
            long num = DateTime.Now.Ticks - from.Ticks;
            if (num < 0L)
            {
                num = 0L;
            }

            TimeSpan timeSpan = new TimeSpan(num);
            double totalSeconds = Math.Abs(timeSpan.TotalSeconds);
            if (totalSeconds < 60.0)
            {
                return timeSpan.Seconds != 1 ? $"{timeSpan.Seconds} seconds ago" : "one second ago";
            }

            if (totalSeconds < 120.0)
            {
                return "a minute ago";
            }

            // From 2 to 45 minutes the whole minutes are shown; from 45 to 90 minutes it reads "an
            // hour ago".
            if (totalSeconds < 2700.0)
            {
                return $"{timeSpan.Minutes} minutes ago";
            }

            if (totalSeconds < 5400.0)
            {
                return "an hour ago";
            }

            // Up to one day the Hours component is shown, e.g. 11400 seconds (3 h 10 min) gives "3
            // hours ago".
            if (totalSeconds < 86400.0)
            {
                return $"{timeSpan.Hours} hours ago";
            }

            if (totalSeconds < 172800.0)
            {
                return "yesterday";
            }

            // One to two days reads "yesterday", and after that whole days are shown up to 30.
            if (totalSeconds < 2592000.0)
            {
                return $"{timeSpan.Days} days ago";
            }

            if (totalSeconds < 31104000.0)
            {
                // Months count 30-day blocks below 360 days, e.g. 95 days gives floor(3.17) = 3,
                // so "3 months ago".
                int num2 = System.Convert.ToInt32(Math.Floor((double)timeSpan.Days / 30.0));
                return num2 > 1 ? $"{num2} months ago" : "one month ago";
            }

            // Years count 365-day blocks. From 360 to 729 days the count is 0 or 1 and reads "one
            // year ago", and 730 days gives "2 years ago".
            int num3 = System.Convert.ToInt32(Math.Floor((double)timeSpan.Days / 365.0));
            return num3 > 1 ? $"{num3} years ago" : "one year ago";
        }
    }
}
