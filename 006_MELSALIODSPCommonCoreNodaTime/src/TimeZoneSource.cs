/*
 * Keeps one shared zone provider, the built-in tz database until a file replaces it, and uses
 * whichever provider is current for lookups and UTC-to-local conversion.
 */
using System;
using System.IO;
using System.Linq;
using NodaTime;
using NodaTime.TimeZones;

namespace MELSALIO.DSP.Common.Core.NodaTime
{
    public static class TimeZoneSource
    {
        private static IDateTimeZoneProvider provider = DateTimeZoneProviders.Tzdb;

        public static string Version
        {
            get { return provider.VersionId; }
        }

        public static void InitializeFromFile(string timezoneFile)
        {
            using (FileStream fs = File.OpenRead(timezoneFile))
            {
                var src = TzdbDateTimeZoneSource.FromStream(fs);
                provider = new DateTimeZoneCache(src);
            }
        }

        public static void Initialize()
        {
            provider = DateTimeZoneProviders.Tzdb;
        }

        public static bool HasTimeZone(string timezone)
        {
            // This is a case-sensitive scan of every Id, so a null or unknown name returns false.
            return provider.Ids.Any(id => id == timezone);
        }

        public static System.DateTimeOffset ConvertUtcToLocal(System.DateTimeOffset utcDateTimeOffset, string ianaTimeZone)
        {
            var instant = Instant.FromDateTimeOffset(utcDateTimeOffset);

            // The check comes before indexing, so an unknown zone throws
            // ArgumentOutOfRangeException with the zone name as its parameter name.
            if (!HasTimeZone(ianaTimeZone))
            {
                throw new ArgumentOutOfRangeException(ianaTimeZone);
            }
            var tz = provider[ianaTimeZone];
            // For example, 12:00Z in Europe/Paris during summer becomes 14:00+02:00.
            var zoneDate = instant.InZone(tz);
            return zoneDate.ToDateTimeOffset();
        }
    }
}
