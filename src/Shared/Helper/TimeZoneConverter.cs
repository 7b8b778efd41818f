namespace Shared.Helper
{
    public static class TimeZoneConverter
    {
        /// <summary>
        /// Shows a UTC time as text in the given time zone (an IANA or Windows id) and format.
        /// </summary>
        public static string ConvertToTimezone(DateTime utc, string timezone, string format)
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone).ToString(format);
        }
    }
}
