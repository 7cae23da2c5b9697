/*
 * Supplies app-wide settings: a fixed New Zealand English culture, JSON serializer settings, and a
 * method that keeps the non-Gregorian calendar types in the build.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Selvavan.Antenno.Mobile.Shared
{
    public static class Configuration
    {
        /// <summary>
        /// Gets the culture info.
        /// </summary>
        /// <value>The culture info.</value>
        public static CultureInfo GetCultureInfo
        {
            get
            {
                // A new CultureInfo is created on each read, so changes a caller makes do not
                // reach other callers.
                return new CultureInfo("en-NZ");
            }
        }


        /// <summary>
        /// Gets the json settings.
        /// </summary>
        /// <value>The json settings.</value>
        public static JsonSerializerSettings JsonSettings
        {
            get
            {
                // This is also new on each read. Null properties are left out when writing JSON,
                // and DateTime values are converted to local time.
                return new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore, 
                    DateTimeZoneHandling = DateTimeZoneHandling.Local
                };
            }
        }

        /// <summary>
        /// Ensure calendars are linked in correctly.
        /// </summary>
        public static void LinkInDictionaries()
        {
            // The current directory is a full path, so this test is not expected to match. The
            // constructors still appear in the compiled code, which keeps these calendar types
            // from being removed when the app is linked.
            if (Environment.CurrentDirectory == "_never_POSSIBLE_")
            {
                new ChineseLunisolarCalendar();
                new HebrewCalendar();
                new HijriCalendar();
                new JapaneseCalendar();
                new JapaneseLunisolarCalendar();
                new KoreanCalendar();
                new KoreanLunisolarCalendar();
                new PersianCalendar();
                new TaiwanCalendar();
                new TaiwanLunisolarCalendar();
                new ThaiBuddhistCalendar();
                new UmAlQuraCalendar();
            }
        }
    }
}
