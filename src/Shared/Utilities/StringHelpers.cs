using System;

namespace Selvavan.Antenno.Mobile.Shared.Utilities
{
    public static class StringHelpers
    {
        /// <summary>
        /// Drops the last comma-separated part, the country, e.g. "1 Main St, Wellington, New Zealand"
        /// gives "1 Main St, Wellington". Text without a comma is returned as it is.
        /// </summary>
        public static string AddressTextWithoutCountry(string addressText)
        {
            var lastComma = addressText?.LastIndexOf(',') ?? -1;
            return lastComma < 0 ? addressText : addressText.Substring(0, lastComma).Trim();
        }

        /// <summary>
        /// How long ago the time was, e.g. "5 minutes ago"; empty when there is no time.
        /// </summary>
        public static string ToFuzzyTimeStamp(this DateTime? dateTime)
        {
            if (dateTime == null)
                return string.Empty;

            var span = DateTime.Now - dateTime.Value;
            if (span.TotalMinutes < 1)
                return "Just now";
            if (span.TotalHours < 1)
                return Ago((int)span.TotalMinutes, "minute");
            if (span.TotalDays < 1)
                return Ago((int)span.TotalHours, "hour");
            if (span.TotalDays < 30)
                return Ago((int)span.TotalDays, "day");
            if (span.TotalDays < 365)
                return Ago((int)(span.TotalDays / 30), "month");
            return Ago((int)(span.TotalDays / 365), "year");
        }

        private static string Ago(int count, string unit) => $"{count} {unit}{(count == 1 ? "" : "s")} ago";
    }
}
