/*
 * Prints the time zone data version and checks one known and one unknown zone id. It converts a
 * noon UTC instant to Paris local time, then shows the message TimeZoneAttribute gives for a
 * series whose zone does not exist.
 */
using System;
using System.Collections.Generic;
using MELSALIO.DSP.Common.Core.NodaTime;
using MELSALIO.OIP.Common.Core.Validation;
using MELSALIO.OIP.Common.Entities.Series;

namespace Examples
{
    public static class NodaTimeExample
    {
        public static void Run(string[] args)
        {
            Console.WriteLine("Time zone data: " + TimeZoneSource.Version);
            Console.WriteLine("Has Europe/Paris: " + TimeZoneSource.HasTimeZone("Europe/Paris") + "; has Mars/Olympus: " + TimeZoneSource.HasTimeZone("Mars/Olympus"));
            var utc = new DateTimeOffset(2020, 7, 1, 12, 0, 0, TimeSpan.Zero);
            Console.WriteLine($"{utc:o} in Europe/Paris is {TimeZoneSource.ConvertUtcToLocal(utc, "Europe/Paris"):o}");

            var errors = new List<string>();
            // The boolean result is ignored; only the collected messages are printed.
            new DataAnnotationValidator().TryValidate(new TimeSeries { Name = "power", SourceTimezone = "Mars/Olympus" }, errors);
            Console.WriteLine("TimeZoneAttribute on SourceTimezone 'Mars/Olympus': " + string.Join(" ", errors));
        }
    }
}
